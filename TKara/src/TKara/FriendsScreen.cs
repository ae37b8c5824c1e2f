/*
 * Lists the player's friends on a pivot screen with three categories: a friend-selection button
 * pivot, a favourites list and a platform-service friends list. All three are created in the
 * constructor and given the select-mode flag. Loading asks the global services manager to fetch
 * friends. In select mode, choosing a friend opens a new-challenge screen for that friend and this
 * screen exits. The screen also closes on cancel, or as soon as there is no online user or the
 * user was auto-created.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using System;
using Microsoft.Xna.Framework.Input.Touch;

namespace TKara
{
    internal class FriendsScreen : PivotMenuScreen
    {
        /// <summary>
        /// Carries the chosen friend to SelectedFriend.
        /// </summary>
        public class SelectFriendEventArgs : EventArgs
        {
            public SharedClasses.ServiceManagerBase.OnlineFriend Friend;

            public SelectFriendEventArgs(SharedClasses.ServiceManagerBase.OnlineFriend _friend)
            {
                Friend = _friend;
            }
        }

        /// <summary>
        /// Fixed at construction. It decides whether SelectedFriend opens a challenge or does
        /// nothing.
        /// </summary>
        private bool selectMode;

        public FriendsScreen(bool _selectMode)
        {
            DisplayBackBtn = true;

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;



            selectMode = _selectMode;

            // Unlike ChallengesScreen, the categories are added in the constructor, before
            // LoadContent runs.
            categories.Add(new PivotMenuSystem.FriendsScreen_ButtonPivot(StringsBase.Get("battle_menucat_selectfriend"), true, _selectMode, this));
            categories.Add(new PivotMenuSystem.FriendsPivot(StringsBase.Get("battle_favorites"), _selectMode, PivotMenuSystem.FriendsPivot.FriendType.Favorit, this));
            categories.Add(new PivotMenuSystem.FriendsPivot(StringsBase.Get("battle_menucat_myfriends"), _selectMode, PivotMenuSystem.FriendsPivot.FriendType.PlatformService, this));


            // Hold is enabled here in addition to Tap, which is the only gesture the other screens
            // enable.
            EnabledGestures = GestureType.Tap | GestureType.Hold;
            

        }

        public override void LoadContent()
        {
            GameSettings.Global.GlobalServicesManager.GlobalServices_GetFriends();
            base.LoadContent();

        }

        protected override void OnCancel()
        {

            ExitScreen();

            base.OnCancel();
        }

        public override void ResolutionChanged()
        {
            // A phone whose width is not greater than its height always scrolls vertically.
            // Otherwise the UseVerticalMenu setting decides.
            if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y)
            {
                scrollDirection = PivotMenuScreenBase.ScrollDirection.Vertical;
            }
            else
                if (GameSettings.Global.UseVerticalMenu)
                {
                    scrollDirection = PivotMenuScreenBase.ScrollDirection.Vertical;

                }
                else
                {
                    scrollDirection = PivotMenuScreenBase.ScrollDirection.Horizontal;
                }


            base.ResolutionChanged();
        }

        public void SelectedFriend(SelectFriendEventArgs e)
        {
            if (selectMode)
            {
                // The challenge screen is added before this one starts exiting.
                ScreenManager.AddScreen(new NewChallengeScreen(e.Friend));
                ExitScreen();
            }
        }

        public override void HandleInput(InputState input)
        {
            // Input is ignored while the screen is exiting, so a cancel is handled at most once.
            if (IsExiting)
                return;
            // Cancel?
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                ExitScreen();
            }

            base.HandleInput(input);
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsExiting)
                return;
            // This is checked on every update after the base update. A missing or auto-created
            // online user closes the screen.
            if (GameSettings.Global.ServiceManager.OnlineUser == null || GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated)
            {
                ExitScreen();
            }
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }
    }
}
