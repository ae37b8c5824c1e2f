/*
 * Tracks which achievement types the player has earned, keyed by integer type, against a registry
 * of AchievementInfo entries filled through AddAchievementInfo. Add marks an achievement earned
 * and raises the visible-earned count. When the achievement is visible, has a positive OnlineId
 * and did not come from online data, Add also unlocks it on Google Play Games, and it queues
 * visible ones for announcement. CheckEarnedAchivementsOnline starts an asynchronous load whose
 * callback, GetAchievements_OnResult, merges the service's unlock states into the saved dictionary
 * and then calls an overridable completion hook. Update steps the front of the announcement queue
 * through fade-in, hold and fade-out, and drawing is left to Draw overrides.
 */
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Android.Gms.Games;
using Android.Runtime;
using SolneRix;
using Android.Gms.Common.Apis;

namespace SharedClasses
{
    public class AchievementManagerBase
    {
        /// <summary>
        /// Backing field for Texture_neutral; nothing in this class assigns it, so it stays null
        /// unless a derived class sets it.
        /// </summary>
        protected Texture2D texture_neutral;
        public Texture2D Texture_neutral
        {
            get
            {
                return texture_neutral;
            }
        }

        protected Color boxColor = new Color(85, 109, 31);
        protected Color boxBorderColor = new Color(85, 109, 31);
        protected float fontSize = 1f;

        /// <summary>
        /// Registry keyed by achievement type. Add, the online merge and the earned-event handler
        /// all index or scan it, so a type must be registered here before it can be added.
        /// </summary>
        Dictionary<int, AchievementInfo> achievementInfo;
        /// <summary>
        /// Dictionary of base info for all achivement types
        /// </summary>
        public Dictionary<int, AchievementInfo> AchievementInfo
        {
            get { return achievementInfo; }
        }


        /// <summary>
        /// Saved data, total number of achievements earned
        /// </summary>
        public int NrOfEarnedAchievements;

        /// <summary>
        /// Counts registered infos whose Hidden flag is false; it is raised in AddAchievementInfo
        /// and never lowered.
        /// </summary>
        private int nrOfVisibleAchievements;
        /// <summary>
        /// Total number of visible achievements that can be earned
        /// </summary>
        public int NrOfVisibleAchievements
        {
            get { return nrOfVisibleAchievements; }
        }

        /// <summary>
        /// Saved data, Dictionary of saved achievements, key is type
        /// </summary>
        protected Dictionary<int, Achievement> achievements;

        /// <summary>
        /// Achievements queued for announcement
        /// </summary>
        protected List<int> announcements;

        /// <summary>
        /// Achievements animation time 
        /// </summary>
        protected float animTime;
        /// <summary>
        /// Seconds left to hold a fully shown announcement. It counts down only while animTime is 1
        /// and is reset to waitTimeMax as soon as fade-out begins.
        /// </summary>
        float waitTime;

        const float waitTimeMax = 3.5f;
        /// <summary>
        /// True while the front announcement is fading in or holding, false while it fades out.
        /// </summary>
        bool transitioningOn;

        /// <summary>
        /// Set after a successful online merge and cleared by Reset. IsCollectingOnlineProgress
        /// blocks overlapping loads and is cleared in the callback's finally block.
        /// </summary>
        public bool HasCollectedOnlineProgress;
        public bool IsCollectingOnlineProgress;

        /// <summary>
        /// Starts with empty registries and no queued announcements, with the announcer ready to
        /// fade in the first entry with a full hold time.
        /// </summary>
        public AchievementManagerBase(ContentManager content, SpriteFont _font)
        {
            animTime = 0;
            transitioningOn = true;
            HasCollectedOnlineProgress = false;
            IsCollectingOnlineProgress = false;

            waitTime = waitTimeMax;
            announcements = new List<int>();
            nrOfVisibleAchievements = 0;
            achievementInfo = new Dictionary<int, AchievementInfo>();
            NrOfEarnedAchievements = 0;
            achievements = new Dictionary<int, Achievement>();
        }

        public bool HasAchievement(AchievementType achievementType)
        {
            return HasAchievement((int)achievementType);
        }
        /// <summary>
        /// Returns false both for types never added and for added types whose Earned flag is false,
        /// so an unknown type does not throw.
        /// </summary>
        public bool HasAchievement(int achievementType)
        {
            return (achievements.ContainsKey(achievementType) && achievements[achievementType].Earned);
        }
        /// <summary>
        /// Try and update achivements with info on online.
        /// </summary>
        public void CheckEarnedAchivementsOnline()
        {
            // A load already in flight is left to finish, and its callback clears the flag.
            if (IsCollectingOnlineProgress)
            {
                return;
            }

            // Nothing happens when the player is not signed in; the flag stays false, so the call
            // can simply be repeated later.
            if (GameSettings.Global.ServiceManager.IsSignedIn())
            {
                IsCollectingOnlineProgress = true;
                // Passing false for forceReload lets the Games API answer from its cached data.
                // GetAchievements_OnResult is wrapped as the callback that receives the pending
                // result.
                PendingResult result = GamesClass.Achievements.Load(GameSettings.Global.ServiceManager.mGoogleApiClient, false);                
                ResultCallBackHelper r = new ResultCallBackHelper(GetAchievements_OnResult);                               
                result.SetResultCallback(r);
            }            
        }

