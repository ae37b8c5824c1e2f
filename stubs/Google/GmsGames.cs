// Stand-in for Android.Gms.Games (Google Play games services): players are made from names (id
// "g" + name: no "_", which joins the game's lists of ids), friends come from TKARA_FRIENDS
// (comma-separated), achievement unlocks and scores are kept in memory for this run. Every call
// needs a connected client, as in Play services.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Common.Apis;
using Android.Gms.Games.Achievement;
using Android.Runtime;

namespace Android.Gms.Games
{
    /// <summary>
    /// Play games services calls answered in memory: each GamesClass call except the score overload
    /// goes through GoogleApiClient.RequirePlayer, players are rebuilt from their ids, and unlocks
    /// and best scores stay in static dictionaries keyed by player id until the process ends.
    /// </summary>
    public interface IPlayer : IJavaObject
    {
        string DisplayName { get; }
        string PlayerId { get; }
        bool HasIconImage { get; }
        string IconImageUrl { get; }
    }

    /// <summary>A player known only by name: the id is "g" + name, and there is no picture.</summary>
    internal sealed class Player : Java.Lang.Object, IPlayer
    {
        const string IdPrefix = "g";

        public string DisplayName { get; private set; }
        public string PlayerId { get { return IdPrefix + DisplayName; } }
        /// <summary>
        /// Always false with a null IconImageUrl here, whereas Play players may have a profile
        /// picture.
        /// </summary>
        public bool HasIconImage { get { return false; } }
        public string IconImageUrl { get { return null; } }

        internal static Player FromName(string name) { return new Player { DisplayName = name }; }

        /// <summary>The player an id stands for, or null for an id not made here.</summary>
        internal static Player FromId(string playerId)
        {
            return playerId != null && playerId.StartsWith(IdPrefix) && playerId.Length > IdPrefix.Length
                ? FromName(playerId.Substring(IdPrefix.Length)) : null;
        }
    }

    public class PlayerBuffer : Java.Lang.Object, IEnumerable<IPlayer>
    {
        readonly List<IPlayer> players;

        internal PlayerBuffer(List<IPlayer> players) { this.players = players; }

