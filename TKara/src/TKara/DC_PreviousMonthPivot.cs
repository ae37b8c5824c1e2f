/*
 * Shows previous months as pivot menu items, each holding its month data and labelled with the
 * month's full name. The layout is set on resolution change: two columns when the screen scrolls
 * vertically, otherwise three rows filled top to bottom.
 */
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework.Content;
using SolneRix.MinetixGamesServiceReference;
using System;

namespace TKara
{
	class DC_PreviousMonthPivot : PivotCategory
	{
		public DC_PreviousMonthPivot(string _name, PivotMenuScreen _motherScreen)
			: base(_name, _motherScreen)
		{

		}

		public override void LoadContent(ContentManager _content)
		{
			base.LoadContent(_content);
		}

		public override void ResolutionChanged()
		{
			if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
			{
				// Takes one row per pair of items, rounded up (5 items give 3 rows), or 6 rows
				// when there are no items yet.
				maxRows = menuItems != null && menuItems.Count > 0 ? (int)Math.Ceiling(menuItems.Count / 2f) : 6;
				maxColumns = 2;
				sortDirection = PivotCategory.SortDirection.LeftToRight;
			}
			else
			{
				maxRows = 3;
				sortDirection = PivotCategory.SortDirection.TopToBottom;
			}

			base.ResolutionChanged();
		}

		public void AddMonth(int year, int month, DC_MonthData monthdata)
		{
			// "MMMM" gives the full month name in the current culture; a month outside 1–12 makes
			// the DateTime constructor throw.
			string monthLabel = new DateTime(year, month, 1).ToString("MMMM");
			AddMenuItem(new DC_PreviousMonthPivotItem(monthLabel, this, monthdata));
		}
	}
}
