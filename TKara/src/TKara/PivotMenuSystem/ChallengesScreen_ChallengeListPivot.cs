/*
 * Shows one list of turn-based games: my turn, their turn or completed, picked by battleListType.
 * Each list reads its array from the global services manager. Draw does most of the work each
 * frame. It fades the pivot's alpha and width, draws a turn icon beside the title, and shows a
 * fading "Refreshing.." label while games are being fetched. When NeedRefresh is set and no fetch
 * or loading screen is active, it rebuilds the items from the array. Item clicks go to
 * ppi_Selected, which removes a game or launches it and then sets NeedRefresh so the next Draw
 * rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedClasses.PivotMenuSystem;
using SharedClasses;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MexondGames;
using SolneRix.MinetixGamesServiceReference;
namespace TKara.PivotMenuSystem
{
	class ChallengesScreen_ChallengeListPivot : BattlesPivotBase
	{
		#region Init
        #region Init Images
        /// <summary>
        /// Icon source rectangles, filled in LoadContent only when the battle menu material exists;
        /// otherwise they keep their default empty value.
        /// </summary>
        Rectangle ico_theirTurnSrcRec, ico_yourTurnSrcRec;
        #endregion
        public ChallengesScreen_ChallengeListPivot(String _name, BattlesPivotItemBase.BattleListType _listType, int _categoryIndex, bool _isTurn, PivotMenuScreenBase _motherScreen)
            : base(_name, _listType, _categoryIndex, _isTurn, _motherScreen) { }
        
        public override void LoadContent(ContentManager _content)
		{
            // Loads the content shared by all ChallengesPivotItem instances through a static call,
            // before any item is created in Draw.
            ChallengesPivotItem.LoadContent(_content);
            if (BattleScreenBase.BattleMenuMaterial != null)
            {
                ico_theirTurnSrcRec = BattleScreenBase.BattleMenuMaterial.GetTileByName("ico_theirturn").SourceRectangle;
                ico_yourTurnSrcRec = BattleScreenBase.BattleMenuMaterial.GetTileByName("ico_yourturn").SourceRectangle;
             }
            // Called after the icons are read so layout is computed once content is ready.
            ResolutionChanged();
		}
       
        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        private void ppi_Selected(object sender, EventArgs e)
		{
            ChallengesPivotItem ppi = (ChallengesPivotItem)sender;
            // Clicks are ignored while a game list or challenge fetch is in progress, so the
            // arrays are not edited while being replaced.
            if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.turn_getgames && GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.getchallenges)
            {
                // Clicked returns which inner button was hit: 0 removes the game, 1 loads it, and
                // any other value only changes selection.
                int button = ppi.Clicked(TeakGame.screenManager.Input);
               
                // Every other item is unselected, and the clicked item's index is stored in
                // justClickedIndex.
                for (int j = 0; j < menuItems.Count; j++)
                {
                    ChallengesPivotItem lpi = (ChallengesPivotItem)menuItems[j];
                    if (lpi != ppi)
                    {
                         lpi.UnSelect();
                    }
                    else justClickedIndex = j;
                }
                
                if (button == 0)
                { //remove
                    // The game is removed on the service, and also filtered out of the local
                    // completed array so it vanishes before the next fetch. For example, removing
                    // turnID 7 from [5, 7, 9] leaves [5, 9].
                    int id = Convert.ToInt32(ppi.ItemDataObject.turnID);
                    GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_RemoveGame(id);
                    List<TurnInfo> completedGames = new List<TurnInfo>();
                    for (int i = 0; i < GameSettings.Global.GlobalServicesManager.Turn_Completed.Length; i++)
                    {
                        if (GameSettings.Global.GlobalServicesManager.Turn_Completed[i].turnID != id)
                            completedGames.Add(GameSettings.Global.GlobalServicesManager.Turn_Completed[i]);
                    }
                    // The array is replaced only when something was actually filtered out.
                    if (completedGames.Count != GameSettings.Global.GlobalServicesManager.Turn_Completed.Length)
                    {
                        GameSettings.Global.GlobalServicesManager.Turn_Completed = completedGames.ToArray();
                    }
                    NeedRefresh = true;
                }
                else if (button == 1)
                { //load
                    if (GameSettings.Global.IsTrial)
                    {
                        motherScreen.ScreenManager.AddScreen(new TrialScreen());
                    }
                    else
                    {
                        // mapName carries the numeric game mode, converted through Int16 to
                        // GameMode.
                        motherScreen.ScreenManager.AddScreen(new LoadingScreen((GameMode)Convert.ToInt16(ppi.ItemDataObject.mapName), null, ppi.ItemDataObject.turnID, false));
                        // The list is marked for rebuild and all items are unselected; Draw holds
                        // the rebuild back while the LoadingScreen exists.
                        NeedRefresh = true;
                        for (int j = 0; j < menuItems.Count; j++)((ChallengesPivotItem)menuItems[j]).UnSelect();
                    }
                }
            }
		}
		#endregion
		#region HandleInput
        #endregion
		#region Draw
       

        protected override int nrOfListItems
        {
            get
            {
                // myTurn maps to Turn_MyTurn, theirTurn to Turn_Waiting, and any other type to
                // Turn_Completed. A null array counts as zero items.
                TurnInfo[] menuData = battleListType == BattlesPivotItemBase.BattleListType.myTurn ? GameSettings.Global.GlobalServicesManager.Turn_MyTurn : battleListType == BattlesPivotItemBase.BattleListType.theirTurn ? GameSettings.Global.GlobalServicesManager.Turn_Waiting : GameSettings.Global.GlobalServicesManager.Turn_Completed;
                if (menuData != null) return menuData.Length;
                else return 0;
            }
        }

	    
		

		public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
		{
            // A narrowing pivot fades out: alpha is capped by last_width / 100, and a width of
            // zero or less hides it completely.
            if (last_width < 100)
            {
                alpha = last_width <= 0 ? 0 : Math.Min(alpha, last_width / 100);
            }
            base.Draw(_spriteBatch, _position, _selected);
            float newWidth = Width;
			bool isSet = false;
            if (menuItems != null && menuItems.Count > 0)
            {
                isSet = true;
            }
            // With items present but no width yet, the target is two tiles wide when scrolling
            // horizontally, or one tile's height when scrolling vertically. A named pivot with no
            // items collapses to zero.
            if (isSet && Width == 0)
            {
                if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal)
                    newWidth = menuItemSize.X * 2 * GameSettings.Global.MenuScale;
                else
                    newWidth = menuItemSize.Y * 1 * GameSettings.Global.MenuScale;
            }
            else if (!isSet && name != null)
            {
                newWidth = 0;
            }

            // The turn icon is drawn just right of the title text, vertically centred on the
            // title. It is shown only for the my-turn and their-turn lists when they have items.
            if (name != null && name.Length > 0 && isSet && battleListType != BattlesPivotItemBase.BattleListType.completed)
            {
                Rectangle ico_tempSrcRec = battleListType == BattlesPivotItemBase.BattleListType.myTurn ? ico_yourTurnSrcRec : ico_theirTurnSrcRec;
                Vector2 nameSize = PivotCategory.font.MeasureString(name);
                _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, _position + new Vector2((20 + nameSize.X) * GameSettings.Global.MenuScale * PivotCategory.categoryFontScale , PivotCategory.titleHeight * 0.5f * GameSettings.Global.MenuScale * PivotCategory.categoryFontScale), ico_tempSrcRec, Color.White * alpha, 0, new Vector2(0, ico_tempSrcRec.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0);

            }
			
			if (refreshingAlpha > 0 || GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.turn_getgames || GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.getchallenges)
			{
                TurnInfo[] menuData = battleListType == BattlesPivotItemBase.BattleListType.myTurn ? GameSettings.Global.GlobalServicesManager.Turn_MyTurn : battleListType == BattlesPivotItemBase.BattleListType.theirTurn ? GameSettings.Global.GlobalServicesManager.Turn_Waiting : GameSettings.Global.GlobalServicesManager.Turn_Completed;
				// The label fades in by 0.032 per Draw, reaching 1 after 32 frames, only while
				// turn games are being fetched and this list is empty. Otherwise it fades out at
				// the same rate.
				if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.turn_getgames && (menuData == null || menuData.Length == 0))
				{

					refreshingAlpha = Math.Min(refreshingAlpha += 0.032f, 1.0f);
				}
				else
				{
					refreshingAlpha = Math.Max(refreshingAlpha -= 0.032f, 0);
				}
				if (refreshingAlpha > 0)
					_spriteBatch.DrawString(SharedClasses.PivotMenuSystem.PivotCategory.font, "Refreshing..", new Vector2(35, 45) * GameSettings.Global.MenuScale + _position, PivotCategory.titleColor * refreshingAlpha * motherScreen.TransitionAlpha, 0, Vector2.Zero, GameSettings.Global.MenuScale * 0.55f, SpriteEffects.None, 0);
			}
			// The rebuild is held back while the screen is inactive, while either fetch runs, or
			// while a LoadingScreen is open, so it happens once the data and screen are settled.
			if (NeedRefresh && motherScreen.ScreenState == SharedClasses.ScreenState.Active && GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.getchallenges && GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction != GlobalServicesManagerBase.WebServiceUserAction.turn_getgames && !TeakGame.screenManager.ContainsScreen(typeof(LoadingScreen)))
			{
                TurnInfo[] menuData = battleListType == BattlesPivotItemBase.BattleListType.myTurn ? GameSettings.Global.GlobalServicesManager.Turn_MyTurn : battleListType == BattlesPivotItemBase.BattleListType.theirTurn ? GameSettings.Global.GlobalServicesManager.Turn_Waiting : GameSettings.Global.GlobalServicesManager.Turn_Completed;
                // On the first rebuild, contentLoaded is reset so that base.LoadContent(null)
                // below loads content for the new items.
                if (firstLoad) contentLoaded = false;
				foreach (PivotMenuItem pmi in menuItems)
				    ((ChallengesPivotItem)pmi).Dispose();
                // If the item count changes, or there is no data, the selected index is reset to
                // -1 so it cannot point past the new list.
                if (menuData == null || menuData.Length != menuItems.Count) selectedListItemIndex = -1;
				menuItems.Clear();
				 if (menuData != null)
				 {
					 for (int i = 0; i < menuData.Length; i++)
                     {
                         TurnInfo ci = menuData[i];
                         ChallengesPivotItem ppi = null;
                         ppi = new ChallengesPivotItem(ci, battleListType, this);
                        // Every rebuilt item gets ppi_Selected; the old items were disposed above,
                        // so their handlers go with them.
                        ppi.Selected += new EventHandler<EventArgs>(ppi_Selected);
                        AddMenuItem(ppi);
                    }
                    newWidth = menuItemSize.Y * 1 * GameSettings.Global.MenuScale;
                }
				
				 // Later rebuilds snap alpha back to 1; the first load leaves alpha to the normal
				 // fade.
				 if (!firstLoad) alpha = 1;
				 if (firstLoad)	base.LoadContent(null);
                firstLoad = false;
                NeedRefresh = false;
			} 
            
            if (newWidth != last_width)
            {
                // Width is interpolated between the target and the last width by
                // changeWidth_animtime, after a zero time is raised to 1. For example, a time of
                // 0.5 with target 300 and last 100 gives 200.
                if (changeWidth_animtime == 0) changeWidth_animtime = 1;
                Width = MathHelper.Lerp(newWidth, last_width, changeWidth_animtime);
            }
            if (last_width != newWidth)
            {
                last_width = Width;
            }
		}
	#endregion
	}
}