        public int Count { get { return players.Count; } }
        public Java.Lang.Object Get(int index) { return (Java.Lang.Object)players[index]; }
        public IEnumerator<IPlayer> GetEnumerator() { return players.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IPlayersLoadPlayersResult : IResult
    {
        PlayerBuffer Players { get; }
    }

    internal sealed class LoadPlayersResult : Java.Lang.Object, IPlayersLoadPlayersResult
    {
        public Statuses Status { get; } = new Statuses(0);
        public PlayerBuffer Players { get; set; }
    }

    public static class GamesClass
    {
        public static readonly Api API = new Api();
        public static readonly Scope ScopeGames = new Scope("https://www.googleapis.com/auth/games");

        /// <summary>Signs the player out of this client (it disconnects).</summary>
        public static PendingResult SignOut(GoogleApiClient client)
        {
            GoogleApiClient.RequirePlayer(client);
            client.Disconnect();
            return new PendingResult(new Statuses(0));
        }

        public static class Players
        {
            public static IPlayer GetCurrentPlayer(GoogleApiClient client)
            {
                return GoogleApiClient.RequirePlayer(client);
            }

            /// <summary>The player with that id ("g" + name); an unknown id gives no players.</summary>
            public static PendingResult LoadPlayer(GoogleApiClient client, string playerId)
            {
                GoogleApiClient.RequirePlayer(client);
                var list = new List<IPlayer>();
                var player = Player.FromId(playerId);
                if (player != null) list.Add(player);
                return Result(list);
            }

            /// <summary>The players named in TKARA_FRIENDS (comma-separated), at most pageSize.</summary>
            public static PendingResult LoadInvitablePlayers(GoogleApiClient client, int pageSize, bool forceReload)
            {
                GoogleApiClient.RequirePlayer(client);
                var list = new List<IPlayer>();
                // Friends come from the environment variable, not from Play; blank names are
                // skipped and pageSize caps the count.
                foreach (var name in (Environment.GetEnvironmentVariable("TKARA_FRIENDS") ?? "").Split(','))
                    if (name.Trim().Length > 0 && list.Count < pageSize)
                        list.Add(Player.FromName(name.Trim()));
                return Result(list);
            }

            static PendingResult Result(List<IPlayer> list)
            {
                return new PendingResult(new LoadPlayersResult { Players = new PlayerBuffer(list) });
            }
        }

        public static class Achievements
        {
            /// <summary>Unlocked achievement ids per player id, for this run.</summary>
            static readonly Dictionary<string, HashSet<string>> unlocked = new Dictionary<string, HashSet<string>>();

            /// <summary>The Play achievements screen (printed, not opened, when started).</summary>
            public static Intent GetAchievementsIntent(GoogleApiClient client)
            {
                GoogleApiClient.RequirePlayer(client);
                return new Intent("com.google.android.gms.games.VIEW_ACHIEVEMENTS");
            }

            /// <summary>The player's unlocked achievements, each with State 0 (unlocked).</summary>
            public static PendingResult Load(GoogleApiClient client, bool forceReload)
            {
                // Only unlocked achievements are listed here, whereas Play's Load lists all of the
                // game's achievements with their states.
                string playerId = GoogleApiClient.RequirePlayer(client).PlayerId;
                var list = new List<IAchievement>();
                lock (unlocked)
                    if (unlocked.TryGetValue(playerId, out var ids))
                        foreach (var id in ids)
                            list.Add(new UnlockedAchievement { AchievementId = id });
                return new PendingResult(new LoadAchievementsResult { Achievements = new AchievementBuffer(list) });
            }

            public static void Unlock(GoogleApiClient client, string id)
            {
                string playerId = GoogleApiClient.RequirePlayer(client).PlayerId;
                lock (unlocked)
                {
                    if (!unlocked.TryGetValue(playerId, out var ids))
                        unlocked[playerId] = ids = new HashSet<string>();
                    ids.Add(id);
                }
            }
        }

        public static class Leaderboards
        {
            /// <summary>Best score per player and leaderboard, for this run.</summary>
            static readonly Dictionary<string, long> best = new Dictionary<string, long>();

            public static void SubmitScore(GoogleApiClient client, string leaderboardId, long score)
            {
                SubmitScore(client, leaderboardId, score, null);
            }

            public static void SubmitScore(GoogleApiClient client, string leaderboardId, long score, string scoreTag)
            {
                // Scores are never sent: only a higher score replaces the kept one for this run,
                // and the tag is only printed.
                string key = GoogleApiClient.RequirePlayer(client).PlayerId + "/" + leaderboardId;
                lock (best)
                    if (!best.TryGetValue(key, out var old) || score > old)
                        best[key] = score;
                Console.WriteLine("[Google Play] score " + score + " submitted to " + leaderboardId + (scoreTag != null ? " (tag " + scoreTag + ")" : ""));
            }
        }
    }
}

namespace Android.Gms.Games.Achievement
{
    public interface IAchievement : IJavaObject
    {
        /// <summary>0 unlocked, 1 revealed, 2 hidden.</summary>
        int State { get; }
        string AchievementId { get; }
    }

    internal sealed class UnlockedAchievement : Java.Lang.Object, IAchievement
    {
        public int State { get { return 0; } }
        public string AchievementId { get; set; }
    }

    public class AchievementBuffer : Java.Lang.Object, IEnumerable<IAchievement>
    {
        readonly List<IAchievement> achievements;

        internal AchievementBuffer(List<IAchievement> achievements) { this.achievements = achievements; }

        public IEnumerator<IAchievement> GetEnumerator() { return achievements.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public interface IAchievementsLoadAchievementsResult : IResult
    {
        AchievementBuffer Achievements { get; }
    }

    internal sealed class LoadAchievementsResult : Java.Lang.Object, IAchievementsLoadAchievementsResult
    {
        public Statuses Status { get; } = new Statuses(0);
        public AchievementBuffer Achievements { get; set; }
    }
}
