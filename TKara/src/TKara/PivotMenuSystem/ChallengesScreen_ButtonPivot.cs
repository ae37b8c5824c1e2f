/*
 * Builds a two-column category with two tiles: one to start a new battle and one to join a battle
 * by code. LoadContent starts a background load. That load calls BackgroundLoad, which adds both
 * tiles through Load before handing on to the base. The new-battle tile checks trial status and
 * sign-in, then opens a friends screen. The join-by-code tile signs in and asks for a passcode. It
 * subscribes to the join-completed event, sends the join request, and opens a loading screen when
 * a successful result comes back.
 */
using System;
using SharedClasses.PivotMenuSystem;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using MexondGames;
namespace TKara.PivotMenuSystem
{
	class ChallengesScreen_ButtonPivot : PivotCategory
	{
        #region Init
		public ChallengesScreen_ButtonPivot(String _name, PivotMenuScreenBase _motherScreen)
			: base(_name, _motherScreen)
		{
            maxColumns = 2;
		}
		public override void LoadContent(ContentManager _content)
		{
			//load pivot items..
			base.Run_BackgroundLoad(_content);
		}

		protected override void BackgroundLoad(ContentManager _content)
		{
			// Load runs first so both menu items already exist when the base background-load step
			// runs.
			Load(_content);
			base.BackgroundLoad(_content);
		}

		private void Load(ContentManager _content)
		{
			PivotMenuItem ppi = null;

			// Uses the shared menu icon tile over the standard 310x150 background rectangle, the
			// same size as the code tile below.
			ppi = new PivotMenuItem(SharedClasses.StringsBase.Get("battle_newbattle"), this, GameSettings.Global.MenuMaterial.GetTileByName("menuico_addchallenge").SourceRectangle, PivotCategory.menuTile_310x150SourceRectangle);
			ppi.Selected += new EventHandler<EventArgs>(newChallenge_Selected);
			AddMenuItem(ppi);

            ppi = new PivotMenuItem_BotLine(SharedClasses.StringsBase.Get("battle_enterbattlecode"), this, SharedClasses.BattleScreenBase.BattleMenuMaterial.Texture, SharedClasses.BattleScreenBase.BattleMenuMaterial.GetTileByName("menuitem_battlecode").SourceRectangle, PivotCategory.menuTile_310x150SourceRectangle);
            ppi.Selected += new EventHandler<EventArgs>(entercode_Selected);
            AddMenuItem(ppi);
            // base.LoadContent is called only after both items have been added.
            base.LoadContent(_content);
		}
        #endregion
        #region Button Selected
        private void newChallenge_Selected(object sender, EventArgs e)
        {
            // Trial users always get the trial screen, whatever their sign-in state.
            if (GameSettings.Global.IsTrial)
            {
                motherScreen.ScreenManager.AddScreen(new TrialScreen());
            }
            else
            {
                // Having no online user and having an auto-created account are treated alike: both
                // get the sign-in message instead of the friends screen.
                if (GameSettings.Global.ServiceManager.OnlineUser == null || GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated)
                {
                    GameSettings.Global.DisplayMessage(SharedClasses.StringsBase.Get("battle_newchallengesignin"));
                }
                else
                {
                    motherScreen.ScreenManager.AddScreen(new FriendsScreen(true));
                }
            }
        }
        private void entercode_Selected(object sender, EventArgs e)
        {
            // TrySignIn runs first; if it returns false, the OnlineUser checks are short-circuited
            // and the sign-in message is shown.
            if (!GameSettings.Global.ServiceManager.TrySignIn(false, false, true) || GameSettings.Global.ServiceManager.OnlineUser == null || GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated)
            {
                GameSettings.Global.DisplayMessage(SharedClasses.StringsBase.Get("user_pleasesignin"));
            }
            else
            {
                // The typed result is delivered to entercode_inputScreen_Selected.
                SharedClasses.Input_MessageBox.Show("Enter code", "", "", false, SharedClasses.StringsBase.Get("com_btn_ok"), SharedClasses.StringsBase.Get("com_btn_cancel"), new SharedClasses.Input_MessageBoxEventHandler(entercode_inputScreen_Selected), SharedClasses.Input_MessageBox.CharacterSet.passcode, 100, TeakGame.screenManager.FontBold);
            }
        }
        private void entercode_inputScreen_Selected(object sender, SharedClasses.Input_MessageBoxEventArgs e)
        {
            if (!e.Canceled)
            {
                string enteredCode = e.Result;
                // Null, empty and whitespace-only codes are rejected with the invalid-code
                // message; the code itself is sent untrimmed.
                if (enteredCode != null && enteredCode.Trim().Length > 0)
                {
                    // The handler is attached before the join call so the completion cannot be
                    // missed. The handler detaches itself, so each code entry leaves no lingering
                    // subscription.
                    GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_JoinPasscodeGameCompletedEH += new SolneRix.TurnInfoEventHandler(GlobalServicesManager_GlobalServices_Turn_JoinPasscodeGameCompletedEH);
                    GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_JoinPasscodeGame(enteredCode);
                }
                else GameSettings.Global.DisplayMessage(SharedClasses.StringsBase.Get("battle_invalidcode"));
            }
        }
        private void GlobalServicesManager_GlobalServices_Turn_JoinPasscodeGameCompletedEH(object sender, SolneRix.TurnInfoEventArgs e)
        {
            GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_JoinPasscodeGameCompletedEH -= new SolneRix.TurnInfoEventHandler(GlobalServicesManager_GlobalServices_Turn_JoinPasscodeGameCompletedEH);
            // A non-null sender is treated as an error and its text is shown. A null sender means
            // success and opens the game.
            if (sender != null) GameSettings.Global.DisplayMessage(sender.ToString());
            else { 
                // mapName holds the game mode as a number string, converted through Int16; for
                // example "3" becomes (GameMode)3, loaded with the joined turnID.
                motherScreen.ScreenManager.AddScreen(new LoadingScreen((GameMode)Convert.ToInt16(e.turnInfo.mapName), null, e.turnInfo.turnID, false));
            }
        }
	#endregion
    }
}
