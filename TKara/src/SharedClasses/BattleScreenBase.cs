/*
 * Shows a list of online battles, either turn-based games or challenges depending on isTurn, and
 * keeps it current. LoadContent checks reachability and sign-in, then asks the global services
 * manager for the list, or starts sign-in and leaves the first request to Update. Each Update
 * closes the screen with a message when offline or when sign-in failed, and asks again every 30
 * seconds while the screen is uncovered and no web action is running. Update also recomputes the
 * pivot strip width and carries out display-name refreshes queued through RefreshDisplayNameFor.
 * Unloading disposes the screen once, clearing categories and releasing the content manager.
 */
using System.Collections.Generic;
using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using MonoGameHelpers;
using MonoGameHelpers.MyGUI;
using SharedClasses.Network;
using SharedClasses.PivotMenuSystem;

namespace SharedClasses
{
    internal abstract class BattleScreenBase : PivotMenuScreenBase, System.IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every battle screen; each new screen resets it to false.
        /// </summary>
        public static bool pleaseWait;

        public static Material BattleMenuMaterial;

        protected ThreadSafeContentManager content;
        /// <summary>
        /// Countdown length, in seconds, between automatic list requests.
        /// </summary>
        const float refreshBattleListTime_max = 30f; // 30 seconds
        /// <summary>
        /// Seconds left before the next automatic request; reset after each request and while a
        /// fetch is running.
        /// </summary>
        float refreshBattleListTime;
        /// <summary>
        /// Chooses which request is made: Turn_GetGames when true, GetChallenges when false.
        /// </summary>
        protected bool isTurn;

        /// <summary>
        /// Set in LoadContent or in the periodic check and acted on in the next Update, because
        /// closing and messaging happen there.
        /// </summary>
        private bool trySignIn, isOffline;

        #region IDisposable Members

        /// <summary>
        /// Guards Dispose so the cleanup runs only once, even though UnloadContent and callers may
        /// both call it.
        /// </summary>
        bool _isDisposed = false;

        #endregion

        public BattleScreenBase(bool _isTurn)
        {
            isTurn = _isTurn;
            TransitionOffTime = 0.5f;
            TransitionOnTime = 0.5f;

            refreshBattleListTime = refreshBattleListTime_max;

            pleaseWait = false;
            DisplayBackBtn = true;
            EnabledGestures = Microsoft.Xna.Framework.Input.Touch.GestureType.Tap |Microsoft.Xna.Framework.Input.Touch.GestureType.Hold; 
        }
        /// <summary>
        /// Requests the list at once only when online and signed in with a known user. Otherwise it
        /// sets a flag and Update finishes the work.
        /// </summary>
        public override void LoadContent()
        {
            // check if we're online, if not ask user to sign in
            if (!Reachability.IsOnline())
            {
                isOffline = true;
            }
            else
                if (!GameSettings.Global.ServiceManager.IsSignedIn() || GameSettings.Global.ServiceManager.OnlineUser == null)
                {
                    trySignIn = true;
                    // Avoids starting a second sign-in while one is running. If already signed in
                    // but OnlineUser is null, only the user is fetched.
                    if (!GameSettings.Global.ServiceManager.IsSigningInOrGettingUser())
                    {
                        if (!GameSettings.Global.ServiceManager.IsSignedIn())
                            GameSettings.Global.ServiceManager.TrySignIn(false, false, true);
                        else
                            GameSettings.Global.GlobalServicesManager.GlobalServices_GetUser();
                    }
                }

            if (!isOffline && !trySignIn)
            {
                if (isTurn)
                    GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_GetGames(true, true);
                else
                    GameSettings.Global.GlobalServicesManager.GlobalServices_GetChallenges(true, true);
            }
            // Starts a full 30-second wait, so the first automatic refresh does not repeat the
            // request just made.
            refreshBattleListTime = refreshBattleListTime_max;

            base.LoadContent();
        }

        public override void UnloadContent()
        {
            // Dispose runs before base.UnloadContent; the _isDisposed guard makes a later Dispose
            // call do nothing.
            Dispose();
            base.UnloadContent();
        }