        public void GetAchievements_OnResult(Java.Lang.Object _result)
        {
            // A null result stays null and fails the success check, so every saved state is left
            // untouched except the flag that finally clears.
            Android.Gms.Games.Achievement.IAchievementsLoadAchievementsResult result = _result != null ? _result.JavaCast<Android.Gms.Games.Achievement.IAchievementsLoadAchievementsResult>() : null;
            try
            {
                if (result != null && result.Status.IsSuccess)
                {
                    foreach (var achievement in result.Achievements)
                    {
                        // The Games API reports an unlocked achievement as state 0; revealed and
                        // hidden states both count as not earned.
                        bool isEarned = achievement.State == 0;
                        // Finds the first visible registered info whose service id equals the
                        // loaded id. Hidden infos are never merged from online data.
                        foreach (var achievementInfo in achievementInfo.Values)
                        {
                            if (!achievementInfo.Hidden && achievementInfo.ServiceAchivementId == achievement.AchievementId)
                            {
                                // With no saved entry, only earned ones are created. Add with
                                // isOnline true skips the unlock call, and skipAnnouncement true
                                // keeps it out of the queue, while the visible count still rises.
                                if (!this.achievements.ContainsKey(achievementInfo.AchievementType))
                                {
                                    if (isEarned)
                                    {
                                        Add(achievementInfo.AchievementType, true, true);
                                    }
                                }
                                else
                                {
                                    // An existing entry moves the count by one in either
                                    // direction. For example, a count of 5 with a locally earned
                                    // entry that the service reports locked becomes 4, and the
                                    // entry is un-earned.
                                    if (this.achievements[achievementInfo.AchievementType].Earned != isEarned)
                                        NrOfEarnedAchievements += isEarned ? 1 : -1;
                                    this.achievements[achievementInfo.AchievementType].Earned = isEarned;
                                }
                                break;
                            }
                        }
                    }

                    // Only a successful result sets the collected flag and runs the completion
                    // hook; a failed status falls straight through to finally.
                    HasCollectedOnlineProgress = true;
                    GlobalServices_GetEarnedAchievementsCompletedEvent(null, new EarnedAchievementsEventArgs());
                }
            }
            catch
            {
            }
            finally
            {
                IsCollectingOnlineProgress = false;
            }
        }



