/*
 * Shows a dialog saying the player lacks the social points needed, with a cancel button, a button
 * to get social points and a social meter drawn under the text. The title is "Social planet" or
 * the limited-moves string, depending on _planet. The meter is created only in LoadContent, so
 * Draw depends on LoadContent having run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using FloodedRenderEngine;

using SharedClasses;

namespace TKara
{
	class SocialPlanetMsg:CommonMsgScreenBase
	{
		SocialMeter socialMeter;
		int socialpointsRequired;

		public SocialPlanetMsg(int _socialpointsRequired, bool _planet)
				: base(_planet ? "Social planet" : StringsBase.Get("menu_limitedmoves"), TeakGame.screenManager.FontBold, 0.7f,
					string.Format(StringsBase.Get("sp_title_notenoughpoints"), _socialpointsRequired), 0.8f)
			{
				socialpointsRequired = _socialpointsRequired;

				AddButton(true, "cancel", 175, StringsBase.Get("com_btn_cancel"));

				AddButton(false, "social", 1, 300, StringsBase.Get("sp_btn_getsocialpoints"), null, 0, new Color(65, 122, 152), Color.White, Color.White);
			}

		public override void LoadContent()
		{
			base.LoadContent();

			socialMeter = new SocialMeter(socialpointsRequired);
			socialMeter.LoadContent();
		}

		public override void UnloadContent()
		{
			socialMeter = null;
			base.UnloadContent();
		}

		public override void Draw(float elapsedTime)
		{
			base.Draw(elapsedTime);

			//position
			float scaledTransitionPos = MathHelper.SmoothStep(0, 1, TransitionPosition);
			// As TransitionPosition goes from 0 to 1, the smoothed offset slides the meter from
			// the centre to one full screen width to the right.
			float positionX = GameSettings.Global.screenResolution.X * scaledTransitionPos;

			SpriteBatch spriteBatch = screenManager.SpriteBatch;
			spriteBatch.Begin();

			// Same vertical centring as the dialog box, so the meter stays inside it.
			float positionY = (GameSettings.Global.screenResolution.Y - height * screenScale) * 0.5f;

			// The meter is placed 150 scaled units below the border height and sized to 90% of the
			// dialog width.
			Vector2 pos = new Vector2(GameSettings.Global.screenResolution.X * 0.5f + positionX, positionY + (borderheight + 150) * screenScale);
			socialMeter.Draw(spriteBatch, pos, screenScale, width * 0.9f * screenScale, TransitionAlpha, 0);

			spriteBatch.End();
		}
	}
}
