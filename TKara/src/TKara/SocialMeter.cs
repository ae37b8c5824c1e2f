/*
 * Draws a social points meter: an icon, a two-half bar, a white fill for the player's current
 * points, an optional red fill for a required amount, and two threshold icons on the bar.
 * LoadContent must run before Draw, because Draw sizes and positions every part from the tile
 * rectangles it reads. All positions derive from one scale factor that shrinks the widget to fit
 * the given maximum width. Fill lengths and icon positions are fractions of a 700-point track.
 */
using static TKara.GameSettings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;


namespace TKara{
	class SocialMeter{
        #region Rectangles
        private Rectangle sp_ico_srcRec;
		private Rectangle sp_meter_srcRec;
		private Rectangle sp_meterfill_srcRec;
		private Rectangle sp_planetico_srcRec;
		private Rectangle sp_scoreico_srcRec;
        #endregion
        /// <summary>
        /// A required amount of 0, the default, means no requirement: no red fill is drawn and
        /// neither icon is blocked.
        /// </summary>
        private int socialPointsRequired;


		public SocialMeter() : this(0){}
		public SocialMeter(int _socialPointsRequired){
			this.socialPointsRequired = _socialPointsRequired;
		}

        #region content
        public void LoadContent(){
			sp_ico_srcRec = Global.MenuMaterial.GetTileByName("sp_ico").SourceRectangle;
			sp_meter_srcRec = Global.MenuMaterial.GetTileByName("sp_meter").SourceRectangle;
			sp_meterfill_srcRec = Global.MenuMaterial.GetTileByName("sp_meterfill").SourceRectangle;
			sp_planetico_srcRec = Global.MenuMaterial.GetTileByName("sp_planetico").SourceRectangle;
			sp_scoreico_srcRec = Global.MenuMaterial.GetTileByName("sp_scoreico").SourceRectangle;
		}
        #endregion


        #region draw
        public void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _defaultScale, float _maxWidth, float _alpha, float _startLayerDepth){
		    Vector2 drawPosition = _position;
			// With a start depth of 0 every part shares depth 0; otherwise each later group is
			// drawn 0.001 lower.
			float layerDepthStep = (_startLayerDepth == 0) ? 0f : 0.001f;
			float layerDepth = _startLayerDepth;
			
			//make a scale for the widget, this gets adjusted based on device width
			Vector2 scaleOffset = new Vector2(sp_ico_srcRec.Width + (sp_meter_srcRec.Width * 2f), sp_ico_srcRec.Height) * 0.5f;
			// scaleOffset.X times 2 is the full unscaled width: the icon plus two meter halves.
			// For example, an icon of 60 and a meter of 200 give 460, and a _maxWidth of 240 gives
			// (240 - 10) / 460 = 0.5, which is used unless _defaultScale is smaller.
			float s = Math.Min(_defaultScale, (_maxWidth-10f) / (scaleOffset.X * 2)); //10 pxl margin.
			scaleOffset *= s;

			//brights
			_spriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(drawPosition.X - scaleOffset.X, drawPosition.Y), sp_ico_srcRec, Color.White * _alpha, 0f, new Vector2(0f, sp_ico_srcRec.Height * 0.5f), s, SpriteEffects.None, layerDepth);
			//buff
			layerDepth -= layerDepthStep;
			