        /// <summary>
        /// Returns the achievement info with the given online id.
        /// </summary>
        private AchievementInfo GetAchievementInfo(int _onlineid)
        {
            // Linear scan that returns the first info with this OnlineId, or null when none
            // matches.
            foreach (var info in achievementInfo.Values)
            {
                if (info.OnlineId == _onlineid)
                {
                    return info;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when no info has this online id, or when that type was never added locally.
        /// </summary>
        private Achievement GetAchievement(int _onlineid)
        {
            var info = GetAchievementInfo(_onlineid);
            if (info != null && achievements.ContainsKey(info.AchievementType))
            {
                return achievements[info.AchievementType];
            }
            return null;
        }


        /// <summary>
        /// Empty hook, called only after a successful online merge; derived classes can override it
        /// to react.
        /// </summary>
        protected virtual void GlobalServices_GetEarnedAchievementsCompletedEvent(object sender, EarnedAchievementsEventArgs e)
        {

        }


        /// <summary>
        /// Marks as synced the saved achievement whose info's OnlineId equals the event's Id. The
        /// lookup by type expects every saved type to be registered.
        /// </summary>
        protected virtual void GlobalServices_AchievementEarnedCompletedEvent(object sender, AchievementEventArgs e)
        {
            if (e != null && e.achievement != null)
            {
                foreach (var achievement in achievements.Values)
                {
                    if (achievementInfo[achievement.AchievementType].OnlineId == e.achievement.Id)
                    {
                        achievement.IsOnline = true;
                        break;
                    }
                }
            }
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Keeps the saved entries but clears their flags, so HasAchievement returns false for
        /// every type. The next successful online merge then recounts earned ones from zero.
        /// </summary>
        public void Reset()
        {
            foreach (var achievement in achievements.Values)
            {
                achievement.Earned = false;
                achievement.IsOnline = false;
            }

            HasCollectedOnlineProgress = false;
            NrOfEarnedAchievements = 0;
        }

        protected void AddAchievementInfo(AchievementType _achivementType, string _name, string _description, bool _hidden, int _onlineId, Texture2D _texture, string _xboxliveid, string _googleplayid)
        {
            AddAchievementInfo((int)_achivementType, _name, _description, _hidden, _onlineId, _texture, _xboxliveid, _googleplayid);
        }
        /// <summary>
        /// Dictionary.Add throws ArgumentException for a type registered twice, which happens
        /// before the visible counter is touched.
        /// </summary>
        protected void AddAchievementInfo(int _achivementType, string _name, string _description, bool _hidden, int _onlineId, Texture2D _texture, string _xboxliveid, string _googleplayid)
        {
            this.achievementInfo.Add(_achivementType, new AchievementInfo(_achivementType, _name, _description, _hidden, _onlineId, _texture, _xboxliveid, _googleplayid));
            if(!_hidden)
            {
                nrOfVisibleAchievements++;
            }
        }

        /// <summary>
        /// Add achievement and queue it for announcement
        /// </summary>
        public void Add(AchievementType achivementType)
        {
            Add((int)achivementType, false, false);
        }
        public void Add(int achivementType)
        {
            Add(achivementType, false, false);
        }

        public virtual void Add(AchievementType achivementType, bool isOnline, bool skipAnnouncement)
        {
            Add((int)achivementType, isOnline, skipAnnouncement);
        }

        /// <summary>
        /// Only runs its body while Earned is false, so repeating a call neither counts nor
        /// announces twice. The type must already be registered with AddAchievementInfo, or the
        /// info lookup throws KeyNotFoundException.
        /// </summary>
        public virtual void Add(int achivementType, bool isOnline, bool skipAnnouncement)
        {
            if (!this.achievements.ContainsKey(achivementType))
            {
                // The new entry starts unearned so that the earned branch below runs for it.
                this.achievements.Add(achivementType, new Achievement(achivementType, false, false));
            }
            var achievement = this.achievements[achivementType];
            if (!achievement.Earned)
            {
                var info = achievementInfo[achivementType];

                // Hidden achievements are earned but never counted.
                if (!info.Hidden)
                {
                    NrOfEarnedAchievements++;
                }

                if (!info.Hidden && !isOnline && info.OnlineId > 0)
                {
                    // A failing unlock call is swallowed so that the local earn still completes.
                    try
                    {
                        //Synch online as we earn achievments
                        GamesClass.Achievements.Unlock(GameSettings.Global.ServiceManager.mGoogleApiClient, info.ServiceAchivementId);
                    }
                    catch
                    {

                    }
                }

                achievement.Earned = true;

                // A local earn leaves IsOnline false until
                // GlobalServices_AchievementEarnedCompletedEvent confirms it.
                if (isOnline)
                {
                    achievement.IsOnline = true;
                }

                // Hidden achievements, and those merged from online with skipAnnouncement set, are
                // not queued.
                if (!skipAnnouncement && !info.Hidden)
                {
                    announcements.Add(achivementType);
                }
            }
        }

        public void IndicateProgress(AchievementType achivementType, uint _nrdone, uint _nrtotal)
        {
            if (!achievements.ContainsKey((int)achivementType) || !achievements[(int)achivementType].Earned)
            {
                var info = achievementInfo[(int)achivementType];
            }
        }

        #region Update and Draw

        /// <summary>
        /// Only the front entry animates. animTime rises at twice the elapsed time, so it reaches 1
        /// in 0.5 s, then waitTime holds it for 3.5 s before it falls at the same rate. At 0.1 s
        /// per frame that gives 5 frames in, about 35 held and 5 out before the next type starts
        /// from animTime 0.
        /// </summary>
        public void Update(float elapsedTime)
        {
            if (announcements.Count > 0)
            {
                if (transitioningOn)
                {
                    animTime = Math.Min(1f, animTime + elapsedTime * 2);
                    // The exact comparison works because Math.Min clamps the value to exactly 1f.
                    if (animTime == 1)
                    {
                        waitTime -= elapsedTime;
                        if (waitTime <= 0)
                        {
                            transitioningOn = false;
                            waitTime = waitTimeMax;
                        }
                    }
                }
                else
                {
                    animTime = Math.Max(0f, animTime - elapsedTime * 2);
                    if (animTime == 0)
                    {
                        // waitTime was reset when fade-out began, so the next entry gets the full
                        // hold.
                        announcements.RemoveAt(0);
                        transitioningOn = true;
                    }
                }
            }
        }

        /// <summary>
        /// Empty here; drawing the announcement is left to overrides, which can use animTime.
        /// </summary>
        public virtual void Draw(SpriteBatch spriteBatch)
        {

        }
        #endregion
    }
}
