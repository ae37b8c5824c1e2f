/*
 * Builds the achievements page of the pivot menu: a summary tile showing earned versus visible
 * achievements, followed by a few achievement tiles. The tiles are picked at random, with earned
 * achievements taking priority. Loading goes through the base class's background loader:
 * LoadContent hands off to Run_BackgroundLoad, and the BackgroundLoad override runs Load before
 * the base BackgroundLoad. Tapping the category name or any tile goes through one handler, which
 * opens the Google Play Games achievements screen.
 */
using Android.Runtime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using System;
using System.Collections.Generic;
using System.Linq;


namespace TKara.PivotMenuSystem
{
    class AchievementPivot : PivotCategory
    {
        /// <summary>
        /// Holds the achievements chosen for tiles. Load clears and refills it, so the list never
        /// carries picks over from an earlier load.
        /// </summary>
        List<AchievementInfo> achivements = new List<AchievementInfo>();


        public AchievementPivot(string _name, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            maxColumns = 2;

            // Tapping the category title opens the same Play Games screen as tapping a tile.
            this.NameClicked += AchievementPivot_NameClicked;
        }


        /// <summary>
        /// Asks Play Games for its achievements intent using the shared API client, then starts it
        /// from the game activity with request code 4. Any exception from building or starting the
        /// intent is caught and dropped, so the tap then has no effect.
        /// </summary>
        void AchievementPivot_NameClicked(object sender, EventArgs e)
        {
            try {
                Android.Content.Intent intent = Android.Gms.Games.GamesClass.Achievements.GetAchievementsIntent(GameSettings.Global.ServiceManager.mGoogleApiClient);
                Microsoft.Xna.Framework.Game.Activity.StartActivityForResult(intent, 4);
            } catch {
            }
        }

        /// <summary>
        /// Does not load directly. It starts the base class's background load, and the
        /// BackgroundLoad override below is where the tiles get built.
        /// </summary>
        public override void LoadContent(ContentManager _content)
        {
            Run_BackgroundLoad(_content);
        }

        protected override void BackgroundLoad(ContentManager _content)
        {
            Load(_content);
            base.BackgroundLoad(_content);
        }

        void Load(ContentManager _content)
        {

            PivotMenuItem pivotItem;

            // The summary tile is added before the achievement tiles, so it comes first in the
            // category's item order.
            pivotItem = new AchivementInfoItem(this);
            pivotItem.Selected += AchievementPivot_NameClicked;
            AddMenuItem(pivotItem);

            List<AchievementInfo> completedAchievements = new List<AchievementInfo>();
            List<AchievementInfo> notCompletedAchievements = new List<AchievementInfo>();


            // Hidden achievements are left out completely. Each remaining one goes into the earned
            // pool or the not-earned pool, according to the achievement manager.
            foreach (var info in ScreenManager.AchievementManager.AchievementInfo.Values)
            {
                if (!info.Hidden)
                {
                    if (ScreenManager.AchievementManager.HasAchievement(info.AchievementType))
                    {
                        completedAchievements.Add(info);
                    }
                    else
                    {
                        notCompletedAchievements.Add(info);
                    }
                }
            }

            achivements.Clear();

            // Phones show two achievement tiles and other devices four. For example, on a tablet
            // with 3 earned and 5 unearned achievements, the loop below takes all 3 earned ones in
            // random order and then one random unearned one. With fewer than four visible
            // achievements, it stops when both pools are empty.
            int nrOfRequiredAchievements = GameSettings.Global.IsPhone ? 2 : 4;

            // Completed achievements are taken first, in random order, and not-completed ones only
            // fill the rest; each pick is removed so none repeats, until both pools are empty.
            while (achivements.Count < nrOfRequiredAchievements && completedAchievements.Count + notCompletedAchievements.Count > 0)
            {
                if (completedAchievements.Count > 0)
                {
                    // Random.Next excludes its upper bound, so the index is always a valid
                    // position in the non-empty pool.
                    int index = RandomMath.Random.Next(0, completedAchievements.Count);
                    achivements.Add(completedAchievements[index]);
                    completedAchievements.Remove(completedAchievements[index]);
                }
                else
                {
                    int index = RandomMath.Random.Next(0, notCompletedAchievements.Count);
                    achivements.Add(notCompletedAchievements[index]);
                    notCompletedAchievements.Remove(notCompletedAchievements[index]);
                }
            }

            // Each chosen achievement becomes a tile wired to the same Play Games handler. Tiles
            // are added in the order they were picked.
            foreach (var item in achivements)
            {
                pivotItem = new AchivementItem(this, item);
                pivotItem.Selected += AchievementPivot_NameClicked;
                AddMenuItem(pivotItem);
            }


            // This calls the base LoadContent, not this class's override, so it does not re-enter
            // Run_BackgroundLoad. It runs after all items have been added.
            base.LoadContent(_content);
        }

        
        /// <summary>
        /// Shows the trial message through the global screen manager.
        /// </summary>
        void trial_Selected(object sender, EventArgs e)
        {
            TeakGame.screenManager.DisplayTrialMessage();
        }
    }

