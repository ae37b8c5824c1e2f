/*
 * A pivot-menu screen holding a single user-account pivot. It exits on cancel, and it closes
 * itself once there is no online user or the online user is auto-created. While the save manager
 * is merging users, both input and cancel are ignored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.Drawing;
using SharedClasses;
using TKara.Backend_Online_Interface;
using TKara.Save;

namespace TKara
{
    class UserHomeScreen : PivotMenuScreen
    {
        public UserHomeScreen()
        {
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            #region Pivot Categories
            categories.Add(new PivotMenuSystem.UserAccountPivot("", this));
            #endregion

            IsPopup = false;

            DisplayBackBtn = true;
            EnabledGestures = GestureType.Tap;
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }
        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
        }

        public override void HandleInput(InputState input)
        {
            // Input is dropped while the screen is exiting or a user merge is running, which also
            // skips the base handling, so the screen cannot be cancelled mid-merge.
            if (IsExiting) { return; }
            if (GameSettings.Global.SaveManager.IsMergingUser) { return; }

            if (input.MenuCancel(GameSettings.Global.Host, true))
                ExitScreen();

            base.HandleInput(input);
        }
        /// <summary>
        /// Applies the same merge guard as HandleInput to the pivot menu's own cancel path.
        /// </summary>
        protected override void OnCancel()
        {
            if (GameSettings.Global.SaveManager.IsMergingUser) { return; }

            ExitScreen();
            base.OnCancel();
        }

        /// <summary>
        /// Checked every frame after the base update: a missing online user closes the screen
        /// unless it is already exiting, and an auto-created online user closes it as well.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // If user is logged out
            if ((!IsExiting && GameSettings.Global.ServiceManager.OnlineUser == null) || (GameSettings.Global.ServiceManager.OnlineUser != null && GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated))
                ExitScreen();
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }
    }
}
