/*
 * Sets up a new challenge against one friend. The constructor stores the friend, may preselect a
 * game mode, and adds a create-button pivot and a game-mode pivot, both given this screen. This
 * screen's public fields hold the friend and the chosen mode. Backing out through OnCancel returns
 * to a friend screen in select mode. The screen also closes whenever there is no online user or
 * the user was auto-created.
 */
using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using System;

namespace TKara
{
    internal class NewChallengeScreen : PivotMenuScreen
    {
        public SharedClasses.ServiceManagerBase.OnlineFriend selectedFriend;
        /// <summary>
        /// Stays −1 unless the global UseTurn flag is set, in which case the constructor sets it to
        /// 1.
        /// </summary>
        public int selectedGameMode = -1;

        public NewChallengeScreen(SharedClasses.ServiceManagerBase.OnlineFriend _selectedFriend)
        {
            selectedFriend = _selectedFriend;

            if (GameSettings.Global.GlobalServicesManager.UseTurn)
                selectedGameMode = 1;

            categories.Add(new PivotMenuSystem.NewChallengeScreen_ButtonPivot(StringsBase.Get("battle_create").ToUpper(), this));
            categories.Add(new PivotMenuSystem.NewChallengeScreen_MapsPivot(StringsBase.Get("battle_menucat_selectgamemode"), this));

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;
            DisplayBackBtn = true;
            EnabledGestures = GestureType.Tap;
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

        public override void LoadContent()
        {
            base.LoadContent();
        }

        protected override void OnCancel()
        {
            // The IsExiting guard stops a repeated cancel from pushing another FriendsScreen.
            if (!IsExiting)
            {
                screenManager.AddScreen(new FriendsScreen(true));
                ExitScreen();
            }

            base.OnCancel();
        }

        public override void HandleInput(InputState input)
        {
            if (IsExiting)
                return;

            // Cancel?
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                // This path calls ExitScreen directly and adds no FriendsScreen itself.
                ExitScreen();
            }

            base.HandleInput(input);
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            if (IsExiting)
                return;
            // This is checked every update after the base update. The screen exits once the online
            // user is missing or auto-created.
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