    /// <summary>
    /// Summary tile. On top of its background it draws an "earned/visible" counter in the
    /// bottom-right corner.
    /// </summary>
    class AchivementInfoItem : PivotMenuItem
    {
        string achievementProgressString;
        /// <summary>
        /// Starts at -1, which no real count matches, so the first Draw always builds the string.
        /// </summary>
        int lastNrOfEarnedAchievements;

        public AchivementInfoItem(PivotCategory _motherPivot)
            : base(StringsBase.Get("com_achievements"),_motherPivot, GameSettings.Global.MenuMaterial.GetTileByName("menuico_achivments").SourceRectangle, PivotCategory.menuTile_310x150SourceRectangle)
        {
            achievementProgressString = null;
            lastNrOfEarnedAchievements = -1;
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);

            Color tileFontColor = PivotCategory.tileFontColor * _alpha;
            
            // The counter string is rebuilt only when none exists yet or the earned count has
            // changed, rather than being formatted every frame. For example, 5 earned out of 20
            // visible gives "5/20".
            if (achievementProgressString == null || ScreenManager.AchievementManager.NrOfEarnedAchievements != lastNrOfEarnedAchievements)
            {
                lastNrOfEarnedAchievements = ScreenManager.AchievementManager.NrOfEarnedAchievements;
                achievementProgressString = String.Format("{0}/{1}", ScreenManager.AchievementManager.NrOfEarnedAchievements, ScreenManager.AchievementManager.NrOfVisibleAchievements);
            }
            
            // The origin is the measured size of the string, so the text's bottom-right corner
            // lands on the given point. That point is the tile's bottom-right corner pulled in by
            // tileTextOffset and scaled by MenuScale, which right-aligns the counter whatever its
            // length.
            _spriteBatch.DrawString(
                PivotCategory.font, 
                achievementProgressString, 
                _position + new Vector2((backSourceRectangle.Width - PivotCategory.tileTextOffset.X) * GameSettings.Global.MenuScale, (backSourceRectangle.Height -  PivotCategory.tileTextOffset.Y) * GameSettings.Global.MenuScale), 
                tileFontColor, 
                0, 
                PivotCategory.font.MeasureString(achievementProgressString), 
                GameSettings.Global.MenuScale * PivotCategory.tileFontScale, 
                SpriteEffects.None, 
                0.1f);
        }

    }



    /// <summary>
    /// Square tile for one achievement. It shows the achievement's name and its icon, or a neutral
    /// icon when the achievement isn't earned.
    /// </summary>
    class AchivementItem : PivotMenuItem
    {
        AchievementInfo achievementInfo=null;

        public AchivementItem(PivotCategory _motherPivot, AchievementInfo _achievementInfo)
            : base(_achievementInfo.Name, _motherPivot, null, PivotCategory.menuTile_150x150SourceRectangle)
        {
            this.achievementInfo = _achievementInfo;
            // Everything from the first '[' onward is cut from the displayed name. For example,
            // "Speedster [2]" becomes "Speedster " with its trailing space kept. Names without a
            // bracket are used as they are.
            if (achievementInfo.Name.Contains("["))
            {
                int bracketIndex = achievementInfo.Name.IndexOf("[");
                name = achievementInfo.Name.Substring(0, bracketIndex);
            }
            else
            {
                name = achievementInfo.Name;
            }

        }

        public override void Initialize()
        {
            // Runs before base.Initialize so the icon offset and pivot are set from the current
            // MenuScale before the base setup.
            ResolutionChanged();
            base.Initialize();
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();

            // set position based on texture size and location
            if (achievementInfo != null && achievementInfo.Texture != null)
            {
                // The pivot is the texture's centre and the offset is the tile's centre scaled by
                // MenuScale, so the icon is drawn centred on the tile at any scale. When there is
                // no texture, both values are left untouched.
                texturePivot = new Vector2(achievementInfo.Texture.Width * 0.5f, achievementInfo.Texture.Height * 0.5f);

                textureOffset = new Vector2(backSourceRectangle.Width * 0.5f, backSourceRectangle.Height * 0.5f) * GameSettings.Global.MenuScale;
            }
        }


        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);
            
            // An icon is drawn only when the achievement has its own texture. Otherwise the tile
            // shows just what the base Draw renders.
            if (achievementInfo.Texture != null)
            {
                Color color = Color.White;

                Texture2D texture = ScreenManager.AchievementManager.Texture_neutral;

                // The achievement's own icon appears only when Host is non-negative and the
                // achievement is earned. In every other case the manager's neutral texture is
                // drawn.
                if (GameSettings.Global.Host >= 0 && ScreenManager.AchievementManager.HasAchievement(achievementInfo.AchievementType))
                {
                    if (achievementInfo.Texture != null)
                    {
                        texture = achievementInfo.Texture;
                    }
                }
                else
                {
                    if (achievementInfo.Texture == null)
                    {
                        color = Color.Black * 0.6f;
                    }
                }

                // Drawn at layer depth 0.2, with the alpha applied to the tint, and scaled by
                // MenuScale around the texture centre.
                _spriteBatch.Draw(texture, _position + textureOffset, null, color * _alpha, 0f, texturePivot, GameSettings.Global.MenuScale, SpriteEffects.None, 0.2f);
            }
        }
    }
}
