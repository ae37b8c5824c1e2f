/*
 * Builds the daily challenge dialog in one of two forms: a result shown after the challenge is
 * finished, or a briefing shown before it is played. The constructor chooses the title, the goal
 * message, up to two label-and-points rows and the buttons. LoadContent then measures the row
 * labels, and Draw lays out each row as label, challenge icon and points count, using those
 * measurements. A row is drawn only when its label string is non-null, so the constructor's
 * choices decide which rows appear.
 */
using SharedClasses;
using static TKara.GameSettings;
using SolneRix;
using SolneRix.MinetixGamesServiceReference;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;


namespace TKara{
	class DC_PlayMsg : CommonMsgScreenBase{
		public DC_ChallengeData ChallangeData;
		private string reward_string;
		private Vector2 reward_string_size;
		private string rewardPoints_string;
		private string bonus_string;
		private Vector2 bonus_string_size;
		private string bonusPoints_string;

		private Rectangle dc_ico_srcRec;


		/// <summary>
		/// The title is the congratulations text when completed and the challenge name otherwise;
		/// the message starts as null and is only set in the briefing branch below.
		/// </summary>
		public DC_PlayMsg(DC_ChallengeData _challangeData, bool _completed)
			: base(_completed ? StringsBase.Get("gameover_congratulations") : _challangeData.name, TeakGame.screenManager.FontBold, 0f, null, 0f) {
			ChallangeData = _challangeData;
			// The goal fields (game mode, time or move limit, win condition, objective) are read
			// from this decrypted copy, while points and day bonus are read straight from the
			// passed data.
			GlobalServicesManager.DailyChallange dailyChallange = GameSettings.Global.GlobalServicesManager.DectryptDailyChallangeData(_challangeData);

			reward_string = null;
			bonus_string = null;
			if(_completed){
				if(!GameSettings.Global.DailyChallangeData.previouslyCompleted) reward_string = StringsBase.Get("dc_yourecieved");
				else reward_string = StringsBase.Get("dc_prevcompletedfor");
				rewardPoints_string = string.Format("x {0}", _challangeData.points);
				// In the result form the bonus row exists only when the whole day is complete;
				// otherwise bonus_string stays null and Draw skips that row.
				if(DC_DayScreen.isDayComplete){
					bonus_string = StringsBase.Get("dc_dailybonus") + ": ";
					bonusPoints_string = string.Format("x {0}", _challangeData.daybonus);
				}
				AddButton(true, "ok", 300, StringsBase.Get("com_btn_ok").ToUpper());
			}else{
				string time_string = null;
				// The limit text is in minutes for TimeTrial, with timeormoves divided by 60, and
				// a move count for LimitedMoves and DirectHit. Any other mode leaves it null, and
				// it is still passed as the second argument of the goal text.
				if(dailyChallange.gameMode == GameMode.TimeTrial) time_string = string.Format(StringsBase.Get("dc_minutes"), dailyChallange.timeormoves / 60);
				else if(dailyChallange.gameMode == GameMode.LimitedMoves || dailyChallange.gameMode == GameMode.DirectHit) time_string = string.Format(StringsBase.Get("dc_moves"), dailyChallange.timeormoves);
				// Only these win conditions set a message; any other leaves it null, as the base
				// received it.
				if(dailyChallange.winConditions == WinConditions.CollectScore) message = string.Format(StringsBase.Get("dc_goal_collectscore"), dailyChallange.objectiveAmount, time_string);
				else if(dailyChallange.winConditions == WinConditions.CollectCombos) message = string.Format(StringsBase.Get("dc_goal_collectcombos"), dailyChallange.objectiveAmount, time_string);
				else if(dailyChallange.winConditions == WinConditions.CollectColor && dailyChallange.objectiveVar > 5) message = string.Format(StringsBase.Get("dc_goal_collectpatterns"), dailyChallange.objectiveAmount, time_string);
				else if(dailyChallange.winConditions == WinConditions.CollectColor) message = string.Format(StringsBase.Get("dc_goal_collectcolor"), dailyChallange.objectiveAmount, time_string);
				reward_string = StringsBase.Get("dc_reward");
				rewardPoints_string = string.Format("x {0}", _challangeData.points);
				bonus_string = StringsBase.Get("dc_dailybonusinfo");
				bonusPoints_string = string.Format("x {0}", _challangeData.daybonus);
				// When a gameplay screen is already in the screen manager, only an OK button is
				// offered; otherwise Cancel and a highlighted Play button, identified by "play",
				// appear.
				if(TeakGame.screenManager.ContainsScreen(typeof(GameplayScreen))){
					AddButton(true, "ok", 300, StringsBase.Get("com_btn_ok").ToUpper());
				}else{
					AddButton(true, "cancel", 175, StringsBase.Get("com_btn_cancel"));
					AddButton(false, "play", 1, 300, StringsBase.Get("com_play"), null, 0f, new Color(179, 153, 68), Color.White, Color.White);
				}
			}
		}

