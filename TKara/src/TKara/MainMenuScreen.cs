/*
 * Builds the main menu from four pivot categories and adds a settings button drawn where the base
 * class places its back button. LoadContent looks up the button's atlas tile once, switches ads
 * on, and then calls ResolutionChanged, which positions and sizes the button; later resolution
 * changes repeat that. HandleInput checks the button and the Back key before the pivot menu sees
 * input, and withholds input from it while the button is touched. Back asks for confirmation
 * through a global question message, and accepting it sends the Android activity to the
 * background.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
#endregion

namespace TKara
{
    class MainMenuScreen : PivotMenuScreen
    {
        /// <summary>
        /// Drawn rectangle. X and Y are copied from BackBtn_Rectangle, and the size comes from
        /// SetBtnSize.
        /// </summary>
        Rectangle settingsBtn_Rectangle;
        /// <summary>
        /// Source rectangle of the button tile in MenuMaterial. It is static, so the lookup happens
        /// once for all instances. Width 0 means it has not been looked up, and SetBtnSize and Draw
        /// skip the button until then.
        /// </summary>
        static Rectangle settingsBtnTexture;
        /// <summary>
        /// Hit area: the drawn rectangle scaled by btn_touch_scale around its own centre.
        /// </summary>
        Rectangle settingsBtn_touch_Rectangle;

        /// <summary>
        /// True only for frames in which the button is tapped or held. HandleInput sets it and Draw
        /// reads it.
        /// </summary>
        bool settingsBtnPressed = false;

        #region Initialization
        public MainMenuScreen()
        {
            // Categories appear in the order added. Unlike the others, the last title is not
            // upper-cased.
            categories.Add(new TKara.PivotMenuSystem.CampaignPivot_MainMenu(SharedClasses.StringsBase.Get("com_play").ToUpper(), this));
            categories.Add(new TKara.PivotMenuSystem.SocialPivot_MainMenu(SharedClasses.StringsBase.Get("com_social").ToUpper(), this));
            categories.Add(new TKara.PivotMenuSystem.AchievementPivot(SharedClasses.StringsBase.Get("com_achievements").ToUpper(), this));
            categories.Add(new TKara.PivotMenuSystem.StartPivot(SharedClasses.StringsBase.Get("menucat_other"), this));

            
            IsPopup = false;
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            EnabledGestures = GestureType.Tap | GestureType.Flick;
        }
        /// <summary>
        /// Example: with X 20, width 100 and btn_touch_scale 1.5, the touch X is 20 + (50 - 75) =
        /// -5 and its width is 150, centred on the button. Each half is truncated to an int
        /// separately.
        /// </summary>
        private void SetBtnSize()
        {
            if (settingsBtnTexture.Width != 0)
            {
                settingsBtn_Rectangle.Width = (int)(settingsBtnTexture.Width * GameSettings.Global.MenuScale * SharedClasses.PivotMenuSystem.PivotCategory.btn_draw_scale);
                settingsBtn_Rectangle.Height = (int)(settingsBtnTexture.Height * GameSettings.Global.MenuScale * SharedClasses.PivotMenuSystem.PivotCategory.btn_draw_scale);

                settingsBtn_touch_Rectangle = new Rectangle( 
                    settingsBtn_Rectangle.X + ((int)(settingsBtn_Rectangle.Width * 0.5f) - (int)(settingsBtn_Rectangle.Width * SharedClasses.PivotMenuSystem.PivotCategory.btn_touch_scale * 0.5f)),
                                            settingsBtn_Rectangle.Y + ((int)(settingsBtn_Rectangle.Height * 0.5f) - (int)(settingsBtn_Rectangle.Height * SharedClasses.PivotMenuSystem.PivotCategory.btn_touch_scale * 0.5f)),
                                            (int)(settingsBtn_Rectangle.Width * SharedClasses.PivotMenuSystem.PivotCategory.btn_touch_scale),
                                            (int)(settingsBtn_Rectangle.Height * SharedClasses.PivotMenuSystem.PivotCategory.btn_touch_scale));
            }
        }

        public override void LoadContent()
        {
            if(settingsBtnTexture.Width == 0)
                settingsBtnTexture = GameSettings.Global.MenuMaterial.GetTileByName("btn_settings").SourceRectangle;

            // SetBtnSize overwrites these at once with btn_draw_scale applied.
            settingsBtn_Rectangle.Width = (int)(settingsBtnTexture.Width * GameSettings.Global.MenuScale);
            settingsBtn_Rectangle.Height = (int)(settingsBtnTexture.Height * GameSettings.Global.MenuScale);
            SetBtnSize();

            // If ads are off, turns them on and refreshes them. On a phone, the current resolution
            // is then applied again.
            if (!SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds)
            {
                SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds = true;
                SharedClasses.Helpers.Ads.AdHelperBase.Current.UpdateVisibleAds();
                if (GameSettings.Global.IsPhone)
                    GameSettings.Global.SetResolution(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y);
            }


            base.LoadContent();

            // Runs after base.LoadContent so that BackBtn_Rectangle is laid out before the button
            // copies its position.
            ResolutionChanged();
        }

        public override void ResolutionChanged()
        {
            // Set before the base call so the base layout uses the new direction.
            if (GameSettings.Global.UseVerticalMenu)
                scrollDirection = SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical;
            else
                scrollDirection = SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Horizontal;

            base.ResolutionChanged();
            // Size starts at zero because SetBtnSize fills it in. If the tile is unresolved, it
            // stays zero and the button has no area.
            settingsBtn_Rectangle = new Rectangle(BackBtn_Rectangle.X, BackBtn_Rectangle.Y, 0, 0);
            SetBtnSize();
        }


        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        #endregion

        #region Update

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Profile info is shown only while this screen has focus and is not covered.
            if (!otherScreenHasFocus && !coveredByOtherScreen)
                ScreenManager.DisplayProfileInfo();            
            
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #endregion

        #region Handle Input

        public override void HandleInput(InputState input)
        {
            // Cleared every frame, so the pressed look lasts only while the touch does.
            settingsBtnPressed = false;

            // The button and Back are ignored until the screen is fully on (TransitionPosition 0).
            if (TransitionPosition == 0)
            {
                bool isDown = false;
                bool isNewTouch = false;
                bool isBackKey = false;

                if (input.IsNewButtonRelease(Buttons.Back))
                    isBackKey = true;

                // A new click opens settings, while a held press only shows the pressed look. The
                // new click is tested first, so it wins when both hold.
                if (input.NewClick ||
                    input.IsMouseDown())
                {
                    if (input.NewClick &&
                        SharedClasses.InputHelper.ClickedOnObject(input.ClickPosition, settingsBtn_touch_Rectangle))
                    {
                        isNewTouch = true;
                    }
                    else if (input.IsMouseDown() &&
                        SharedClasses.InputHelper.ClickedOnObject(input.GetMousePosition(), settingsBtn_touch_Rectangle))
                    {
                        isDown = true;
                    }
                }

                if (isNewTouch)
                {
                    // Repeated taps do not stack a second settings screen.
                    if (!screenManager.ContainsScreen(typeof(SettingsScreen)))
                        screenManager.AddScreen(new SettingsScreen());

                    settingsBtnPressed = true;
                }
                else if (isDown)
                {
                    settingsBtnPressed = true;
                }
                if (isBackKey)
                    ExitGame();
            }

            // While the button is touched, the pivot menu gets no input, so the same tap cannot
            // also act on a category.
            if (settingsBtnPressed)
                return;

            base.HandleInput(input);
        }

        /// <summary>
        /// Shows at most one confirmation at a time. The handler is subscribed before the question
        /// is shown.
        /// </summary>
        public void ExitGame()
        {
            if (!screenManager.ContainsScreen(typeof(SharedClasses.CommonMsgScreenBase)))
            {
                GameSettings.Global.DisplayQuestionMessageEH += ConfirmExitMessageBoxAccepted;
                GameSettings.Global.DisplayQuestionMessage("", SharedClasses.StringsBase.Get("com_msg_exitgame"), SharedClasses.StringsBase.Get("com_btn_ok"), SharedClasses.StringsBase.Get("com_btn_cancel"));
            }
        }

        private void ConfirmExitMessageBoxAccepted(object sender, SharedClasses.GameSettingsBase.DisplayQuestionEventArgs e)
        {
            // Unsubscribes first, so each question triggers one callback and the handler does not
            // stay attached after Cancel.
            GameSettings.Global.DisplayQuestionMessageEH -= ConfirmExitMessageBoxAccepted;

            if (e.result == GameSettingsBase.QuestionMessageBoxResult.OK)
            {
                if (!IsExiting)
                {
                    // On OK, and only if not already exiting, moves the activity's task to the
                    // background. Nothing happens if Game.Activity is not an Android Activity.
                    Android.App.Activity activity = Game.Activity as Android.App.Activity;
                    if (activity != null)
                    {
                        activity.MoveTaskToBack(false);
                    }
                }
            }
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draws over the base menu in its own batch. The button is skipped when fully faded or the
        /// tile is unresolved. It is black while pressed, otherwise white at 60%, with both scaled
        /// by TransitionAlpha.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);


            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                null, null, null, null);

            if (settingsBtnTexture.Width != 0)
            {
                float fade = TransitionAlpha;
                if (fade > 0)
                    spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
                        settingsBtn_Rectangle,
                        settingsBtnTexture,
                        (settingsBtnPressed ? Color.Black : Color.White * 0.6f) * fade);
            }

            spriteBatch.End();
        }
        #endregion
    }
}
