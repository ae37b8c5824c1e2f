/*
 * Draws one picture puzzle tile in a pivot menu: the thumbnail, or a generic tile and lock icon
 * when the item is locked or excluded from the trial, plus up to three medal stars and a
 * completion percentage. The constructor and ResolutionChanged precompute text offsets and pivots,
 * and Draw reads them each frame. Draw also compares the PuzzleListItem's current medal and
 * percentage with the last values shown. On a change it runs a short animation that counts the
 * percentage up and grows the newly earned stars before storing the new values.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace TKara.PivotMenuSystem
{
    class PicturePuzzleItem : PivotMenuItem
    {
        /// <summary>
        /// Right-aligned anchor for the percentage text; completedPivot holds only the measured
        /// text width, so the string ends at this offset.
        /// </summary>
        private Vector2 completedOffset;
        private Vector2 completedPivot;

        private Vector2 trialTextOffset;
        private Vector2 trialTextPivot;
        private string trialText = null;

        public PuzzleListItem puzzleListItem;

        public bool NotInTrial = false;
        public bool Locked = false;

        /// <summary>
        /// Animation progress from 0 to 1; exactly 1 means idle and ready to detect a change, below
        /// 1 means a refresh animation is running.
        /// </summary>
        private float refreshtile_anim = 1;
        private int current_completedpercent;
        private string last_completedpercent_string;
        private int last_completedpercent;
        private int last_stars;

        public PicturePuzzleItem(PivotCategory _motherPivot, PuzzleListItem _pli)
            : base(null, _motherPivot, null, _pli.ThumbTexture)
        {
            puzzleListItem = _pli;

            ResolutionChanged();

            //INIT REFRESH
            refreshtile_anim = 1;
            last_stars = _pli.BestMedal;
            last_completedpercent_string = _pli.Completed;

            // Parses strings such as "75%" by removing the percent sign, giving 75; null or
            // strings of one character or less count as 0.
            current_completedpercent = (_pli.Completed == null || _pli.Completed.Length <= 1) ? 0 : System.Convert.ToInt16(_pli.Completed.Replace("%", ""));
            last_completedpercent = current_completedpercent;

            if (puzzleListItem.Completed != null)
                completedPivot = TeakGame.screenManager.FontBold.MeasureString(puzzleListItem.Completed) * new Vector2(1, 0);


            //STARS
            if (starOnSourceRectangle.Width == 0)
            {
                // The star rectangles are static, so the first constructed item fills them for all
                // items; the zero-width check skips the lookup afterwards.
                starOnSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("ico_staron").SourceRectangle;
                starOffSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("ico_staroff").SourceRectangle;
            }
        }
        public override void ResolutionChanged()
        {
            if (puzzleListItem != null)
            {
                // Recomputes when the offset was never set (X still 0) or when the trial label is
                // actually shown; the label text is fetched only once.
                if (trialTextOffset.X == 0 || (GameSettings.Global.IsTrial && NotInTrial))
                {
                    if (trialText == null)
                    {
                        trialText = StringsBase.Get("msg_notintrial");
                    }
                    // Places the trial label 8 units right and 4 units above the thumbnail's
                    // bottom edge; the pivot uses only the text height, so the label's bottom sits
                    // on that line.
                    trialTextOffset = new Vector2(8, puzzleListItem.ThumbTexture.Height - 4) * GameSettings.Global.MenuScale;
                    trialTextPivot = TeakGame.screenManager.FontBold.MeasureString(trialText) * new Vector2(0, 1);
                }

                if (puzzleListItem.Completed != null)
                {
                    completedPivot = TeakGame.screenManager.FontBold.MeasureString(puzzleListItem.Completed) * new Vector2(1, 0);
                }
            }

            // Ten units in from the right edge of the back tile and five down, scaled like
            // everything else by MenuScale.
            completedOffset = new Vector2(backSourceRectangle.Width - 10, 5) * GameSettings.Global.MenuScale;

            base.ResolutionChanged();
        }

        private static Rectangle starOnSourceRectangle;
        private static Rectangle starOffSourceRectangle;

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            lastDrawPosition = _position;

            string percentCompleted = puzzleListItem.Completed;

            if (puzzleListItem != null)
            {
                if (refreshtile_anim == 1)
                {
                    // Any change to the medal or the percentage string starts the animation from 0
                    // and parses the new target percentage.
                    if (puzzleListItem.BestMedal != last_stars || puzzleListItem.Completed != last_completedpercent_string)
                    {
                        //refresh the tile
                        current_completedpercent = (puzzleListItem.Completed == null || puzzleListItem.Completed.Length <= 1) ? 0 : System.Convert.ToInt16(puzzleListItem.Completed.Replace("%", ""));

                        refreshtile_anim = 0;
                    }
                }
                else if (refreshtile_anim < 1)
                {
                    // Advances 0.016 per Draw call, so a refresh lasts about 63 calls; Math.Min
                    // clamps to exactly 1 so the equality test below can end it.
                    refreshtile_anim = Math.Min(1, refreshtile_anim + 0.016f);
                    if (refreshtile_anim == 1)
                    {
                        last_stars = puzzleListItem.BestMedal;
                        last_completedpercent_string = puzzleListItem.Completed;
                        // The shown values are committed only when the animation finishes, so the
                        // next change animates from what the player last saw.
                        last_completedpercent = current_completedpercent;
                    }
                    else
                    {
                        // Interpolates the displayed number, e.g. from 40 to 80 at progress 0.5
                        // gives "60%".
                        int showingPercent = (int)MathHelper.Lerp(last_completedpercent, current_completedpercent, refreshtile_anim);
                        percentCompleted = showingPercent.ToString() + "%";
                    }
                }
            }

            Color usedColor = Color.White * _alpha;
            Color col = usedColor;

            Rectangle checkTile;
            Texture2D checkTexture;


            // Locked items, and items outside the trial while in trial mode, show the generic
            // 150x150 menu tile instead of the puzzle thumbnail.
            if ((NotInTrial && GameSettings.Global.IsTrial) || Locked)
            {
                checkTile = PivotCategory.menuTile_150x150SourceRectangle;
                checkTexture = GameSettings.Global.MenuMaterial.Texture;
            }
            else
            {
                checkTile = puzzleListItem.ThumbTexture;
                checkTexture = PicturePuzzleScreen.PuzzleTilesMaterial.Texture;
            }

            // Selection fades the tile toward dark gray (100,100,100) in proportion to
            // selectionAlpha.
            if(selectionAlpha > 0)
                col = Color.Lerp(Color.White, new Color(100, 100, 100), selectionAlpha) * _alpha;

            if (isPressed)
                isPressed = false;

            _spriteBatch.Draw(checkTexture, _position, checkTile, col, 0, Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0.5f);

            
            //DRAW STARS
            if (puzzleListItem.BestMedal > 0)
            {
                float starsAlpha = _alpha;
                // Medal 1 gives 3 lit stars, medal 2 gives 2, medal 3 gives 1; stars at index
                // starNr and above use the off sprite.
                int starNr = 3 - (puzzleListItem.BestMedal - 1);
                
                Vector2 pos = _position;
                pos.X += 20 * GameSettings.Global.MenuScale;
                pos.Y += 20 * GameSettings.Global.MenuScale;

                for(int i=0;i<3;i++)
                {
                    float starsScale = GameSettings.Global.MenuScale;

                    // While animating, stars fade in only if there were none before, and stars in
                    // the range from last_stars up to below starNr scale up from zero over an off
                    // star drawn at full size.
                    if (refreshtile_anim < 1)
                    {
                        if(last_stars == 0)
                            starsAlpha = Math.Min(1, refreshtile_anim * 2);

                        if (i < starNr && i >= last_stars)
                        {
                            starsScale = refreshtile_anim * GameSettings.Global.MenuScale;
                            _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, pos, starOffSourceRectangle, Color.White * starsAlpha, 0, new Vector2((float)starOffSourceRectangle.Width * 0.5f, (float)starOffSourceRectangle.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0);
                        }
                        
                    }

                    Rectangle starSrcRec = starOffSourceRectangle;
                    if(i < starNr)
                        starSrcRec = starOnSourceRectangle;

                    _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, pos, starSrcRec, Color.White * starsAlpha, 0, new Vector2((float)starSrcRec.Width * 0.5f, (float)starSrcRec.Height * 0.5f), starsScale, SpriteEffects.None, 0);
                    pos.X += 20 * GameSettings.Global.MenuScale;
                }
                        
            }


            if (NotInTrial && GameSettings.Global.IsTrial)
            {
                _spriteBatch.DrawString(TeakGame.screenManager.FontBold, trialText, _position + trialTextOffset, usedColor, 0, trialTextPivot, GameSettings.Global.MenuScale * 0.34f, SpriteEffects.None, 0.1f);
            }
            if ((NotInTrial && GameSettings.Global.IsTrial) || Locked)
            {
                // Centers the lock icon on the item: half the item size from the position, with
                // the icon's own center as origin.
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(_position.X + (motherPivot.MenuItemSize.X * 0.5f) * GameSettings.Global.MenuScale, _position.Y + (motherPivot.MenuItemSize.Y * 0.5f) * GameSettings.Global.MenuScale), PicturePuzzlePivot.lockedPuzzle, col, 0, new Vector2(PicturePuzzlePivot.lockedPuzzle.Width * 0.5f, PicturePuzzlePivot.lockedPuzzle.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0.45f);
            }
            // A null or empty string skips drawing.
            if (!string.IsNullOrEmpty(percentCompleted))
            {
                // Same font as the trial label at scale 0.38, in a fixed beige tint faded by
                // _alpha.
                _spriteBatch.DrawString(TeakGame.screenManager.FontBold, percentCompleted, _position + completedOffset, new Color(229, 221, 209) * _alpha, 0, completedPivot, GameSettings.Global.MenuScale * 0.38f, SpriteEffects.None, 0.1f);
            }

        }
    }
}
