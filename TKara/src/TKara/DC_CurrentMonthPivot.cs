/*
 * Builds the day-selection pivot for one month: LoadContent subscribes to the services' month-days
 * event and requests that month, and if the request call returns false it exits the screen with an
 * error message. When the reply arrives, GetMonthDaysCompletedEvent rebuilds the tiles, one per
 * calendar day, each matched to the reply entry with the same day number. Days up to today's day
 * number get a DC_CurrentMonthPivotItem showing a done or play icon and a done/total count, tinted
 * for today or for completed days; later days get a plain tile with no handler. Choosing an
 * available day opens DC_DayScreen for it and closes this screen.
 */
namespace TKara
{
	internal class DC_CurrentMonthPivotItem : SharedClasses.PivotMenuSystem.PivotMenuItem_BotLine
	{
		/// <summary>
		/// Null when the reply had no entry for this day.
		/// </summary>
		public SolneRix.MinetixGamesServiceReference.DC_MonthDayData DayData;
		private Microsoft.Xna.Framework.Rectangle ico_done_srcRec;
		private Microsoft.Xna.Framework.Rectangle ico_play_srcRec;
		private string completedString;
		private Microsoft.Xna.Framework.Vector2 completedStringPivot;
		
		public DC_CurrentMonthPivotItem(string _name, SharedClasses.PivotMenuSystem.PivotCategory _motherPivot, SolneRix.MinetixGamesServiceReference.DC_MonthDayData _dayData) : 
				base(_name, _motherPivot, null, SharedClasses.PivotMenuSystem.PivotCategory.menuTile_150x150SourceRectangle)
		{
			this.DayData = _dayData;
			if (_dayData != null)
			{
				// Today's tile gets the green tint even when all its challenges are done. Other
				// days get grey only when done reaches the total, which includes a total of 0.
				if ((_dayData.day == System.DateTime.Now.Day))
				{
					this.use_overlayColor = true;
					this.overlayColor = (new Microsoft.Xna.Framework.Color(120, 133, 55) * 0.4f);
				}
				else
				{
					if ((_dayData.nrofcdone >= _dayData.nrofctotal))
					{
						this.use_overlayColor = true;
						this.overlayColor = (new Microsoft.Xna.Framework.Color(31, 31, 31) * 0.4f);
					}
				}
			}
			// Only the day number is compared with today's. Later days, and days without data, get
			// no count string and no bottom line.
			if (((_dayData == null) || (System.DateTime.Now.Day < _dayData.day)))
			{
				this.completedString = null;
				this.draw_botLine = false;
			}
			else
			{
				this.completedString = string.Format("{0}/{1}", _dayData.nrofcdone, _dayData.nrofctotal);
				// The pivot is half the text width and its full height, so the count is centred
				// horizontally with its bottom at the drawn point.
				this.completedStringPivot = (SharedClasses.PivotMenuSystem.PivotCategory.font.MeasureString(this.completedString) * new Microsoft.Xna.Framework.Vector2(0.5f, 1f));
				this.ico_done_srcRec = TKara.GameSettings.Global.MenuMaterial.GetTileByName("ico_done").SourceRectangle;
				this.ico_play_srcRec = TKara.GameSettings.Global.MenuMaterial.GetTileByName("ico_play").SourceRectangle;
			}
		}
		
		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch _spriteBatch, Microsoft.Xna.Framework.Vector2 _position, float _alpha, bool _selected)
		{
			float scale = TKara.GameSettings.Global.MenuScale;
			base.Draw(_spriteBatch, _position, _alpha, _selected);
			if ((this.DayData != null) && (this.DayData.day <= System.DateTime.Now.Day))
			{
				bool isDone = (this.DayData.nrofcdone >= this.DayData.nrofctotal);
				Microsoft.Xna.Framework.Rectangle iconSrcRec = (isDone ? this.ico_done_srcRec : this.ico_play_srcRec);
				// The icon is centred across the tile, at 40% of tile height when done and 45%
				// otherwise, scaled by MenuScale.
				float iconY = (_position.Y + (this.motherPivot.MenuItemSize.Y * (isDone ? 0.4f : 0.45f) * scale));
				_spriteBatch.Draw(TKara.GameSettings.Global.MenuMaterial.Texture, new Microsoft.Xna.Framework.Vector2((_position.X + (this.motherPivot.MenuItemSize.X * 0.5f * scale)), iconY), new System.Nullable<Microsoft.Xna.Framework.Rectangle>(iconSrcRec), (Microsoft.Xna.Framework.Color.White * _alpha), 0f, new Microsoft.Xna.Framework.Vector2((iconSrcRec.Width * 0.5f), (iconSrcRec.Height * 0.5f)), scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.37f);
				if ((this.completedString != null))
				{
					_spriteBatch.DrawString(SharedClasses.PivotMenuSystem.PivotCategory.font, this.completedString, (_position + new Microsoft.Xna.Framework.Vector2((this.motherPivot.MenuItemSize.X * 0.5f * scale), this.textOffset.Y)), SharedClasses.PivotMenuSystem.PivotCategory.tileFontColor, 0f, this.completedStringPivot, this.nameScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.1f);
				}
			}
		}
	}
	internal class DC_CurrentMonthPivot : SharedClasses.PivotMenuSystem.PivotCategory
	{
		private int year;
		private int month;
		
		public DC_CurrentMonthPivot(string _name, PivotMenuScreen _motherScreen, int _year, int _month) : 
				base(_name, _motherScreen)
		{
			this.year = _year;
			this.month = _month;
		}
		
		public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
		{
			// Subscribes before requesting, so the handler is attached before the request is made.
			// A false return closes the screen and shows the error.
			TKara.GameSettings.Global.GlobalServicesManager.GlobalServices.DC_GetMonthDaysCompletedEvent += new SolneRix.DC_MonthDayDataCompletedEventArgs(this.GetMonthDaysCompletedEvent);
			if ((!TKara.GameSettings.Global.GlobalServicesManager.GlobalServices_DC_GetMonthDays(true, this.year, this.month)))
			{
				this.motherScreen.ExitScreen();
				TKara.GameSettings.Global.DisplayMessage(SharedClasses.StringsBase.Get("error_failedretrievedatasignedin"));
			}
			base.LoadContent(content);
		}
		
		public override void UnloadContent()
		{
			// Removing a new delegate for the same method and instance detaches the handler added
			// in LoadContent, since delegates compare by target and method.
			TKara.GameSettings.Global.GlobalServicesManager.GlobalServices.DC_GetMonthDaysCompletedEvent -= new SolneRix.DC_MonthDayDataCompletedEventArgs(this.GetMonthDaysCompletedEvent);
			base.UnloadContent();
		}
		
		public override void ResolutionChanged()
		{
			if (this.motherScreen.scrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical)
			{
				// Vertical layout uses two columns and enough rows for every tile: 31 days give
				// ceil(15.5) = 16 rows, and with no items yet it uses 6.
				this.maxRows = ((this.menuItems != null) && (this.menuItems.Count > 0) ? ((int)(System.Math.Ceiling((double)(this.menuItems.Count / 2f)))) : 6);
				this.maxColumns = 2;
				this.sortDirection = SharedClasses.PivotMenuSystem.PivotCategory.SortDirection.LeftToRight;
			}
			else
			{
				this.maxRows = 3;
				this.sortDirection = SharedClasses.PivotMenuSystem.PivotCategory.SortDirection.TopToBottom;
			}
			base.ResolutionChanged();
		}
		
		protected void GetMonthDaysCompletedEvent(object sender, SolneRix.MinetixGamesServiceReference.DC_MonthDayData[] daysData)
		{
			// Clears earlier tiles so that a repeated reply does not duplicate days.
			this.menuItems.Clear();
			this.name = SharedClasses.StringsBase.Get("dc_selectday");
			System.DateTime date = new System.DateTime(this.year, this.month, 1);
			int today = System.DateTime.Now.Day;
			// Walks every date of the requested month, 28 to 31 tiles, and stops when AddDays
			// crosses into the next month.
			while (((date.Year == this.year) && (date.Month == this.month)))
			{
				SolneRix.MinetixGamesServiceReference.DC_MonthDayData dayData = null;
				if ((daysData != null))
				{
					int dayCount = daysData.Length;
					int dayIndex = 0;
					// Linear search for the entry with this day number; the first match wins, and
					// a day missing from the reply leaves dayData null.
					while (((dayIndex < dayCount) && (dayData == null)))
					{
						SolneRix.MinetixGamesServiceReference.DC_MonthDayData candidate = daysData[dayIndex];
						if ((candidate.day == date.Day))
						{
							dayData = candidate;
							break;
						}
						else
						{
							dayIndex = (dayIndex + 1);
							continue;
						}
					}
				}
				int dayNumber = date.Day;
				// Compares only the day of the month with today's day. Later days get a plain tile
				// with no Selected handler.
				if ((date.Day > today))
				{
					SharedClasses.PivotMenuSystem.PivotMenuItem futureItem = new SharedClasses.PivotMenuSystem.PivotMenuItem(dayNumber.ToString(), this, null, SharedClasses.PivotMenuSystem.PivotCategory.menuTile_150x150SourceRectangle);
					this.AddMenuItem(futureItem);
				}
				else
				{
					DC_CurrentMonthPivotItem dayItem = new DC_CurrentMonthPivotItem(dayNumber.ToString(), this, dayData);
					dayItem.Selected += new System.EventHandler<System.EventArgs>(this.pivotitem_Selected);
					this.AddMenuItem(dayItem);
				}
				date = date.AddDays(1d);
			}
			// Re-runs layout so the vertical row count reflects the new number of tiles.
			this.ResolutionChanged();
		}
		
		private void pivotitem_Selected(object sender, System.EventArgs e)
		{
			DC_CurrentMonthPivotItem item = ((DC_CurrentMonthPivotItem)(sender));
			// A day missing from the reply has no data and, like a future day, is not opened.
			if ((item.DayData == null) || (item.DayData.day > System.DateTime.Now.Day))
			{
				return;
			}
			// The new screen is added before this one exits.
			this.motherScreen.ScreenManager.AddScreen(new TKara.DC_DayScreen(item.DayData.day));
			this.motherScreen.ExitScreen();
		}
	}
}
