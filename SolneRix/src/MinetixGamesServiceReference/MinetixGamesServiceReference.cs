/*
 * Defines the records and enums carried in game-service results: scores and leaderboards, saves,
 * user and friend data, challenges, turn-based games, and the DC day and month records. Every
 * class holds only auto-implemented properties with no checks or behaviour, so unset members keep
 * their defaults: null for strings and arrays, zero for numbers, false for flags and
 * DateTime.MinValue for dates. Some enums give several names to one value.
 */
namespace SolneRix.MinetixGamesServiceReference
{
	public class Score
	{
		public string Data { get; set; }
		public System.DateTime Dated { get; set; }
		public int Points { get; set; }
		public int Rank { get; set; }
		public string UserName { get; set; }
		public int UserId { get; set; }
	}
	/// <summary>
	/// Aliases share a value, so Mexond, MexondGames and Local all equal MI, which is 3. Parsing
	/// any of those aliases yields 3, ToString of 3 may print any of those names, and a switch
	/// cannot list two aliases as separate cases.
	/// </summary>
	public enum UserServiceEnum
	{
		NoService = 0,
		Steam = 1,
		Xboxlive = 2,
		MI = 3,
		GooglePlay = 4,
		GameCenter = 5,
		/// <summary>Windows Phone push notifications.</summary>
		wp8 = 6,
		/// <summary>
		/// Equals the count of real services (0 through 6), so it must be raised whenever a service
		/// is added.
		/// </summary>
		length = 7,
		/// <summary>Other names the game uses for the maker's own account service.</summary>
		Mexond = MI,
		MexondGames = MI,
		Local = MI,
		/// <summary>Other names the game uses for Google Play games.</summary>
		googleService = GooglePlay,
		GooglePlayGames = GooglePlay,
		GooglePlus = GooglePlay,
		Android = GooglePlay,
	}
	/// <summary>
	/// The real platforms run from 0 to 11 without gaps, so length, at 12, equals their count.
	/// </summary>
	public enum PlatformEnum
	{
		UnknownWindowsPlatform = 0,
		Windows8 = 1,
		WindowsPhone = 2,
		Android = 3,
		iOS = 4,
		UnknownPlatform = 5,
		WindowsDesktop = 6,
		Windows10 = 7,
		Android_gameplus = 8,
		LinuxDesktop = 9,
		MacDesktop = 10,
		WindowsPhone81 = 11,
		length = 12,
	}
	public class SavedScore
	{
		public Highs Highs { get; set; }
		public int LeaderboardId { get; set; }
		public int Points { get; set; }
		public Ranks Ranks { get; set; }
	}
	/// <summary>
	/// Values start at 1, so 0, the default of an unset LeaderboardScope field, names no scope, and
	/// Global is another name for Overall, which is 3.
	/// </summary>
	public enum LeaderboardScope
	{
		Daily = 1,
		Weekly = 2,
		Overall = 3,
		Yesterday = 4,
		/// <summary>The scores around the player's own.</summary>
		Rivals = 5,
		Global = Overall,
	}
	/// <summary>
	/// Holds one rank per scope, including Yesterday, which Highs below has no flag for.
	/// </summary>
	public class Ranks
	{
		public int Daily { get; set; }
		public int Overall { get; set; }
		public int Weekly { get; set; }
		public int Yesterday { get; set; }
	}
	public class Highs
	{
		public bool Daily { get; set; }
		public bool Overall { get; set; }
		public bool Weekly { get; set; }
	}
	/// <summary>
	/// The Rivals flag sits beside LeaderboardScope, which has its own Rivals value of 5, and the
	/// class does not derive either one from the other.
	/// </summary>
	public class LeaderboardScores
	{
		public int LeaderboardId { get; set; }
		public LeaderboardScope LeaderboardScope { get; set; }
		public int Page { get; set; }
		public bool Rivals { get; set; }
		public Score[] Scores { get; set; }
	}
	public class Achievement
	{
		public int Id { get; set; }
	}
	public class SavedData
	{
		public System.DateTime Dated { get; set; }
		public bool IsNew { get; set; }
		public string SaveData { get; set; }
		public string SaveName { get; set; }
	}
	public class Saves
	{
		public SavedData[] SavesData { get; set; }
		public System.DateTime ServerTime { get; set; }
	}
	public class UserData
	{
		public string DisplayName { get; set; }
		public string Error { get; set; }
		public bool IsAutoCreated { get; set; }
		public string UserEmail { get; set; }
		public int UserID { get; set; }
		public string UserKey { get; set; }
		public string UserName { get; set; }
	}
	public class FriendsData
	{
		public int[] FriendIDs { get; set; }
		public string[] FriendNames { get; set; }
		public string[] ServiceIDs { get; set; }
	}
	public class FriendData
	{
		public string DisplayName { get; set; }
		public string Error { get; set; }
		public string ServiceID { get; set; }
		public int UserID { get; set; }
	}
	public class ChallengeData
	{
		public string challangerName { get; set; }
		public string challangerServiceID { get; set; }
		public int challengeID { get; set; }
		public int challengerUserID { get; set; }
		public bool isNews { get; set; }
		public bool isWinner { get; set; }
		public string mapName { get; set; }
		public int minSinceUpdate { get; set; }
		public string passcode { get; set; }
		public int[] scores { get; set; }
	}
	/// <summary>
	/// Challenges arrive split into three arrays, and ChallengeData has no field for this split, so
	/// the array a challenge sits in is the only record of it.
	/// </summary>
	public class GetChallengesData
	{
		public ChallengeData[] challenges_myturn { get; set; }
		public ChallengeData[] challenges_waiting { get; set; }
		public ChallengeData[] challenges_completed { get; set; }
	}
	/// <summary>
	/// TurnPlayedData below carries the same three fields as a separate type.
	/// </summary>
	public class ChallengePlayedData
	{
		public bool isCompleted { get; set; }
		public bool isWinner { get; set; }
		public int challangerScore { get; set; }
	}
	public class TurnInfo
	{
		public byte[] color { get; set; }
		public int currentround { get; set; }
		public bool isNews { get; set; }
		public bool isWinner { get; set; }
		public string mapName { get; set; }
		public int minSinceUpdate { get; set; }
		public int nextupUserID { get; set; }
		public string passcode { get; set; }
		public bool[] playerGameover { get; set; }
		public int[] playerIDs { get; set; }
		public string[] playerNames { get; set; }
		public int[] scores { get; set; }
		public string[] serviceIDs { get; set; }
		public int turnID { get; set; }
	}
	public class TurnPlayedData
	{
		public int challangerScore { get; set; }
		public bool isCompleted { get; set; }
		public bool isWinner { get; set; }
	}
	public class TurnData
	{
		public string data { get; set; }
		public int dataindex { get; set; }
		public bool[] player_isFriend { get; set; }
		public TurnDataPrivate[] privateData { get; set; }
		public TurnInfo turnInfo { get; set; }
	}
	public class TurnDataPrivate
	{
		public string data { get; set; }
		public int fromuserid { get; set; }
		public int privateid { get; set; }
	}
	/// <summary>
	/// Splits TurnInfo records into the same three groups that GetChallengesData uses.
	/// </summary>
	public class TurnsData
	{
		public TurnInfo[] turn_completed { get; set; }
		public TurnInfo[] turn_myturn { get; set; }
		public TurnInfo[] turn_waiting { get; set; }
	}
	public class TurnInvite
	{
		public string error { get; set; }
		public string passcode { get; set; }
		public int turnid { get; set; }
	}
	/// <summary>
	/// Each challenge in the array carries its own isCompleted flag, and the day has no completion
	/// flag of its own.
	/// </summary>
	public class DC_DayData
	{
		public DC_ChallengeData[] challenges { get; set; }
	}
	public class DC_ChallengeData
	{
		public int challengeid { get; set; }
		public byte[] color { get; set; }
		public string data { get; set; }
		public int daybonus { get; set; }
		public int difficulty { get; set; }
		public bool isCompleted { get; set; }
		public string name { get; set; }
		public int points { get; set; }
		public string tilename { get; set; }
	}
	/// <summary>
	/// Month and year are plain ints rather than a DateTime, so nothing here checks their range,
	/// and DC_MonthDayData adds day in the same way.
	/// </summary>
	public class DC_MonthData
	{
		public int medal { get; set; }
		public int month { get; set; }
		public int nrofcdone { get; set; }
		public int nrofctotal { get; set; }
		public int points { get; set; }
		public int pointstotal { get; set; }
		public int year { get; set; }
	}
	public class DC_MonthDayData
	{
		public int day { get; set; }
		public int month { get; set; }
		public int nrofcdone { get; set; }
		public int nrofctotal { get; set; }
		public int year { get; set; }
	}
}
