using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.PivotMenuSystem;
using SolneRix;
using SolneRix.MinetixGamesServiceReference;

namespace SharedClasses
{
    /// <summary>
    /// Which part of an online board is listed: the players around the user, or the best ones.
    /// </summary>
    public enum LeaderboardType { rivals, top }

    /// <summary>
    /// Category showing one high score list. The primary board lists the device's own scores;
    /// the others are fetched from the games service (top ten of the scope, or the user's rivals).
    /// Subclasses name the board and draw the list in sblist.
    /// </summary>
    abstract class LeaderboardPivotBase : PivotCategory
    {
        enum LoadState { waiting, loading, loaded, failed, signedOut }

        /// <summary>
        /// Rows asked from the service; the list shows at most ten.
        /// </summary>
        const int records = 10;
        const float requestTimeMax = 20f;

        /// <summary>
        /// The games service raises one event for every board request, so boards ask one at a
        /// time: the board that asked last owns the answer.
        /// </summary>
        static LeaderboardPivotBase requestOwner;
        static float requestTime;

        protected List<ScoreboardEntry> sblist = new List<ScoreboardEntry>();
        protected LeaderboardScope scope;
        protected LeaderboardType listType;
        protected bool primaryBoard;

        LoadState loadState;

        public LeaderboardPivotBase(LeaderboardScope _scope, LeaderboardType _listtype, bool _primaryBoard, PivotMenuScreenBase _motherScreen)
            : base(null, _motherScreen)
        {
            scope = _scope;
            listType = _listtype;
            primaryBoard = _primaryBoard;
        }

        #region Board
        /// <summary>
        /// The device's own list for this board, best first; null when there is none.
        /// </summary>
        protected abstract List<ScoreboardEntry> GetLocalScoreboardEntrys();
        /// <summary>
        /// The board's name on Google Play.
        /// </summary>
        protected abstract string GetLeaderboardName();
        /// <summary>
        /// The board's id on the games service.
        /// </summary>
        protected abstract int GetLeaderboardId();
        /// <summary>
        /// Draws the board and its rows from sblist, and sets Width; _position is the category's
        /// top left, above its title.
        /// </summary>
        protected abstract void DrawLeaderboard(SpriteBatch _spriteBatch, Vector2 _position);

        protected abstract string leaderb_error_getlfailed { get; }
        protected abstract string leaderb_tit_local { get; }
        protected abstract string leaderb_tit_rivals { get; }
        protected abstract string leaderb_tit_friends { get; }
        protected abstract string leaderb_tit_overall { get; }
        protected abstract string leaderb_tit_weekly { get; }
        protected abstract string leaderb_tit_daily { get; }
        protected abstract string leaderb_tit_yesterday { get; }

        string GetTitle()
        {
            if (primaryBoard)
                return leaderb_tit_local;
            if (listType == LeaderboardType.rivals)
                return leaderb_tit_rivals;
            if (scope == LeaderboardScope.Daily)
                return leaderb_tit_daily;
            if (scope == LeaderboardScope.Weekly)
                return leaderb_tit_weekly;
            if (scope == LeaderboardScope.Yesterday)
                return leaderb_tit_yesterday;
            if (scope == LeaderboardScope.Rivals)
                return leaderb_tit_friends;
            return leaderb_tit_overall;
        }
        #endregion

        #region Load
        public override void LoadContent(ContentManager _content)
        {
            name = GetTitle();
            sblist = new List<ScoreboardEntry>();

            if (primaryBoard)
            {
                List<ScoreboardEntry> local = GetLocalScoreboardEntrys();
                if (local != null)
                    sblist.AddRange(local);
                loadState = LoadState.loaded;
            }
            else if (GameSettings.Global.ServiceManager.OnlineUser == null)
            {
                loadState = LoadState.signedOut;
            }
            else if (!GameSettings.Global.GlobalServicesManager.IsOnline())
            {
                loadState = LoadState.failed;
            }
            else
            {
                // Asked in Update, once no other board is waiting for its answer.
                loadState = LoadState.waiting;
            }

            base.LoadContent(_content);
        }

        public override void UnloadContent()
        {
            if (requestOwner == this)
                EndRequest();
            base.UnloadContent();
        }

        void StartRequest()
        {
            if (GameSettings.Global.ServiceManager.OnlineUser == null)
            {
                loadState = LoadState.signedOut;
                return;
            }
            requestOwner = this;
            requestTime = 0;
            loadState = LoadState.loading;

            GlobalServices globalServices = GameSettings.Global.GlobalServicesManager.GlobalServices;
            globalServices.GetLeaderboardCompletedEvent += GlobalServices_GetLeaderboardCompletedEvent;
            // Rivals is no scope of the service's own: such boards ask for the overall list.
            LeaderboardScope serviceScope = scope == LeaderboardScope.Rivals ? LeaderboardScope.Overall : scope;
            if (listType == LeaderboardType.rivals)
                globalServices.GetLeaderboard(GetLeaderboardId(), serviceScope, GameSettings.Global.ServiceManager.OnlineUser.UserName, GameSettings.Global.ServiceManager.OnlineUserID, records);
            else
                globalServices.GetLeaderboard(GetLeaderboardId(), serviceScope, 0, records);
        }

        void EndRequest()
        {
            GameSettings.Global.GlobalServicesManager.GlobalServices.GetLeaderboardCompletedEvent -= GlobalServices_GetLeaderboardCompletedEvent;
            requestOwner = null;
        }

        void GlobalServices_GetLeaderboardCompletedEvent(object sender, LeaderboardScoresEventArgs e)
        {
            if (requestOwner != this)
                return;
            EndRequest();

            if (e != null && e.leaderboardScores != null && e.leaderboardScores.Scores != null)
            {
                List<ScoreboardEntry> entries = new List<ScoreboardEntry>();
                foreach (Score score in e.leaderboardScores.Scores)
                {
                    ScoreboardEntry entry = new ScoreboardEntry(score);
                    entry.positionstring = score.Rank.ToString();
                    entry.isOnline = true;
                    entries.Add(entry);
                }
                sblist = entries;
                loadState = LoadState.loaded;
            }
            else
            {
                loadState = LoadState.failed;
            }
        }
        #endregion

        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);

            if (loadState == LoadState.waiting && requestOwner == null && contentLoaded)
            {
                StartRequest();
            }
            else if (loadState == LoadState.loading && requestOwner == this)
            {
                requestTime += _elapsedTime;
                if (requestTime > requestTimeMax)
                {
                    EndRequest();
                    loadState = LoadState.failed;
                }
            }
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _selected);

            if (!contentLoaded || loadingAlpha > 0 || alpha == 0)
                return;

            DrawLeaderboard(_spriteBatch, _position);

            // Until the rows are there, a line in the middle of the board says why.
            string status = null;
            if (loadState == LoadState.waiting || loadState == LoadState.loading)
                status = StringsBase.Get("com_loading");
            else if (loadState == LoadState.failed)
                status = leaderb_error_getlfailed;
            else if (loadState == LoadState.signedOut)
                status = StringsBase.Get("user_pleasesignin");

            if (!string.IsNullOrEmpty(status))
            {
                float scale = GameSettings.Global.MenuScale;
                Vector2 statusPosition = _position + new Vector2(menuTile_472xFullSourceRectangle.Width * 0.5f, titleHeight + 180f) * scale;
                _spriteBatch.DrawString(font, status, statusPosition, titleColor * alpha, 0f, font.MeasureString(status) * 0.5f,
                    scale * tileFontScale, SpriteEffects.None, 0.1f);
            }
        }
    }
}
