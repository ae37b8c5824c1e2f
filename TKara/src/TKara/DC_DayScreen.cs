/*
 * Shows one day of a monthly challenge as a pivot menu with three pivots: month progress, the day
 * itself, and one holding history and change-day tiles. The public static year, month and day
 * fields hold the day being shown, and the constructor resets them and the static message flags.
 * LoadContent asks the services manager for the month. If that fails it starts a user fetch, and
 * Update waits for the fetch to end, then retries the month and requests the day, or exits with an
 * error. While the progress meter in the header bar animates, menu selections and cancel are
 * ignored.
 */
using System;
using SolneRix;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace TKara
{
	class DC_DayScreen : PivotMenuScreen
	{
        /// <summary>
        /// Shared by every instance and overwritten by each constructor: year and month come from
        /// the clock at construction time, day from the caller.
        /// </summary>
        public static int year;
        public static int month;
        public static int day;
		
		public DC_ProgressMeter progressMeter;
		Rectangle menuline_srcRec;
		/// <summary>
		/// When challangeCompleteMsg_show is set, the next Update that finds this screen fully on
		/// shows one message and clears both flags; challangeCompleteMsg_gameover picks the "goal
		/// not reached" message instead of DC_PlayMsg.
		/// </summary>
		public static bool challangeCompleteMsg_show;
		public static bool challangeCompleteMsg_gameover;
	    public static bool isDayComplete;
	    /// <summary>
	    /// True only while a user fetch started by LoadContent is pending; Update polls the
	    /// services manager until its action is no longer getuser.
	    /// </summary>
	    bool tryingToSignIn;
		
		/// <summary>
		/// The day pivot is titled with the loading string at first, and only tap and flick
		/// gestures reach this screen.
		/// </summary>
		public DC_DayScreen(int _day)
		{
			year = DateTime.Now.Year;
			month = DateTime.Now.Month;
			day = _day;
			isDayComplete = false;
			challangeCompleteMsg_show = false;
			challangeCompleteMsg_gameover = false;

            categories.Add(new DC_MonthInfoPivot(StringsBase.Get("dc_monthprogress"), this));
            categories.Add(new DC_DayPivot(StringsBase.Get("com_loading").ToUpper(), this, year, month, day));
						
			PivotCategory PreviousPivot = new PivotCategory(StringsBase.Get("dc_previous"), this);
			PreviousPivot.SetSort(3, 2, PivotCategory.SortDirection.TopToBottom);
			
			PivotMenuItem menuItem = new PivotMenuItem(StringsBase.Get("dc_history"), PreviousPivot, GameSettings.Global.MenuMaterial.GetTileByName("menuico_achivments").SourceRectangle, PivotCategory.menuTile_310x150SourceRectangle);
			menuItem.Selected += previousItem_Selected;
			PreviousPivot.AddMenuItem(menuItem);

			menuItem = new PivotMenuItem(StringsBase.Get("dc_changeday"), PreviousPivot, GameSettings.Global.MenuMaterial.GetTileByName("menuico_calender").SourceRectangle, PivotCategory.menuTile_310x150SourceRectangle);
			menuItem.Selected += calenderItem_Selected;
			PreviousPivot.AddMenuItem(menuItem);

			categories.Add(PreviousPivot);
			
			DisplayBackBtn = true;
			
			TransitionOnTime = 0.5f;
			TransitionOffTime = 0.5f;
			
			EnabledGestures = Microsoft.Xna.Framework.Input.Touch.GestureType.Tap | Microsoft.Xna.Framework.Input.Touch.GestureType.Flick;
		}		
		
		#region Screen Size
		/// <summary>
		/// The scroll direction is set before the base call so the base layout uses it. Afterwards,
		/// on screens that are neither phones nor tiny tablets and scroll horizontally, a back
		/// button reaching below the pivot area's top is moved up to 20 * MenuScale (30 px at scale
		/// 1.5).
		/// </summary>
		public override void ResolutionChanged()
		{
			if (GameSettings.Global.UseVerticalMenu)
			{
				scrollDirection = ScrollDirection.Vertical;
			}
			else
			{
				scrollDirection = ScrollDirection.Horizontal;
			}
			
			base.ResolutionChanged();
			
			// Move back button down a bit due to progressmeter when in horisontal mode and not small screens
			if (!GameSettings.Global.IsPhone && !GameSettings.Global.TinyTablet && scrollDirection == ScrollDirection.Horizontal && backBtn_Rectangle.Bottom > basePosition_tl.Y)
			{
				backBtn_Rectangle = new Rectangle((int)(PivotCategory.btn_offset_largescreen*GameSettings.Global.MenuScale), (int)(20*GameSettings.Global.MenuScale), 0, 0);
				SetBackBtnSize();
			}
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Ignored while the meter animates; unlike previousItem_Selected, this screen exits before
		/// the month screen is added, and the current day is passed along.
		/// </summary>
		protected void calenderItem_Selected(object sender, EventArgs e)
		{
			if (progressMeter.IsAnimating())
	    	{
	    		return;
	    	}
	    	
	    	ExitScreen();
	    	
			ScreenManager.AddScreen( new DC_CurrentMonthScreen(day));
		}
		/// <summary>
		/// This screen stays open beneath the history screen.
		/// </summary>
		protected void previousItem_Selected(object sender, EventArgs e)
		{
	    	if (progressMeter.IsAnimating())
	    	{
	    		return;
	    	}

	    	ScreenManager.AddScreen( new DC_PreviousMonthScreen());
		}
		#endregion
		
		#region LoadContent
		/// <summary>
		/// progressMeter is only created here, so the handlers, OnCancel and the draw code that use
		/// it need LoadContent to have run first.
		/// </summary>
		public override void LoadContent()
		{
			menuline_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuline").SourceRectangle;
			
			progressMeter = new DC_ProgressMeter();
			progressMeter.LoadContent();
			
			tryingToSignIn = false;
			if (!GameSettings.Global.GlobalServicesManager.GlobalServices_DC_GetMonth(true, year, month))
			{
				GameSettings.Global.GlobalServicesManager.GlobalServices_GetUser();
				// An action of getuser means the fetch is still pending, so Update finishes the
				// job; any other action means it ended at once and the screen gives up.
				if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.getuser)
				{
					tryingToSignIn = true;
				}
				else
				{
					ExitScreen(); 
					GameSettings.Global.DisplayMessage(StringsBase.Get("error_failedretrievedatasignedin"));
				}
			}
				
			base.LoadContent();
		}
		#endregion
		
		#region applicationIsTombstoning
		/// <summary>
		/// Only day is saved; year and month are taken from the clock again whenever a DC_DayScreen
		/// is constructed.
		/// </summary>
		public override void applicationIsTombstoning()
		{
	        ScreenManagerBase.AddTombstoneVariable("dc_dayscreen_day", day);
		    
		    base.applicationIsTombstoning();
		}
		#endregion
		
		#region HandleInput
		/// <summary>
		/// Cancel is swallowed while exiting or while the meter animates, so the screen cannot
		/// close mid-animation.
		/// </summary>
		protected override void OnCancel()
		{
			if(IsExiting)
			{
				return;
			}
          
          	if (progressMeter.IsAnimating())
	    	{
	    		return;
	    	}
          	
        	ExitScreen();
          
			base.OnCancel();
		}
		public override void HandleInput(InputState input)
		{
			if(IsExiting)
			{
				return;
			}
			
			base.HandleInput(input);
		}
		#endregion
		#region Update
		public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
			
			if (tryingToSignIn)
			{
				// Once the user fetch has ended, the month request is retried; only if it succeeds
				// is the day requested too.
				if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.getuser)
				{
					tryingToSignIn = false;
					if (!GameSettings.Global.GlobalServicesManager.GlobalServices_DC_GetMonth(true, year, month))
					{
						ExitScreen(); 
						GameSettings.Global.DisplayMessage(StringsBase.Get("error_failedretrievedatasignedin"));
					}
					else
					{
						GameSettings.Global.GlobalServicesManager.GlobalServices_DC_GetDay(true, year, month, day);
					}
				}
			}
			
			// TransitionPosition 0 means fully transitioned on, so the message is not stacked over
			// a screen still sliding in or leaving; clearing the flag first makes it show once.
			if (challangeCompleteMsg_show && !IsExiting && TransitionPosition == 0)
			{
				challangeCompleteMsg_show = false;
				
				CommonMsgScreenBase msgScreenBase = null;

				if (challangeCompleteMsg_gameover)
				{
					msgScreenBase = new CommonMsgScreenBase(StringsBase.Get("dc_sorry"), TeakGame.screenManager.FontBold, 0f, StringsBase.Get("dc_notreachgoal"), 0f);
					// The game-over message's only button has the ID "cancel", so msg_Selected
					// leaves the meter paused after it.
					msgScreenBase.AddButton(true, "cancel", 175, StringsBase.Get("com_btn_ok").ToUpper());
				}
				else
				{
					msgScreenBase = new DC_PlayMsg(GameSettings.Global.DailyChallangeData.challangeData, true);
				}
				
				msgScreenBase.Selected += msg_Selected;
				ScreenManager.AddScreen(msgScreenBase);

				// Cleared after the screen is added so a later request defaults to the play
				// message.
				challangeCompleteMsg_gameover = false;
			}
		}
      	void msg_Selected(object sender, CommonMsgBtnEventArgs e)
        {
      		// When the message if closed, if they passed, unpause the day marker animation
			if (e.ID_string == "ok")
			{
				progressMeter.PauseAnim(false);
			}
        }
		#endregion

		#region Draw
		public override void Draw(float elapsedTime)
		{
			base.Draw(elapsedTime);
		}
		
		protected override void DrawBetweenBackAndPivots(float elapsedTime)
		{
			screenManager.DrawRectangle(new Rectangle(0,0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y), Color.Black * 0.7f * TransitionAlpha);
			
			float barHt = 94f * GameSettings.Global.MenuScale;
			// When fully on, the bar's centre (bar1Y - barHt / 2) equals the back button's
			// vertical centre: with MenuScale 1, button bottom 100 and height 60, bar1Y = 100 - 30
			// + 47 = 117, bar0Y = 23, centre 70. As TransitionPosition rises to 1, the bar slides
			// up off the screen.
			float bar1Y = (1 - TransitionPosition)*(BackBtn_Rectangle.Bottom) - BackBtn_Rectangle.Height*0.5f + barHt*0.5f;
			float bar0Y = bar1Y - barHt;
			
			// Backgrounds
			screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
			                               new Rectangle(0, (int)bar0Y, GameSettings.Global.screenResolution.X, (int)barHt),
			                          	   new Rectangle?(ScreenManager.Blank_srcRec), Color.Black * 0.65f * TransitionAlpha,
			                          	   0.0f, Vector2.Zero, SpriteEffects.None, 0.091f);
			
			// Line separaters
			screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
			                               new Vector2(GameSettings.Global.screenResolution.X * 0.5f, bar0Y),
			                          	   new Rectangle?(menuline_srcRec), Color.White * TransitionAlpha,
			                          	   0.0f, new Vector2(menuline_srcRec.Width * 0.5f, menuline_srcRec.Height * 0.5f),
			                          	   new Vector2((float)GameSettings.Global.screenResolution.X / (float)menuline_srcRec.Width, GameSettings.Global.MenuScale),
			                          	   SpriteEffects.FlipHorizontally, 0.09f);
			
			// The X scale stretches the line tile to the screen width; the top line is the same
			// tile flipped horizontally.
			screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
			                               new Vector2(GameSettings.Global.screenResolution.X * 0.5f, bar1Y),
			                          	   new Rectangle?(menuline_srcRec), Color.White * TransitionAlpha,
			                          	   0.0f, new Vector2(menuline_srcRec.Width * 0.5f, menuline_srcRec.Height * 0.5f),
			                          	   new Vector2((float)GameSettings.Global.screenResolution.X / (float)menuline_srcRec.Width, GameSettings.Global.MenuScale),
			                          	   SpriteEffects.None, 0.09f);
			
			// ProgressMeter
			float progressMeter_x = GameSettings.Global.screenResolution.X < 900 ? BackBtn_Rectangle.Right : 0;
			// Below 900 px wide the meter starts right of the back button, otherwise it spans the
			// full width: at 800 px with the button's right edge at 120, width is 680 and the
			// centre X is 460.
			float progressMeter_width = GameSettings.Global.screenResolution.X - progressMeter_x;
			
			progressMeter.Draw(screenManager.SpriteBatch, new Vector2(progressMeter_x + progressMeter_width * 0.5f, bar1Y - barHt * 0.5f),
			                   GameSettings.Global.MenuScale,progressMeter_width, TransitionAlpha, elapsedTime, 0.089f);
			
			base.DrawBetweenBackAndPivots(elapsedTime);
		}
		#endregion
	}
	
}
