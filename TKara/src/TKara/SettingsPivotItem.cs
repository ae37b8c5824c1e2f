/*
 * A 310x150 menu tile that shows an on/off icon and an "on"/"off" label for one sound setting. It
 * keeps no copy of the setting. On every Draw it reads the global sfx or music volume, so a change
 * made by SettingsPivot's handlers shows on the next frame. The icon is drawn centred near the top
 * of the tile, in full white when on, or dimmed when off. The label is localised and measured only
 * when the on state changes, and is reused otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace TKara
{
    class SettingsPivotItem : PivotMenuItem_BotLine
    {
        public enum SettingsTypeEnum { sfx,music,fullscreen };

        /// <summary>
        /// Either rectangle may be null; Draw then uses Rectangle.Empty and skips the icon.
        /// </summary>
        Rectangle? ico_on_srcRec,ico_off_srcRec;
        SettingsTypeEnum settingsType;
        /// <summary>
        /// These fields cache the label and its measured size between frames, keyed by the last on
        /// state.
        /// </summary>
        bool last_on = false;
        string onoff_string;
        Vector2 onoff_string_pivot;

        public SettingsPivotItem(string _name, PivotCategory _motherPivot, SettingsTypeEnum _settingsType, Rectangle? _ico_on_srcRec, Rectangle? _ico_off_srcRec)
            : base(_name, _motherPivot, null, null, PivotCategory.menuTile_310x150SourceRectangle, Rectangle.Empty,Color.Black*0.0f,new Color(0,0,0)*(0.5f),true,false)
        {
            settingsType = _settingsType;
            ico_on_srcRec = _ico_on_srcRec;
            ico_off_srcRec = _ico_off_srcRec;
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
        }
        
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);
            Color iconColor = Color.White*_alpha;
            Rectangle ico_srcRec;
            bool isOn = false;

            // Only sfx and music can be on here; fullscreen always takes the off branch.
            if ((settingsType == SettingsTypeEnum.sfx && GameSettings.Global.sfxVolume > 0.0f) ||
                (settingsType == SettingsTypeEnum.music && GameSettings.Global.musicVolume > 0.0f))
            {
                if (ico_on_srcRec.HasValue)
                    ico_srcRec = ico_on_srcRec.Value;
                else
                    ico_srcRec = Rectangle.Empty;
                isOn = true;
            }
            else
            {
                // Off sound icons are drawn at 40% black times the tile alpha; the fullscreen icon
                // keeps full white.
                if (settingsType != SettingsTypeEnum.fullscreen)
                {
                    iconColor = Color.Black * 0.4f * _alpha;
                }
                if (ico_off_srcRec.HasValue)
                    ico_srcRec = ico_off_srcRec.Value;
                else
                    ico_srcRec = Rectangle.Empty;
            }
            float scaleFactor = GameSettings.Global.MenuScale;
            // A width of zero, as with Rectangle.Empty, means there is no icon to draw.
            if (ico_srcRec.Width > 0)
            {
                // The icon centre sits at half the tile width and 40% of its height, scaled by the
                // menu scale, with the origin at the icon's own centre.
                _spriteBatch.Draw(
                    GameSettings.Global.MenuMaterial.Texture,
                    _position + new Vector2(backSourceRectangle.Width * (0.5f),backSourceRectangle.Height*0.4f) * scaleFactor,
                    ico_srcRec,
                    iconColor,
                    0.0f,
                    new Vector2(ico_srcRec.Width * 0.5f, ico_srcRec.Height * 0.5f),
                    scaleFactor,
                    SpriteEffects.None,
                    0.0f);
            }
            // text on/off
            if (onoff_string == null || last_on != isOn)
            {
                onoff_string = isOn ? StringsBase.Get("settings_on") : StringsBase.Get("settings_off");
                // The full measured size becomes the draw origin, so the text's bottom-right
                // corner lands on the target point and the label is right-aligned near the tile's
                // right edge.
                onoff_string_pivot = PivotCategory.font.MeasureString(onoff_string);
                last_on = isOn;

            }
            // X is the tile width minus the shared text inset, scaled; Y uses textOffset.Y
            // unscaled.
            _spriteBatch.DrawString(
                        PivotCategory.font,
                        onoff_string,
                        _position + new Vector2(
                            (backSourceRectangle.Width - PivotCategory.tileTextOffset.X) * scaleFactor,
                            textOffset.Y
                            ),
                        Color.White * _alpha,
                        0.0f,
                        onoff_string_pivot,
                        nameScale,
                        SpriteEffects.None,
                        0.0f
                        );
        }
    }
}
