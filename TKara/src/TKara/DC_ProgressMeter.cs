/*
 * Draws the monthly points meter: an icon, a frame built from one tile drawn normally and
 * mirrored, a fill stretched to the displayed percentage, and four medal markers at fixed
 * fractions. drawn_PointsPercent is the displayed value. It starts at the month's percent, Refresh
 * snaps it to the current value, and while unpaused Draw moves it toward
 * DC_CurrentMonth.PointsPercent. Crossing a medal threshold pauses the motion and opens a
 * DC_ShareMedalMsg whose selection resumes it; reaching the target pauses it again. Motion begins
 * paused and starts only through PauseAnim(false). LoadContent must run before Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using System;
using System.Linq;

namespace TKara
{
    class DC_ProgressMeter
    {
        #region Members

        private Rectangle dc_ico_srcRec;
        private Rectangle sp_meter_srcRec;
        private Rectangle dc_meterfill_srcRec;
        private Rectangle[] medals_srcRec;
        /// <summary>
        /// Thresholds matched by index to medals_srcRec: 0.25, 0.5, 0.9 and 1.0 of the month's
        /// points.
        /// </summary>
        private float[] medals_percent;

        /// <summary>
        /// Fraction shown by the fill; it can lag DC_CurrentMonth.PointsPercent while animating.
        /// </summary>
        private float drawn_PointsPercent;
        /// <summary>
        /// True means stopped. IsAnimating returns its negation, and DC_DayPivot blocks challenge
        /// selection while it is false.
        /// </summary>
        private bool animPaused;

        #endregion

        #region Initialize & Load

        public DC_ProgressMeter()
        {
            drawn_PointsPercent = 0.0f;

            if (GameSettings.Global.DC_CurrentMonth != null)
                drawn_PointsPercent = GameSettings.Global.DC_CurrentMonth.PointsPercent;

            // The meter starts still, so nothing moves until PauseAnim(false) is called.
            animPaused = true;
        }

        public void LoadContent()
        {
            dc_ico_srcRec       = GameSettings.Global.MenuMaterial.GetTileByName("dc_ico").SourceRectangle;
            sp_meter_srcRec     = GameSettings.Global.MenuMaterial.GetTileByName("sp_meter").SourceRectangle;
            dc_meterfill_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("dc_meterfill").SourceRectangle;

            medals_percent = new float[4];
            medals_percent[0] = 0.25f;
            medals_percent[1] = 0.5f;
            medals_percent[2] = 0.9f;
            medals_percent[3] = 1.0f;

            medals_srcRec = new Rectangle[4];
            medals_srcRec[0] = GameSettings.Global.MenuMaterial.GetTileByName("dc_minimedal_b").SourceRectangle;
            medals_srcRec[1] = GameSettings.Global.MenuMaterial.GetTileByName("dc_minimedal_s").SourceRectangle;
            medals_srcRec[2] = GameSettings.Global.MenuMaterial.GetTileByName("dc_minimedal_g").SourceRectangle;
            medals_srcRec[3] = GameSettings.Global.MenuMaterial.GetTileByName("dc_minimedal_d").SourceRectangle;
        }

        #endregion

        #region Update

        /// <summary>
        /// Pause or resume animation
        /// </summary>
        /// <param name="_pause"></param>
        public void PauseAnim(bool _pause)      { animPaused = _pause; }
        /// <summary>
        /// Is meter being animated?
        /// </summary>
        /// <returns></returns>
        public bool IsAnimating()               { return !animPaused; }

        /// <summary>
        /// Refresh Challange stats
        /// </summary>
        public void Refresh()
        {
            // Snaps the displayed value to the current one without animation; a null month leaves
            // it unchanged.
            if (GameSettings.Global.DC_CurrentMonth != null)
                drawn_PointsPercent = GameSettings.Global.DC_CurrentMonth.PointsPercent;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="_spriteBatch"></param>
        public void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _defaultScale, float _maxWidth, float _alpha, float _elapsedTime, float _startLayerDepth)
        {
            Vector2 pos = _position;
            // A start depth of 0 draws every part at depth 0; otherwise each step lowers it by
            // 0.01. From 0.089: the icon is at 0.089, the frame at 0.079, the fill at 0.059 and
            // the medals at 0.049.
            float layerDepthStep = (_startLayerDepth == 0.0f) ? 0.0f : 0.01f;
            float layerDepth = _startLayerDepth;

            // Calculate scale and half size size to center items
            Vector2 totSize = new Vector2(dc_ico_srcRec.Width + sp_meter_srcRec.Width * 2.0f, dc_ico_srcRec.Height);
            totSize *= 0.5f;

            // The scale fits the full icon-plus-frame width into _maxWidth minus 10 but never
            // exceeds _defaultScale. Example: icon 160 and frame tile 200 make 560; a _maxWidth of
            // 400 gives 390/560 ≈ 0.70.
            float scale = Math.Min(_defaultScale, (_maxWidth - 10.0f) / (totSize.X * 2.0f));
            totSize *= scale;
            // The icon is drawn at 1/1.6 of the meter scale.
            float view_icoScale = scale * (1.0f / 1.600f);

            // Draw icon
            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(pos.X - totSize.X, pos.Y), new Rectangle?(dc_ico_srcRec), Color.White * _alpha, 0.0f, new Vector2(0.0f, dc_ico_srcRec.Height * 0.5f), view_icoScale, SpriteEffects.None, layerDepth);
            layerDepth -= layerDepthStep;

            // Draw border fugures
            pos.X += -totSize.X + ((float)dc_ico_srcRec.Width * view_icoScale);
            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(pos.X, pos.Y), new Rectangle?(sp_meter_srcRec), Color.White * _alpha, 0.0f, new Vector2(0.0f, sp_meter_srcRec.Height * 0.5f), scale, SpriteEffects.None, layerDepth);
            // The mirrored second half is placed exactly one scaled tile width to the right, which
            // gives a symmetric frame two tiles wide.
            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(pos.X + (float)sp_meter_srcRec.Width * scale, pos.Y), new Rectangle?(sp_meter_srcRec), Color.White * _alpha, 0.0f, new Vector2(0.0f, sp_meter_srcRec.Height * 0.5f), scale, SpriteEffects.FlipHorizontally, layerDepth);
            layerDepth -= layerDepthStep;

            // Calculate position (in pixels)
            float currPercent, borderSize;

            if (animPaused == false && GameSettings.Global.DC_CurrentMonth != null)
            {
                float lastPercent = drawn_PointsPercent;

                // Advances by 0.02 per unit of _elapsedTime, capped at the target. Example: 0.24
                // with an elapsed 0.5 and a target of 0.3 becomes 0.25.
                drawn_PointsPercent = Math.Min(GameSettings.Global.DC_CurrentMonth.PointsPercent, drawn_PointsPercent + _elapsedTime * 0.020f);

                for (int i = 0; i < medals_percent.Length; i++)
                {
                    // A medal counts as crossed only when this step moves from below to at or
                    // above its threshold, so each medal triggers once per rise. A step that
                    // crosses several thresholds opens a message for each one.
                    if (drawn_PointsPercent >= medals_percent[i] && lastPercent < medals_percent[i])
                    {
                        animPaused = true;

                        DC_ShareMedalMsg msg = new DC_ShareMedalMsg(i);
                        msg.Selected += (object o, CommonMsgBtnEventArgs cme) =>
                        {
                            // Any button on the medal message resumes the motion.
                            animPaused = false;
                        };
                        TeakGame.screenManager.AddScreen(msg);
                    }
                }

                // Exact equality holds once Math.Min has returned the target, so the motion stops
                // there.
                if (drawn_PointsPercent == GameSettings.Global.DC_CurrentMonth.PointsPercent)
                    animPaused = true;
            }

            currPercent = drawn_PointsPercent;
            // Inset at each end of the frame, as a fraction of one frame tile width.
            borderSize = 0.045f;

            // Draw meter fill
            layerDepth -= layerDepthStep;
            // The fill starts at the inset, and its X scale is the track length in scaled frame
            // pixels times the percentage. Example: a 200 px tile at scale 1 and 0.5 gives 200 ×
            // 1.91 × 0.5 = 191.
            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(pos.X + (float)sp_meter_srcRec.Width * borderSize * scale, pos.Y), new Rectangle?(dc_meterfill_srcRec), Color.White * _alpha, 0.0f, new Vector2(0.0f, (float)dc_meterfill_srcRec.Height * 0.5f), new Vector2((float)sp_meter_srcRec.Width * (2.0f - borderSize * 2.0f) * currPercent * scale, scale), SpriteEffects.None, layerDepth);
            layerDepth -= layerDepthStep;

            for (int i = 0; i < medals_srcRec.Length; i++)
            {
                float medalPercent = medals_percent[i];
                Rectangle srcRec = medals_srcRec[i];

                // Medals not yet reached are drawn at 40% opacity.
                Color color = Color.White * _alpha * ((currPercent < medalPercent) ? 0.4f : 1.0f);

                // Each medal sits on the same track as the fill end at its threshold. Its origin
                // is bottom-centre and its Y is half the fill height below centre, so its bottom
                // rests on the fill's lower edge.
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(pos.X + (float)sp_meter_srcRec.Width * (borderSize + (2.0f - borderSize * 2.0f) * medalPercent) * scale, pos.Y + (float)dc_meterfill_srcRec.Height * 0.5f * scale), new Rectangle?(srcRec), color, 0.0f, new Vector2((float)srcRec.Width * 0.5f, (float)srcRec.Height * 1.0f), scale, SpriteEffects.None, layerDepth);
            }
        }

        #endregion
    }
}
