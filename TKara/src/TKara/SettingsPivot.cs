/*
 * A settings category page inside a pivot menu screen, filled with toggle tiles chosen by its
 * SettingCategory. LoadContent rebuilds the item list: the Sound category gets a music tile and a
 * sound-effects tile, each wired to a handler. Each handler flips a global volume between silent
 * and full and then reapplies volumes through the audio manager. The tiles themselves read those
 * same global volumes when they draw, so no state is passed back to them. ResolutionChanged picks
 * the tile layout from the mother screen's scroll direction before the base class lays the tiles
 * out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace TKara
{
    class SettingsPivot : PivotCategory
    {

        
        public enum SettingCategory { Sound,Display };

        SettingCategory settingsCategory;

        public SettingsPivot(string _name, PivotMenuScreen _motherScreen, SettingCategory _settingsCategory)
            : base(_name, _motherScreen)
        {
            settingsCategory = _settingsCategory;
        }

        public override void LoadContent(ContentManager _content)
        {
            // Clearing first keeps a repeated LoadContent from adding a second copy of each tile.
            menuItems.Clear();
            
            SettingsPivotItem new_item=null;
            switch (settingsCategory)
            {
                case SettingCategory.Sound:

                    // Each tile gets its "on" and "off" icon rectangles from the menu texture
                    // atlas, looked up by tile name.
                    new_item = new SettingsPivotItem(
                        StringsBase.Get("settings_music"),
                        this,
                        SettingsPivotItem.SettingsTypeEnum.music,
                        GameSettings.Global.MenuMaterial.GetTileByName("btn_musicon").SourceRectangle,
                        GameSettings.Global.MenuMaterial.GetTileByName("btn_musicoff").SourceRectangle
                        );
                    new_item.Selected += music_Selected;
                    AddMenuItem(new_item);


                    new_item = new SettingsPivotItem(
                        StringsBase.Get("settings_sfx"),
                        this,
                        SettingsPivotItem.SettingsTypeEnum.sfx,
                        GameSettings.Global.MenuMaterial.GetTileByName("btn_soundon").SourceRectangle,
                        GameSettings.Global.MenuMaterial.GetTileByName("btn_soundoff").SourceRectangle
                        );
                    new_item.Selected += sfx_Selected;
                    AddMenuItem(new_item);

                
                
                    break;

                // Display adds no items, so this category shows an empty page.
                case SettingCategory.Display:
                    break;
            }
            // The base call runs after the items are added, so it sees the finished list.
            base.LoadContent(_content);
        }

        /// <summary>
        /// Any volume above zero counts as on; e.g. 0.5 goes to 0.0, and 0.0 goes back to 1.0, not
        /// to the earlier 0.5.
        /// </summary>
        void sfx_Selected(object sender, System.EventArgs e)
        {
            if (GameSettings.Global.sfxVolume > 0.0f)
            {
                GameSettings.Global.sfxVolume = 0.0f;
        
            }
            else
            {
                GameSettings.Global.sfxVolume = 1.0f;
            }
            // The new value takes effect only through this call; setting the field alone does not
            // change the playing audio.
            AudioManagerBase.setVolumes();
        }
        void music_Selected(object sender, System.EventArgs e)
        {
            if (GameSettings.Global.musicVolume > 0.0f)
            {
               GameSettings.Global.musicVolume = 0.0f;
                
            }
            else
            {
                GameSettings.Global.musicVolume = 1.0f;
            }
            AudioManagerBase.setVolumes();
        }

        public override void ResolutionChanged()
        {
            // A vertical scroll fills rows left to right, two columns wide; a horizontal scroll
            // fills columns top to bottom with 2 rows on a landscape phone (e.g. 800x480) and 3
            // rows otherwise.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SortDirection.LeftToRight;
                maxColumns = 2;
            }
            else
            {
                sortDirection = SortDirection.TopToBottom;
                maxRows = (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X>GameSettings.Global.screenResolution.Y)?2:3;
            }
            // The base call comes last so it uses the sort direction and limits set above.
            base.ResolutionChanged();
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _selected);
        }
    }
}
