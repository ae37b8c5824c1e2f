using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using static TKara.GameSettings;

namespace TKara.PivotMenuSystem
{
    /// <summary>
    /// Category for one score attack mode (time attack, direct hit or limited moves): a play tile
    /// and, in the mode picker, a high score tile that opens the mode's own menu with its
    /// leaderboards. Limited moves needs GameSettings.limitedMoves_socialPoints social points.
    /// </summary>
    class ScoreAttackPivot : PivotCategory
    {
        GameMode gameMode;
        /// <summary>
        /// Set on the mode's own menu: starting a game closes it, since game over opens a new one.
        /// </summary>
        bool exitScreenOnPlay;
        bool addHighscoreTile;

        /// <summary>
        /// The mode as listed in the mode picker, with a play tile and a high score tile.
        /// </summary>
        public ScoreAttackPivot(GameMode _gameMode, PivotMenuScreenBase _motherScreen)
            : this(_gameMode, false, true, _motherScreen)
        { }

        public ScoreAttackPivot(GameMode _gameMode, bool _exitScreenOnPlay, bool _addHighscoreTile, PivotMenuScreenBase _motherScreen)
            : base(GetModeTitle(_gameMode), _motherScreen)
        {
            gameMode = _gameMode;
            exitScreenOnPlay = _exitScreenOnPlay;
            addHighscoreTile = _addHighscoreTile;
        }

        /// <summary>
        /// The mode's name; its tile in the menu material has the same key.
        /// </summary>
        static string GetModeKey(GameMode _gameMode)
        {
            if (_gameMode == GameMode.DirectHit)
                return "menu_directhit";
            if (_gameMode == GameMode.LimitedMoves)
                return "menu_limitedmoves";
            return "menu_timeattack";
        }

        static string GetModeTitle(GameMode _gameMode)
        {
            string title = StringsBase.Get(GetModeKey(_gameMode));
            return title != null ? title.ToUpper() : null;
        }

        public override void ResolutionChanged()
        {
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Horizontal)
            {
                maxRows = Global.IsPhone ? 2 : 3;
                sortDirection = SortDirection.TopToBottom;
            }
            else
            {
                maxColumns = 2;
                sortDirection = SortDirection.LeftToRight;
            }
            base.ResolutionChanged();
        }

        public override void LoadContent(ContentManager _content)
        {
            ResolutionChanged();
            // Cleared first so a reload does not add the tiles twice.
            menuItems.Clear();

            string title = StringsBase.Get(GetModeKey(gameMode));
            Rectangle icon = Global.MenuMaterial.GetTileByName(GetModeKey(gameMode)).SourceRectangle;
            PivotMenuItem item;
            // Limited moves shows what it costs: "title|points" around the social points icon.
            if (gameMode == GameMode.LimitedMoves)
                item = new ScoreAttackPivotItem(title + "|" + GameSettings.limitedMoves_socialPoints, this, icon, menuTile_310x310SourceRectangle, GameSettings.limitedMoves_socialPoints);
            else
                item = new PivotMenuItem_BotLine(title, this, icon, menuTile_310x310SourceRectangle);
            item.Selected += play_Selected;
            AddMenuItem(item);

            if (addHighscoreTile)
            {
                item = new PivotMenuItem_BotLine(StringsBase.Get("menu_highscores"), this, Global.MenuMaterial.GetTileByName("menuico_highscore").SourceRectangle, menuTile_310x150SourceRectangle);
                item.Selected += highscore_Selected;
                AddMenuItem(item);
            }

            base.LoadContent(_content);
        }

        private void play_Selected(object sender, EventArgs e)
        {
            if (gameMode == GameMode.LimitedMoves && Global.SocialPoints < GameSettings.limitedMoves_socialPoints)
            {
                SocialPlanetMsg msg = new SocialPlanetMsg(GameSettings.limitedMoves_socialPoints, false);
                msg.Selected += notEnoughPoints_Selected;
                TeakGame.screenManager.AddScreen(msg);
                return;
            }

            // A second tap while the game loads must not start another one.
            if (TeakGame.screenManager.ContainsScreen(typeof(LoadingScreen)))
                return;
            if (exitScreenOnPlay)
                motherScreen.ExitScreen();
            TeakGame.screenManager.AddScreen(new LoadingScreen(gameMode, (string)null, -1, false));
        }

        private void notEnoughPoints_Selected(object sender, CommonMsgBtnEventArgs e)
        {
            if (e.ID_string == "social" && !TeakGame.screenManager.ContainsScreen(typeof(SocialScreen)))
                TeakGame.screenManager.AddScreen(new SocialScreen());
        }

        private void highscore_Selected(object sender, EventArgs e)
        {
            TeakGame.screenManager.AddScreen(new ScoreAttackMenuScreen(gameMode));
        }
    }
}
