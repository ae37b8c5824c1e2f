/*
 * Lists twelve months as medal tiles, one pivot per calendar year, starting from the month 365
 * days before now. DC_PreviousMonthPivotItem draws a medal over a dark tile, tinted black when the
 * month has no medal. The screen attaches its completion handler and requests the data in
 * LoadContent, and detaches the handler in UnloadContent. Until results arrive, a single pivot
 * titled with the loading string is shown. GetPreviousMonthCompleted then rebuilds every pivot and
 * reruns layout, and the header bar and progress meter are drawn as on the day screen.
 */
using System;
using SolneRix.MinetixGamesServiceReference;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace TKara
{
	#region DC_PreviousMonthPivotItem
	// Overriden "PivotMenuItem" class. Needed to get right image for each month
    class DC_PreviousMonthPivotItem : PivotMenuItem
    {
		/// <summary>
		/// Shared by all items and filled by the first constructor call, so
		/// GameSettings.Global.MenuMaterial must already be loaded when the first item is made.
		/// </summary>
		static Rectangle menutile_150x150_dark_srcRec;
		static Rectangle[] medals_srcRec;
		
		Color medal_tint;
		Rectangle medal_srcRec;
		
		public DC_PreviousMonthPivotItem(string _name, PivotCategory _motherPivot, DC_MonthData _monthData)
			:base(_name, _motherPivot, null, PivotCategory.menuTile_150x150SourceRectangle)
		{
			// Avoids needing to initialize static data before new()
			if (medals_srcRec == null)
			{
				menutile_150x150_dark_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menutile_150x150_dark").SourceRectangle;
				medals_srcRec = new Rectangle[4];
				medals_srcRec[0] = GameSettings.Global.MenuMaterial.GetTileByName("dc_medal_b").SourceRectangle;
				medals_srcRec[1] = GameSettings.Global.MenuMaterial.GetTileByName("dc_medal_s").SourceRectangle;
				medals_srcRec[2] = GameSettings.Global.MenuMaterial.GetTileByName("dc_medal_g").SourceRectangle;
				medals_srcRec[3] = GameSettings.Global.MenuMaterial.GetTileByName("dc_medal_d").SourceRectangle;
			}

			backSourceRectangle = menutile_150x150_dark_srcRec;
			
			// A month's medal must be 0 to 3 to index medals_srcRec; null data or a negative medal
			// shows the first medal tile tinted black.
			if (_monthData != null && _monthData.medal >= 0)
			{
				medal_tint = Color.White;
    			medal_srcRec = medals_srcRec[_monthData.medal];
			}
			else
			{
				medal_tint = Color.Black;
    			medal_srcRec = medals_srcRec[0];
			}
		}
		
		/// <summary>
		/// The medal is drawn centred on the tile at 80% of MenuScale: with a 150 by 150 item size
		/// and scale 1 its centre sits 75,75 from the tile's corner.
		/// </summary>
		public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
		{
			float MenuScale = GameSettings.Global.MenuScale;
			
			base.Draw(_spriteBatch, _position, _alpha, _selected);					
			
			_spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
			                  new Vector2(_position.X + motherPivot.MenuItemSize.X * 0.5f * MenuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.5f * MenuScale),
			                  new Rectangle?(medal_srcRec), medal_tint,
			                  0f, new Vector2(medal_srcRec.Width * 0.5f, medal_srcRec.Height * 0.5f),
			                  MenuScale * 0.8f, SpriteEffects.None, 0.300f);
		}
    }
    #endregion
	
    #region DC_PreviousMonthScreen
	class DC_PreviousMonthScreen : PivotMenuScreen
	{
		Rectangle menuline_srcRec;
		DC_ProgressMeter progressMeter;
		
		public DC_PreviousMonthScreen()
		{
			DisplayBackBtn = true;
			
			TransitionOnTime = 0.5f;
			TransitionOffTime = 0.5f;
			
			categories.Add(new DC_PreviousMonthPivot(StringsBase.Get("com_loading"), this));
			
			EnabledGestures = Microsoft.Xna.Framework.Input.Touch.GestureType.Tap | Microsoft.Xna.Framework.Input.Touch.GestureType.Flick;
		}
		
		#region LoadContent
		public override void LoadContent()
		{
			// The handler is attached before the request is made; if the request cannot start, the
			// screen exits and shows the same error as the day screen.
			GameSettings.Global.GlobalServicesManager.GlobalServices.DC_GetPreviousCompletedEvent += new SolneRix.DC_GetPreviousCompletedEventArgs(GetPreviousMonthCompleted);
			if (!GameSettings.Global.GlobalServicesManager.GlobalServices_DC_GetPrevious(true))
			{
				ExitScreen();
				GameSettings.Global.DisplayMessage(StringsBase.Get("error_failedretrievedatasignedin"));
			}
			
			menuline_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuline").SourceRectangle;
			progressMeter = new DC_ProgressMeter();
			progressMeter.LoadContent();
			base.LoadContent();
		}
		public override void UnloadContent()
		{
			// A new delegate for the same instance and method compares equal, so this removes the
			// handler added in LoadContent.
			GameSettings.Global.GlobalServicesManager.GlobalServices.DC_GetPreviousCompletedEvent -= new SolneRix.DC_GetPreviousCompletedEventArgs(GetPreviousMonthCompleted);
			base.UnloadContent();
		}
		/// <summary>
		/// All pivots, including the loading placeholder, are replaced. Because AddMonths clamps
		/// the day, a start on the 31st drifts to the 28th after February, but the months stay
		/// consecutive. Starting from a March, one year's pivot gets March to December (10 months)
		/// and the next gets January and February.
		/// </summary>
		protected void GetPreviousMonthCompleted(object sender, DC_MonthData[] monthData)
		{
			categories.Clear();
			
			DateTime curMonth = DateTime.Now.Subtract(TimeSpan.FromDays(365));
			int curYear = 0;
			for (int xx = 0; xx < 12; xx++)
			{
				DC_MonthData gotMonthData = null;
				// With a null array every month gets null data; when two entries match a month,
				// the first one wins.
				if (monthData != null)
				{
					foreach (DC_MonthData m in monthData)
					{
						if (m.month == curMonth.Month && m.year == curMonth.Year)
						{
							gotMonthData = m;
							break;
						}
					}
				}
				
				// curYear starts at 0, so the first month always opens a pivot; later pivots open
				// when the year changes, and each is loaded here with the screen's content
				// manager.
				if (curYear != curMonth.Year)
				{
					curYear = curMonth.Year;
					categories.Add(new DC_PreviousMonthPivot(curYear.ToString(), this));
					(categories[categories.Count - 1] as DC_PreviousMonthPivot).LoadContent(screenManager.Content);
				}

				(categories[categories.Count - 1] as DC_PreviousMonthPivot).AddMonth(curMonth.Year, curMonth.Month, gotMonthData);
				
				curMonth = curMonth.AddMonths(1);
			}
			
			// Reruns layout and back-button placement for the new pivots.
			ResolutionChanged();
		}
		#endregion

		#region Screen Size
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
		
		#region HandleInput
		/// <summary>
		/// Unlike the day screen, cancel does not wait for the progress meter.
		/// </summary>
		protected override void OnCancel()
		{
			if(IsExiting)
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
			// Same layout as the day screen: when fully on, the bar is centred on the back
			// button's vertical centre, and it slides up as the screen transitions off.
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
			
			screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
			                               new Vector2(GameSettings.Global.screenResolution.X * 0.5f, bar1Y),
			                          	   new Rectangle?(menuline_srcRec), Color.White * TransitionAlpha,
			                          	   0.0f, new Vector2(menuline_srcRec.Width * 0.5f, menuline_srcRec.Height * 0.5f),
			                          	   new Vector2((float)GameSettings.Global.screenResolution.X / (float)menuline_srcRec.Width, GameSettings.Global.MenuScale),
			                          	   SpriteEffects.None, 0.09f);
			
			// ProgressMeter
			float progressMeter_x = GameSettings.Global.screenResolution.X < 900 ? BackBtn_Rectangle.Right : 0;
			float progressMeter_width = GameSettings.Global.screenResolution.X - progressMeter_x;
			
			progressMeter.Draw(screenManager.SpriteBatch, new Vector2(progressMeter_x + progressMeter_width * 0.5f, bar1Y - barHt * 0.5f),
			                   GameSettings.Global.MenuScale,progressMeter_width, TransitionAlpha, elapsedTime, 0.089f);
			
			base.DrawBetweenBackAndPivots(elapsedTime);
		}
		#endregion
	}
	#endregion
}
