/*
 * Shows a congratulations dialog with an earned medal over two counter-rotating starbursts,
 * offering Cancel, Facebook share and Twitter share buttons. The medal index given to the
 * constructor selects the medal tile. It is also passed to whichever share screen opens, together
 * with a number built from the current year and month. The button handler is attached in
 * LoadContent and detached in UnloadContent, and the medal index is saved when the application
 * tombstones.
 */
using SharedClasses;
using static TKara.GameSettings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace TKara{
	class DC_ShareMedalMsg : CommonMsgScreenBase{
		private Rectangle medal_srcRec;
		private Rectangle starburst_srcRec;

		private int medal;


		public DC_ShareMedalMsg(int _medal)
			: base(StringsBase.Get("gameover_congratulations"), TeakGame.screenManager.FontBold, 0f, StringsBase.Get("social_msg_medal"), 0f){
			this.medal = _medal;
			// The Cancel button has a null ID, which BtnSelected ignores, so pressing it opens no
			// share screen.
			AddButton(true, null, 175, StringsBase.Get("com_btn_cancel"));
			AddButton(false, "facebook", 1, 175, StringsBase.Get("social_btn_share"), Global.MenuMaterial.GetTileByName("menuico_facebook").SourceRectangle, 0.30f, new Color(57,79,116), Color.White, Color.White);
			AddButton(false, "twitter", 2, 175, StringsBase.Get("social_btn_share"), Global.MenuMaterial.GetTileByName("menuico_twitter").SourceRectangle, 0.30f, new Color(49,100,127), Color.White, Color.White);

			// Medal indexes 0 to 3 each pick their own tile; any other value leaves medal_srcRec
			// as the default empty rectangle.
			if(_medal == 0) medal_srcRec = Global.MenuMaterial.GetTileByName("dc_medal_b").SourceRectangle;
			else if(_medal == 1) medal_srcRec = Global.MenuMaterial.GetTileByName("dc_medal_s").SourceRectangle;
			else if(_medal == 2) medal_srcRec = Global.MenuMaterial.GetTileByName("dc_medal_g").SourceRectangle;
			else if(_medal == 3) medal_srcRec = Global.MenuMaterial.GetTileByName("dc_medal_d").SourceRectangle;
			starburst_srcRec = Global.MenuMaterial.GetTileByName("effect_starburst1").SourceRectangle;
		}

        #region content
        public override void LoadContent() {
            // The removal in UnloadContent uses a new delegate, which still matches this one
            // because delegates for the same instance and method compare equal.
            Selected += new System.EventHandler<CommonMsgBtnEventArgs>(BtnSelected);

			base.LoadContent();
		}

		public override void UnloadContent() {
			Selected -= new System.EventHandler<CommonMsgBtnEventArgs>(BtnSelected);

			base.UnloadContent();
		}
        #endregion


        #region event
        void BtnSelected(object sender, CommonMsgBtnEventArgs e){
            if (e.ID_string != null) {
				// Year and month are joined as text and then parsed. The month is not zero-padded,
				// so months 1 to 9 add one digit and months 10 to 12 add two.
				int date = System.Convert.ToInt32(string.Format("{0}{1}", System.DateTime.Now.Year, System.DateTime.Now.Month));

				if(e.ID_string == "facebook"){
					TeakGame.screenManager.AddScreen(new Facebook_ShareMsg(GameSettings.SharedItem.SocialPointsType.sharemedalonmywall, StringsBase.Get("social_btn_share"), null, false, medal, date));
				}else
				if(e.ID_string == "twitter"){
					TeakGame.screenManager.AddScreen(new Twitter_ShareMsg(GameSettings.SharedItem.SocialPointsType.sharemedalonmywall, StringsBase.Get("social_btn_share"), null, medal, date));
				}
			}
		}
        #endregion

        public override void applicationIsTombstoning() {
            // The medal is stored under this key before the base class tombstones.
            ScreenManagerBase.AddTombstoneVariable("dc_sharemedalmsg_medal", this.medal);

            base.applicationIsTombstoning();
        }

        #region draw
        public override void Draw(float elapsedTime) {
			base.Draw(elapsedTime);
			float movement = MathHelper.SmoothStep(0.0f, 1.0f, TransitionPosition);
			float extra_x = (Global.screenResolution.X * movement);
			SpriteBatch spriteBatch = screenManager.SpriteBatch;
			spriteBatch.Begin();

			// The starbursts and the medal share one center: the screen middle, lowered by 20
			// scaled units and slid right by extra_x.
			Vector2 drawPosition = new Vector2((Global.screenResolution.X * 0.5f) + extra_x, (Global.screenResolution.Y * 0.5f) + (20f * screenScale));
			// The two starbursts turn in opposite directions at 0.4 times TotalElapsedTime and
			// differ slightly in scale (1.7 and 1.6). The medal follows at screenScale, so with
			// the default Begin it is drawn over them.
			spriteBatch.Draw(Global.MenuMaterial.Texture, drawPosition, starburst_srcRec, Color.White * TransitionAlpha, Global.TotalElapsedTime * 0.4f, new Vector2(starburst_srcRec.Width * 0.5f, starburst_srcRec.Height * 0.5f), screenScale * 1.7f, SpriteEffects.None, 0f);
			spriteBatch.Draw(Global.MenuMaterial.Texture, drawPosition, starburst_srcRec, Color.White * TransitionAlpha, Global.TotalElapsedTime * -0.4f, new Vector2(starburst_srcRec.Width * 0.5f, starburst_srcRec.Height * 0.5f), screenScale * 1.6f, SpriteEffects.None, 0f);
			spriteBatch.Draw(Global.MenuMaterial.Texture, drawPosition, medal_srcRec, Color.White * TransitionAlpha, 0f, new Vector2(medal_srcRec.Width * 0.5f, medal_srcRec.Height * 0.5f), screenScale, SpriteEffects.None, 0f);

			spriteBatch.End();
		}
        #endregion
    }
}
