using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SharedClasses.PivotMenuSystem
{
    /// <summary>
    /// Menu tile with an optional colour tint over its back and a dark band along its bottom edge
    /// that holds the name and, at its right end, a play icon when the tile can be selected.
    /// </summary>
    class PivotMenuItem_BotLine : PivotMenuItem
    {
        /// <summary>
        /// Shared tiles from the menu material, looked up by the first item; a zero width means
        /// not looked up yet.
        /// </summary>
        static Rectangle blank_srcRec;
        static Rectangle playIco_default_srcRec;

        protected bool use_overlayColor;
        protected Color overlayColor;
        protected bool draw_botLine;
        protected bool draw_botLine_PlayIco;
        protected Color botLineColor;
        /// <summary>
        /// Icon drawn at the band's right end; Empty selects the menu's play icon.
        /// </summary>
        protected Rectangle playIco_srcRec;

        #region Constructors
        /// <summary>
        /// A wide (310x150) tile with no image.
        /// </summary>
        public PivotMenuItem_BotLine(string _name, PivotCategory _motherPivot)
            : this(_name, _motherPivot, null, null, PivotCategory.menuTile_310x150SourceRectangle)
        { }

        public PivotMenuItem_BotLine(string _name, PivotCategory _motherPivot, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle)
            : this(_name, _motherPivot, null, _sourceRectangle, _backSourceRectangle)
        { }

        public PivotMenuItem_BotLine(string _name, PivotCategory _motherPivot, Texture2D _texture, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle)
            : this(_name, _motherPivot, _texture, _sourceRectangle, _backSourceRectangle, Rectangle.Empty, Color.Transparent)
        { }

        /// <summary>
        /// An overlay colour with zero alpha leaves the back untinted.
        /// </summary>
        public PivotMenuItem_BotLine(string _name, PivotCategory _motherPivot, Texture2D _texture, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle,
            Rectangle _icon_srcRec, Color _overlayColor)
            : this(_name, _motherPivot, _texture, _sourceRectangle, _backSourceRectangle, _icon_srcRec, _overlayColor, Color.Black * 0.5f, true, true)
        { }

        public PivotMenuItem_BotLine(string _name, PivotCategory _motherPivot, Texture2D _texture, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle,
            Rectangle _icon_srcRec, Color _overlayColor, Color _botLineColor, bool _drawBotLine, bool _drawBotLinePlayIco)
            : base(_name, _motherPivot, _texture, _sourceRectangle, _backSourceRectangle)
        {
            overlayColor = _overlayColor;
            use_overlayColor = _overlayColor.A > 0;
            botLineColor = _botLineColor;
            draw_botLine = _drawBotLine;
            draw_botLine_PlayIco = _drawBotLinePlayIco;

            if (blank_srcRec.Width == 0)
            {
                blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
                playIco_default_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuico_play").SourceRectangle;
            }
            playIco_srcRec = _icon_srcRec.Width > 0 ? _icon_srcRec : playIco_default_srcRec;
        }
        #endregion

        /// <summary>
        /// Band height in unscaled units: one line of tile text plus the text offset above and
        /// below it.
        /// </summary>
        protected float BotLineHeight
        {
            get { return PivotCategory.font.LineSpacing * PivotCategory.tileFontScale + PivotCategory.tileTextOffset.Y * 2f; }
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
            // With a play icon in the band, the name leaves room for it (a square of band height).
            if (name != null && draw_botLine && draw_botLine_PlayIco)
            {
                float measureX = PivotCategory.font.MeasureString(name).X;
                if (measureX > 0)
                {
                    float room = backSourceRectangle.Width - PivotCategory.tileTextOffset.X * 3f - BotLineHeight;
                    nameScale = Math.Min(nameScale, Math.Max(0f, room / measureX) * GameSettings.Global.MenuScale);
                }
            }
        }

        /// <summary>
        /// The tint lies between the back (0.4) and the image (0.3); the band and its icon lie
        /// above the image and below the name (0.1).
        /// </summary>
        protected override void DrawOnBackground(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.DrawOnBackground(_spriteBatch, _position, _alpha, _selected);

            float scale = GameSettings.Global.MenuScale;
            Texture2D menuTexture = GameSettings.Global.MenuMaterial.Texture;
            int tileWidth = (int)(backSourceRectangle.Width * scale);
            int tileHeight = (int)(backSourceRectangle.Height * scale);

            if (use_overlayColor)
            {
                _spriteBatch.Draw(menuTexture, new Rectangle((int)_position.X, (int)_position.Y, tileWidth, tileHeight), blank_srcRec,
                    overlayColor * _alpha, 0f, Vector2.Zero, SpriteEffects.None, 0.38f);
            }

            if (draw_botLine)
            {
                int bandHeight = (int)(BotLineHeight * scale);
                _spriteBatch.Draw(menuTexture, new Rectangle((int)_position.X, (int)_position.Y + tileHeight - bandHeight, tileWidth, bandHeight), blank_srcRec,
                    botLineColor * _alpha, 0f, Vector2.Zero, SpriteEffects.None, 0.2f);

                // The play icon only marks tiles that react to a tap.
                if (draw_botLine_PlayIco && hasSelectedMethod && playIco_srcRec.Height > 0)
                {
                    float icoScale = Math.Min(scale, bandHeight * 0.7f / playIco_srcRec.Height);
                    Vector2 icoPosition = new Vector2(_position.X + tileWidth - PivotCategory.tileTextOffset.X * scale - playIco_srcRec.Width * 0.5f * icoScale,
                        _position.Y + tileHeight - bandHeight * 0.5f);
                    _spriteBatch.Draw(menuTexture, icoPosition, playIco_srcRec, PivotCategory.tileFontColor * _alpha, 0f,
                        new Vector2(playIco_srcRec.Width * 0.5f, playIco_srcRec.Height * 0.5f), icoScale, SpriteEffects.None, 0.15f);
                }
            }
        }
    }
}
