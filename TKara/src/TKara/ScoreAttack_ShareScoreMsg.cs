/*
 * Offers to share a score attack result on Facebook or Twitter. The matching share screen opens
 * with the score and game mode given to the constructor. The button handler is attached in
 * LoadContent and detached in UnloadContent, and both values are saved when the application
 * tombstones.
 */
using SharedClasses;
using static TKara.GameSettings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace TKara{
	class ScoreAttack_ShareScoreMsg : CommonMsgScreenBase{
		private int score;
		private int gameMode;


		public ScoreAttack_ShareScoreMsg(int _score, int _gameMode)
			: base(StringsBase.Get("social_btn_share") + "!", TeakGame.screenManager.FontBold, 0.7f, StringsBase.Get("social_msg_score"), 0.8f){
		    this.score = _score;
            this.gameMode = _gameMode;
			// The Cancel button has a null ID, so BtnSelected does nothing for it.
			AddButton(true, null, 175, StringsBase.Get("com_btn_cancel"));
			AddButton(false, "facebook", 1, 175, StringsBase.Get("social_btn_share"), Global.MenuMaterial.GetTileByName("menuico_facebook").SourceRectangle, 0.30f, new Color(57, 79, 116), Color.White, Color.White);
			AddButton(false, "twitter", 2, 175, StringsBase.Get("social_btn_share"), Global.MenuMaterial.GetTileByName("menuico_twitter").SourceRectangle, 0.30f, new Color(49, 100, 127), Color.White, Color.White);
		}

        #region content
        public override void LoadContent() {
            Selected += new System.EventHandler<CommonMsgBtnEventArgs>(BtnSelected);

			base.LoadContent();
		}

		public override void UnloadContent() {
			Selected -= new System.EventHandler<CommonMsgBtnEventArgs>(BtnSelected);

			base.UnloadContent();
		}
        #endregion


        #region event
        void BtnSelected(object sender, CommonMsgBtnEventArgs cme){
            if (cme.ID_string != null) {
				if(cme.ID_string == "facebook"){
                   // The share screen is added through this screen's own ScreenManager and
                   // receives the stored score and game mode as its last two arguments.
                   ScreenManager.AddScreen(new Facebook_ShareMsg(GameSettings.SharedItem.SocialPointsType.sharescoreonmywall, StringsBase.Get("social_btn_share"), null, false, this.score,this.gameMode));
				}else
				if(cme.ID_string == "twitter"){
				   ScreenManager.AddScreen(new Twitter_ShareMsg(GameSettings.SharedItem.SocialPointsType.sharescoreonmywall, StringsBase.Get("social_btn_share"), null, this.score, this.gameMode));
				}
			}
		}
        #endregion

        public override void applicationIsTombstoning() {
            // Both constructor values are stored under these keys before the base class
            // tombstones.
            ScreenManagerBase.AddTombstoneVariable("scoreattack_sharescoremsg_score", this.score);
            ScreenManagerBase.AddTombstoneVariable("scoreattack_sharescoremsg_gamemode", this.gameMode);

            base.applicationIsTombstoning();
        }
	}
}