			// The bar begins at the widget's left edge plus the scaled icon width. Its second half
			// is the same tile, mirrored and placed right after the first.
			drawPosition.X += -scaleOffset.X + (sp_ico_srcRec.Width*s);
			_spriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(drawPosition.X, drawPosition.Y), sp_meter_srcRec, Color.White * _alpha, 0f, new Vector2(0f, sp_meter_srcRec.Height * 0.5f), s, SpriteEffects.None, layerDepth);
			_spriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(drawPosition.X + (sp_meter_srcRec.Width*s), drawPosition.Y), sp_meter_srcRec, Color.White * _alpha, 0f, new Vector2(0f, sp_meter_srcRec.Height * 0.5f), s, SpriteEffects.FlipHorizontally, layerDepth);
			//buff
			layerDepth -= layerDepthStep;

			//fillers....
			float totalMeterPointsAdjusted = 700;
			// The track starts 0.045 meter widths in and spans 2 - 0.09 = 1.91 meter widths, all
			// of it standing for 700 points. For example, 350 points give a fill of 0.955 meter
			// widths before scaling.
			float startOffset = 0.045f;
			// The red fill appears only for a positive requirement the player has not yet reached;
			// its length is the requirement over 700 of the track, with no upper clamp.
			if((socialPointsRequired > 0) && (socialPointsRequired > Global.SocialPoints)){
				_spriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(drawPosition.X + ((sp_meter_srcRec.Width*startOffset)*s), drawPosition.Y), sp_meterfill_srcRec, Color.Red * 0.6f * _alpha, 0f, new Vector2(0f, sp_meterfill_srcRec.Height * 0.5f), new Vector2((sp_meter_srcRec.Width * ((2f)-(startOffset*2)) * (socialPointsRequired/totalMeterPointsAdjusted))*s, s), SpriteEffects.None, layerDepth);
			}
			//buff
			layerDepth -= layerDepthStep;
			
			// The white fill fraction is clamped at 1, so points above 700 still fill exactly the
			// track.
			_spriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(drawPosition.X + ((sp_meter_srcRec.Width*startOffset)*s), drawPosition.Y), sp_meterfill_srcRec, Color.White * _alpha, 0f, new Vector2(0f, sp_meterfill_srcRec.Height * 0.5f), new Vector2((sp_meter_srcRec.Width * ((2f)-(startOffset*2)) * (Math.Min(1f, Global.SocialPoints/totalMeterPointsAdjusted)))*s, s), SpriteEffects.None, layerDepth);
			//buff
			layerDepth -= layerDepthStep;

			//icons..
			float spIconPoints = limitedMoves_socialPoints;
			// An icon is dimmed to 0.4 when the requirement exceeds its threshold. It sits at its
			// threshold over 700 along the track, with its bottom center on the fill's lower edge.
			Color spIconColor = Color.White * _alpha * (socialPointsRequired > spIconPoints ? 0.4f : 1f);
			bool spIconColorBlocked = false;
			// A positive requirement at or below the limited-moves threshold sets this flag, which
			// also dims the planet icon even when the requirement is below that icon's own
			// threshold.
			if((socialPointsRequired > 0) && (socialPointsRequired <= spIconPoints)){ spIconColorBlocked = true; }
			
			_spriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(drawPosition.X + ((sp_meter_srcRec.Width * (startOffset + (((2f) - (startOffset*2)) * (spIconPoints / totalMeterPointsAdjusted)))) *s), drawPosition.Y + ((sp_meterfill_srcRec.Height * 0.5f) * s)), sp_scoreico_srcRec, spIconColor, 0f, new Vector2(sp_scoreico_srcRec.Width * 0.5f, sp_scoreico_srcRec.Height*1f), s, SpriteEffects.None, layerDepth);
			
			
			spIconPoints = scorePlanet_socialPoints;
			spIconColor = Color.White * _alpha * ((socialPointsRequired > spIconPoints | spIconColorBlocked) ? 0.4f : 1f);
			
			_spriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(drawPosition.X + ((sp_meter_srcRec.Width * (startOffset + (((2f) - (startOffset*2)) * (spIconPoints / totalMeterPointsAdjusted)))) *s), drawPosition.Y + ((sp_meterfill_srcRec.Height * 0.5f) * s)), sp_planetico_srcRec, spIconColor, 0f, new Vector2(sp_planetico_srcRec.Width * 0.5f, sp_planetico_srcRec.Height*1f), s, SpriteEffects.None, layerDepth);
		}
        #endregion
    }
}