        #region content
		/// <summary>
		/// Runs after base.LoadContent, reading the icon tile from material and measuring each
		/// non-null label with message_font. Draw uses these widths to put the icon right after the
		/// label, and these heights to center the row vertically.
		/// </summary>
		public override void LoadContent() {
			base.LoadContent();

			dc_ico_srcRec = material.GetTileByName("dc_ico").SourceRectangle;
			if(reward_string != null) reward_string_size = message_font.MeasureString(reward_string);
			if(bonus_string != null) bonus_string_size = message_font.MeasureString(bonus_string);
		}

		public override void UnloadContent() {
			// Drops the challenge reference before the base class unloads.
			ChallangeData = null;

			base.UnloadContent();
		}
        #endregion


        #region draw
		public override void Draw(float elapsedTime) {
			base.Draw(elapsedTime);
			// SmoothStep eases TransitionPosition between 0 and 1, and extra_x shifts every row
			// right by that fraction of the screen width during transitions.
			float movement = MathHelper.SmoothStep(0.0f, 1.0f, TransitionPosition);
			float extra_x = (Global.screenResolution.X * movement);
			Color buff_color = Color.White * TransitionAlpha;
			float scale = 0.5f;

			SpriteBatch spriteBatch = screenManager.SpriteBatch;
			spriteBatch.Begin();

			Texture2D texture = material.Texture;
			Vector2 drawPosition;

			// mid_x and mid_y are the top-left corner of the scaled dialog centered on screen; the
			// rows are placed relative to this corner.
			float mid_y = (Global.screenResolution.Y - height * screenScale) * 0.5f;
			float mid_x = (Global.screenResolution.X - width * screenScale) * 0.5f;
			if(reward_string != null){
				drawPosition = new Vector2(mid_x + (5f * screenScale) + extra_x, mid_y + ((borderheight + 120f) * screenScale));
				spriteBatch.DrawString(message_font, reward_string, drawPosition, text_color * TransitionAlpha, 0f, new Vector2(0f, (reward_string_size.Y * 0.5f)), (message_scale * screenScale), SpriteEffects.None, 0f);
				// The label's drawn width is its measured width times the same scale used to draw
				// it, so the half-size icon starts exactly where the label ends.
				drawPosition.X += reward_string_size.X * message_scale * screenScale;
				spriteBatch.Draw(texture, drawPosition, dc_ico_srcRec, buff_color, 0f, new Vector2(0f, dc_ico_srcRec.Height * 0.5f), scale * screenScale, SpriteEffects.None, 0f);
				drawPosition.X += dc_ico_srcRec.Width * scale * screenScale;
				// The points text is drawn 1.3 times larger than the label but keeps the label's
				// half-height as its vertical origin.
				spriteBatch.DrawString(message_font, rewardPoints_string, drawPosition, text_color * TransitionAlpha, 0f, new Vector2(0f, (reward_string_size.Y * 0.5f)), (message_scale * 1.3f * screenScale), SpriteEffects.None, 0f);
			}
			if(bonus_string != null){
				drawPosition = new Vector2(mid_x + (5f * screenScale) + extra_x, mid_y + ((borderheight + 165f) * screenScale));
				spriteBatch.DrawString(message_font, bonus_string, drawPosition, text_color * TransitionAlpha, 0f, new Vector2(0f, (bonus_string_size.Y * 0.5f)), (message_scale * screenScale), SpriteEffects.None, 0f);
				drawPosition.X += bonus_string_size.X * message_scale * screenScale;
				spriteBatch.Draw(texture, drawPosition, dc_ico_srcRec, buff_color, 0f, new Vector2(0f, dc_ico_srcRec.Height * 0.5f), scale * screenScale, SpriteEffects.None, 0f);
				drawPosition.X += dc_ico_srcRec.Width * scale * screenScale;
				spriteBatch.DrawString(message_font, bonusPoints_string, drawPosition, text_color * TransitionAlpha, 0f, new Vector2(0f, (bonus_string_size.Y * 0.5f)), (message_scale * 1.3f * screenScale), SpriteEffects.None, 0f);
			}

			spriteBatch.End();
		}
        #endregion
    }
}