        /// <summary>
        /// Subclasses can override this to release their own resources. Setting content to null
        /// lets a repeated call skip the unload.
        /// </summary>
        protected virtual void DisposeMe()
        {
            if (content != null)
            {
                content.Unload();
                content.Dispose();
            }
            content = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Categories are cleared before the content manager is unloaded.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                {
                    categories.Clear();
                    DisposeMe();
                    for (int i = 0; i < 3; i++)
                        System.GC.Collect();
                }
                _isDisposed = true;
            }
        }

        protected abstract void OpenRequiredScreensOnExit();

        /// <summary>
        /// The IsExiting check stops the required screens from opening twice when several paths in
        /// Update cancel the screen.
        /// </summary>
        protected override void OnCancel()
        {
            base.OnCancel();

            if (IsExiting) return; // already closing!
            OpenRequiredScreensOnExit();
            ExitScreen();
        }
        public override void HandleInput(InputState input)
        {
            if (IsExiting) return; // already closing!
            base.HandleInput(input);
        }

        /// <summary>
        /// Service ids queued by RefreshDisplayNameFor; duplicates are skipped and the list is
        /// emptied after each refresh pass.
        /// </summary>
        List<string> refreshDisplayNames_serviceids = new List<string>();
        bool refreshDisplayNames, isRefreshingDisplayNames;
        /// <summary>
        /// Only sets the flag. The items are refreshed on a later Update, and only while this
        /// screen has focus and is uncovered.
        /// </summary>
        public void RefreshDisplayNameFor(string serviceid)
        {
            if (!refreshDisplayNames_serviceids.Contains(serviceid))
                refreshDisplayNames_serviceids.Add(serviceid);
            refreshDisplayNames = true;
        }

        /// <summary>
        /// Walks every BattlesPivotBase category and asks each of its items, cast to
        /// BattlesPivotItemBase, to refresh its names. The empty catch swallows any exception, so
        /// the flags below are still reset.
        /// </summary>
        void RefreshDisplayNames()
        {
            if (!refreshDisplayNames) return;
            if (isRefreshingDisplayNames) return;
            isRefreshingDisplayNames = true;

            try
            {
                if (categories != null)
                    for (int i = 0; i < categories.Count; i++)
                    {
                        // battles pivot
                        if (categories.Count > i && categories[i] != null)
                            if (categories[i] is BattlesPivotBase)
                            {
                                BattlesPivotBase battlesPivot = (BattlesPivotBase)categories[i];
                                // battle entry
                                if (battlesPivot.MenuItems != null)
                                    for (int j = 0; j < battlesPivot.MenuItems.Count; j++)
                                    {
                                        // The count is checked again on each pass, in case the
                                        // item list shrinks during the loop.
                                        if (battlesPivot.MenuItems.Count > j && battlesPivot.MenuItems[j] != null)
                                        {
                                            ((BattlesPivotItemBase)battlesPivot.MenuItems[j]).RefreshDisplayNames();
                                        }
                                    }
                            }
                    }
            }
            catch { }

            isRefreshingDisplayNames = false;
            refreshDisplayNames = false;
            refreshDisplayNames_serviceids.Clear();
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Reports offline once: the flag is cleared first, the screen is cancelled, and the
            // rest of this frame is skipped.
            if (isOffline)
            {
                isOffline = false;
                OnCancel();
                GameSettings.Global.DisplayMessage(StringsBase.Get("user_onlinefirst"));
                return;
            }

            // Waits until the sign-in or get-user process has finished before reading its result.
            if (trySignIn && !GameSettings.Global.ServiceManager.IsSigningInOrGettingUser())
            {
                trySignIn = false;
                // sign in process finished
                if (!GameSettings.Global.ServiceManager.IsSignedIn()
                    || GameSettings.Global.ServiceManager.OnlineUser == null)
                {
                    OnCancel();
                    GameSettings.Global.DisplayMessage(StringsBase.Get("error_failedretrievedatasignedin"));
                }
                else
                {
                    if (isTurn)
                        GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_GetGames(true, true);
                    else
                        GameSettings.Global.GlobalServicesManager.GlobalServices_GetChallenges(true, true);
                }
            }
            
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // The refresh timer only runs while this screen is active.
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                // refresh request
                if (GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.turn_getgames ||
                    GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.getchallenges)
                    refreshBattleListTime = refreshBattleListTime_max;
                else
                {
                    // While a get-games or get-challenges request is running, the timer is held at
                    // 30, so the countdown starts after the reply. At an elapsedTime of 0.016 it
                    // takes about 1875 frames to reach zero.
                    refreshBattleListTime -= elapsedTime;
                    // If another web action is busy, the timer stays at or below zero and the
                    // request goes out on the first idle frame.
                    if (refreshBattleListTime <= 0 && GameSettings.Global.GlobalServicesManager.CurrentWebServiceUserAction == GlobalServicesManagerBase.WebServiceUserAction.none)
                    {
                        // first check if we're online, if not pop an error, and close this screen
                        // we're not online, can't continue!
                        if (!Reachability.IsOnline())
                        {
                            // The screen closes through the offline branch at the top of the next
                            // Update.
                            isOffline = true;
                        }
                        else
                        {
                            if (isTurn)
                                GameSettings.Global.GlobalServicesManager.GlobalServices_Turn_GetGames(true, true);
                            else
                                GameSettings.Global.GlobalServicesManager.GlobalServices_GetChallenges(true, true);
                        }
                        refreshBattleListTime = refreshBattleListTime_max;
                    }
                }

                // update total width
                if (categories != null)
                {
                    // Sums each width plus spacing, then removes the trailing spacing. For
                    // example, three categories 400 wide with spacing 20 give 3×420−20 = 1240.
                    totalWidth = 0;
                    for (int i = 0; i < categories.Count; i++)
                    {
                        totalWidth += categories[i].Width + spacing;
                    }
                    if (categories.Count > 0)
                        totalWidth -= spacing;

                    // display name refresh?
                    if (refreshDisplayNames)
                    {
                        // RefreshDisplayNames also clears this flag, unless it returned early.
                        RefreshDisplayNames();
                        refreshDisplayNames = false;
                    }
                }
            }
        }
    }
}
