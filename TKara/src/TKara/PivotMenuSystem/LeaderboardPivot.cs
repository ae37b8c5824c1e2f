/*
 * Leaderboard page for one game mode. Every per-mode lookup casts the mode to an int and uses it
 * as an index: local scores, the Play Games board name in LeaderboardId_gp, and the id in
 * LeaderboardId_db. The base class gets the page titles as localized upper-case strings. The table
 * is drawn here: a background tile, a header row, and up to ten score rows, with the signed-in
 * player's row highlighted. ResolutionChanged changes the shared MenuScale only for the duration
 * of the base layout and then restores it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Utility;

using SolneRix.MinetixGamesServiceReference;
using SharedClasses;
using System;
using SharedClasses.PivotMenuSystem;
using System.Collections.Generic;


namespace TKara.PivotMenuSystem
{
    class LeaderboardPivot : LeaderboardPivotBase
    {
        /// <summary>
        /// Cast to int and used as the index into every per-mode settings array below.
        /// </summary>
        GameMode gameMode;

        public LeaderboardPivot(GameMode _gameMode, LeaderboardScope _scope, LeaderboardType _listtype, bool _primaryBoard, PivotMenuScreenBase _motherScreen)
            : base(_scope, _listtype, _primaryBoard, _motherScreen)
        {
            gameMode = _gameMode;            
        }


        public override void LoadContent(ContentManager _content)
        {
            base.LoadContent(_content);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }


        public override void HandleInput(InputState _input, Vector2 _position)
        {
            base.HandleInput(_input, _position);
        }

        public override void ResolutionChanged()
        {
            // MenuScale is global, so it is saved here and restored after base.ResolutionChanged.
            // With vertical scrolling, the scale is capped so the full tile fits the screen width.
            // For example, a 720-pixel-wide screen and a 472-wide tile cap a scale of 2 at about
            // 1.525 during layout, and the scale goes back to 2 afterwards.
            float menuScaleBefore = GameSettings.Global.MenuScale;

            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                GameSettings.Global.MenuScale = Math.Min(GameSettings.Global.MenuScale, (float)GameSettings.Global.screenResolution.X / (float)menuTile_472xFullSourceRectangle.Width);
            }

            base.ResolutionChanged();
            GameSettings.Global.MenuScale = menuScaleBefore;
        }


        protected override List<ScoreboardEntry> GetLocalScoreboardEntrys()
        {
            // When the mode's index is beyond the local score array, this returns null instead of
            // throwing.
            if (GameSettings.Global.LocalScores.Length > (int)gameMode)
            {
                return (GameSettings.Global.LocalScores)[(int)gameMode];
            }
            return null;
        }

        protected override string GetLeaderboardName()
        {
            return GameSettings.Global.LeaderboardId_gp[(int)gameMode];
        }
        protected override int GetLeaderboardId()
        {
            return GameSettings.Global.LeaderboardId_db[(int)gameMode];
        }


        protected override string leaderb_error_getlfailed
        {
            get { return StringsBase.Get("leaderb_error_getlfailed"); }
        }
        protected override string leaderb_tit_local
        {
            // The titles are upper-cased, but the error message above is returned as stored.
            get { return StringsBase.Get("leaderb_tit_local").ToUpper(); }
        }
        protected override string leaderb_tit_rivals
        {
            get { return StringsBase.Get("leaderb_tit_rivals").ToUpper(); }
        }
        protected override string leaderb_tit_friends
        {
            get { return StringsBase.Get("leaderb_tit_friends").ToUpper(); }
        }
        protected override string leaderb_tit_overall
        {
            get { return StringsBase.Get("leaderb_tit_overall").ToUpper(); }
        }
        protected override string leaderb_tit_weekly
        {
            get { return StringsBase.Get("leaderb_tit_weekly").ToUpper(); }
        }
        protected override string leaderb_tit_daily
        {
            get { return StringsBase.Get("leaderb_tit_daily").ToUpper(); }
        }
        protected override string leaderb_tit_yesterday
        {
            get { return StringsBase.Get("leaderb_tit_yesterday").ToUpper(); }
        }


        protected override void DrawLeaderboard(SpriteBatch _spriteBatch, Vector2 _position)
        {


            Color col = Color.White * alpha;

            // The table starts 80 menu units below the position the base class hands in.
            _position.Y += 80 * GameSettings.Global.MenuScale;

            Rectangle tile = menuTile_472xFullSourceRectangle;

            // On a phone without the portrait grid, a tile taller than 340 is shortened to 324
            // high. The top 154 rows of the source are drawn, and then the bottom 170 rows (324 -
            // 154) are drawn directly beneath them. This keeps both ends of the tile and drops its
            // middle.
            if (!GameSettings.UsePortraitGrid && GameSettings.Global.IsPhone && tile.Height > 340)
            {
                int displayHeight = 324;
                int roundedRectHeight = 154;
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position, new Rectangle(tile.X, tile.Y, tile.Width, roundedRectHeight), col, 0, Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0.5f); 
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(0, roundedRectHeight * GameSettings.Global.MenuScale), new Rectangle(tile.X, tile.Y + tile.Height - (displayHeight - roundedRectHeight), tile.Width, displayHeight - roundedRectHeight), col, 0, Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0.5f); 
            }
            else
            {
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position, tile, col, 0, Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0.5f);
            }

            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                // Width is refreshed on every draw. Vertical scrolling uses the tile's height plus
                // the title height, and horizontal scrolling uses the tile's width.
                Width = PivotCategory.menuTile_472xFullSourceRectangle.Height * GameSettings.Global.MenuScale + PivotCategory.titleHeight * GameSettings.Global.MenuScale;
            }
            else
            {
                Width = PivotCategory.menuTile_472xFullSourceRectangle.Width * GameSettings.Global.MenuScale;
            }

            Color color = col;

            float scale = 0.8f * GameSettings.Global.MenuScale;

            // The name column is 230 units wide and the score column 230 * 0.6 = 138 units, each
            // scaled by MenuScale. Each row is 40 units tall.
            Vector2 dimension = new Vector2(230, 40) * GameSettings.Global.MenuScale;

            Vector2 start = _position;
            // The header sits 10 units (65 - 55) below the background's top edge.
            start.Y += 65 * GameSettings.Global.MenuScale - 55 * GameSettings.Global.MenuScale;

            // Shows at most 10 rows, or 6 on a phone without the portrait grid, and never more
            // than the list holds.
            int maxPlayerCount = System.Math.Min(10, sblist.Count);

            if (!GameSettings.UsePortraitGrid && GameSettings.Global.IsPhone)
            {
                maxPlayerCount = System.Math.Min(6, sblist.Count);
            }
            
            start.X = _position.X + 10*GameSettings.Global.MenuScale;

            string text = StringsBase.Get("stat_name");
            if (text != null)
            {
                _spriteBatch.DrawString(TeakGame.screenManager.Font, text, start, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0.1f);
            }

            start.X += dimension.X;           
            text = StringsBase.Get("stat_score");
            if (text != null)
            {
                _spriteBatch.DrawString(TeakGame.screenManager.Font, text, start, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0.1f);
            }
            start.X += dimension.X * 0.6f;

            string moves = GameSettings.Global.ToDrawableString(StringsBase.Get("stat_moves"), 6);
            if (moves != null)
            {
                _spriteBatch.DrawString(TeakGame.screenManager.Font, moves, start, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0.1f);
            }

            // The first score row sits 55 units under the header, and each later row moves down by
            // the row height.
            start.Y += 55 * GameSettings.Global.MenuScale;
            // Any exception while drawing the rows is caught, which ends the rows for this frame.
            // Rows already drawn remain.
            try
            {
                for (int i = 0; i < maxPlayerCount; ++i)
                {
                    var entry = (sblist)[i];

                    // The signed-in player's row is found by matching the entry's serviceid_string
                    // with the current service id. It is tinted with a translucent yellow
                    // rectangle that is inset 8 units on each side, starts 8 units above the text
                    // and is one row high.
                    if (GameSettings.Global.ServiceManager.OnlineUser != null && entry.serviceid_string == GameSettings.Global.ServiceManager.GetServiceIDString())
                    {
                        DrawingManager.DrawFilledRectangle(0.4f, new Rectangle((int)(_position.X + 8*GameSettings.Global.MenuScale), (int)(start.Y-8*GameSettings.Global.MenuScale), (int)(menuTile_472xFullSourceRectangle.Width * GameSettings.Global.MenuScale - 16*GameSettings.Global.MenuScale), (int)(dimension.Y)), Color.Yellow * alpha * 0.2f, true, _spriteBatch);
                    }

                    // The pen goes back to the left margin for every row before the three columns
                    // are drawn.
                    start.X = _position.X + 10 * GameSettings.Global.MenuScale;    
                    if (entry.username != null)
                        _spriteBatch.DrawString(TeakGame.screenManager.Font, entry.username, start, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0.1f);

                    start.X += dimension.X;

                    _spriteBatch.DrawString(TeakGame.screenManager.Font, entry.score_string, start, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0.1f);

                    start.X += dimension.X * 0.6f;
                    
                    if (entry.data != null)
                        _spriteBatch.DrawString(TeakGame.screenManager.Font, entry.data, start, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0.1f);

                    start.Y += dimension.Y;
                }   
            }
            catch
            {
            }
        }
    }
}
