/*
 * Declares EventArgs subclasses whose public fields carry a call's answer to event handlers. Most
 * wrap one type from SolneRix.MinetixGamesServiceReference, while others hold plain values such as
 * a bool, an int, a string or an int array.
 */
using System;
using SolneRix.MinetixGamesServiceReference;

namespace SolneRix
{
	/// <summary>
	/// The arguments GlobalServices raises its events with. A null payload means the call failed.
	/// </summary>
	public class UserDataEventArgs : EventArgs
	{
		public UserData userData;
	}

	public class ForgotPasswordEventArgs : EventArgs
	{
		/// <summary>The text to show; null shows nothing.</summary>
		public string error;
	}

	public class BoolEventArgs : EventArgs
	{
		/// <summary>
		/// A bool cannot be null, so this class cannot mark failure with a null payload as the
		/// reference-typed classes do.
		/// </summary>
		public bool success;
	}

	public class SavedScoreEventArgs : EventArgs
	{
		public SavedScore savedScore;
	}

	public class LeaderboardScoresEventArgs : EventArgs
	{
		public LeaderboardScores leaderboardScores;
	}

	public class AchievementEventArgs : EventArgs
	{
		/// <summary>
		/// The namespace prefix pins this field to the service reference's Achievement type.
		/// </summary>
		public MinetixGamesServiceReference.Achievement achievement;
	}

	public class EarnedAchievementsEventArgs : EventArgs
	{
		public int[] earnedAchievements;
	}

	public class SaveDataEventArgs : EventArgs
	{
		public SavedData savedData;
	}

	/// <summary>
	/// Despite the name, this class carries Saves; SaveDataEventArgs above is the one holding
	/// SavedData.
	/// </summary>
	public class SavedDataEventArgs : EventArgs
	{
		public Saves savesData;
	}

	public class FriendDataEventArgs : EventArgs
	{
		public FriendData friendData;
	}

	public class FriendsDataEventArgs : EventArgs
	{
		public FriendsData friendsData;
	}

	public class ChallengeDataEventArgs : EventArgs
	{
		public ChallengeData challengeData;
	}

	public class SendChallengeCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// Carries the same TurnInvite type as Turn_NewGameCompletedEventArgs, under a different
		/// field name.
		/// </summary>
		public TurnInvite challengeInvite;
	}

	public class Turn_GetGameCompletedEventArgs : EventArgs
	{
		public TurnData turnData;
	}

	public class Turn_GetGamesCompletedEventArgs : EventArgs
	{
		public TurnsData turnsData;
	}

	public class Turn_NewGameCompletedEventArgs : EventArgs
	{
		public TurnInvite turnInvite;
	}

	public class Turn_PlayedCompletedEventArgs : EventArgs
	{
		public bool isCompleted;
		public bool isWinner;
		/// <summary>-1 when the turn was not accepted.</summary>
		public int challengerScore;
	}

	public class Turn_AddPrivateCompletedEventArgs : EventArgs
	{
		/// <summary>-1 when the call failed.</summary>
		public int privateid;
	}

	public class TurnInfoEventArgs : EventArgs
	{
		public TurnInfo turnInfo;
	}
}
