/*
 * Declares the callback signatures for game-service results, and each one takes the sender first.
 * Two shapes are mixed here. The delegates whose names end in EventHandler take a single arguments
 * object. The ones whose names end in EventArgs are delegates themselves, not argument classes,
 * and they take the result values directly, such as a GetChallengesData, a DC_MonthData array or a
 * bare Int32. Every delegate returns void, so a subscriber cannot hand a value back through the
 * call.
 */
using System;
using SolneRix.MinetixGamesServiceReference;

namespace SolneRix
{
	public delegate void UserDataEventHandler(Object sender, UserDataEventArgs e);
	public delegate void ForgotPasswordEventHandler(Object sender, ForgotPasswordEventArgs e);
	public delegate void BoolEventHandler(Object sender, BoolEventArgs e);
	public delegate void SavedScoreEventHandler(Object sender, SavedScoreEventArgs e);
	public delegate void LeaderboardScoresEventHandler(Object sender, LeaderboardScoresEventArgs e);
	public delegate void AchievementEventHandler(Object sender, AchievementEventArgs e);
	public delegate void EarnedAchievementsEventHandler(Object sender, EarnedAchievementsEventArgs e);
	public delegate void SaveDataEventHandler(Object sender, SaveDataEventArgs e);
	public delegate void SavedDataEventHandler(Object sender, SavedDataEventArgs e);
	public delegate void FriendDataEventHandler(Object sender, FriendDataEventArgs e);
	public delegate void FriendsDataEventHandler(Object sender, FriendsDataEventArgs e);
	public delegate void ChallengeDataEventHandler(Object sender, ChallengeDataEventArgs e);
	/// <summary>
	/// Although the name reads like an arguments class, this is a delegate, and a handler receives
	/// the whole GetChallengesData with its my-turn, waiting and completed arrays.
	/// </summary>
	public delegate void GetChallengesCompletedEventArgs(Object sender, GetChallengesData challengeData);
	/// <summary>
	/// Carries the three fields of ChallengePlayedData as separate parameters, so a handler gets
	/// isCompleted, isWinner and the score without the wrapper object.
	/// </summary>
	public delegate void ChallengePlayedCompletedEventArgs(Object sender, Boolean isCompleted, Boolean isWinner, Int32 challengerScore);
	public delegate void SendChallengeCompletedEventHandler(Object sender, SendChallengeCompletedEventArgs e);
	public delegate void Turn_GetGameCompletedEventHandler(Object sender, Turn_GetGameCompletedEventArgs e);
	public delegate void Turn_GetGamesCompletedEventHandler(Object sender, Turn_GetGamesCompletedEventArgs e);
	public delegate void Turn_NewGameCompletedEventHandler(Object sender, Turn_NewGameCompletedEventArgs e);
	public delegate void Turn_PlayedCompletedEventHandler(Object sender, Turn_PlayedCompletedEventArgs e);
	public delegate void Turn_AddPrivateCompletedEventHandler(Object sender, Turn_AddPrivateCompletedEventArgs e);
	public delegate void TurnInfoEventHandler(Object sender, TurnInfoEventArgs e);
	public delegate void DC_GetDayCompletedEventArgs(Object sender, DC_DayData daydata);
	public delegate void DC_GetPreviousCompletedEventArgs(Object sender, DC_MonthData[] monthdata);
	public delegate void DC_ChallengeCompleteCompletedEventArgs(Object sender, Int32 completed);
	public delegate void DC_MonthDayDataCompletedEventArgs(Object sender, DC_MonthDayData[] daysdata);
	public delegate void DC_GetMonthCompletedEventArgs(Object sender, DC_MonthData monthdata);
}
