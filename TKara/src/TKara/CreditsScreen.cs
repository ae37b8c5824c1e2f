using FloodedRenderEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Collections.Generic;
using System;

using Microsoft.Xna.Framework.Input.Touch;

namespace TKara
{
    class CreditsScreen : PivotMenuScreen
    {
        private List<string> developers;
        /// <summary>
        /// Static, so the offset is shared by every instance. The constructor resets it to 85% of
        /// the screen height, e.g. 612 on a 720-high screen.
        /// </summary>
        static float scrollPosY = GameSettings.Global.screenResolution.Y;

        public CreditsScreen()
        {
            IsPopup = false;
            TransitionOffTime = 0.5f;
            TransitionOnTime = 0.5f;
            DisplayBackBtn = true;
            scrollPosY = GameSettings.Global.screenResolution.Y * 0.85f;
            EnabledGestures = GestureType.Tap;
        }

        public override void LoadContent()
        {
            // Empty strings are spacer lines: they take a row's height but draw nothing.
            developers = new List<string>();
            developers.Add("T-Dalnoro");
            developers.Add("www.T-Dalnoro.example");
            developers.Add("");
            developers.Add("Art:");
            developers.Add("    Mira Holt");
            developers.Add("");
            developers.Add("Coding:");
            developers.Add("    Leon Brandt");
            developers.Add("");
            developers.Add("Contributive Producer:");
            developers.Add("    Owen Farley");
            developers.Add("");
            developers.Add("Additional Coding:");
            developers.Add("    Nils Berger");
            developers.Add("");
            developers.Add("Sound Designer:");
            developers.Add("    Ivo Castell");
            developers.Add("");
            developers.Add("QA");
            developers.Add("    Greta Wendel");
            developers.Add("    Rolf Hagen");
            developers.Add("    Lena Vogt");
            developers.Add("    Nils Berger");
            developers.Add("    Emil Strand");
            developers.Add("    Gus Pettit");

            base.LoadContent();
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        protected override void OnCancel()
        {
            ExitScreen();
            base.OnCancel();
        }

        public override void HandleInput(InputState input)
        {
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
            // At Scale 1 and 60 frames per second, elapsedTime is about 0.0167, which moves the
            // text about 1.67 pixels per frame.
            scrollPosY -= elapsedTime * 100.0f * GameSettings.Global.Scale;
            int numLines = developers.Count;
            // Wraps once the offset falls below minus the list's total height. For example, 25
            // lines at Scale 1 give −1000. The roll restarts at the full screen height, not the
            // 85% used on opening.
            if (scrollPosY < -(numLines * 40.0f * GameSettings.Global.Scale))
            {
                scrollPosY = GameSettings.Global.screenResolution.Y;
            }
        }

        public override void ExitScreen()
        {
            base.ExitScreen();
            // The count is taken after base.ExitScreen. A main menu is added only when one screen
            // is counted and it is not a main menu.
            if (screenManager.NrOfScreens() == 1 && !screenManager.ContainsScreen(typeof(MainMenuScreen)))
                screenManager.AddScreen(new MainMenuScreen());
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);

            Vector2 MarginWidthHeight = Vector2.Zero;
            float fontscale = GameSettings.Global.Scale;
            float scale = 0.5f * fontscale;
            // The margin is zero, so lines start 50 scaled pixels from the left at the current
            // scroll offset.
            Vector2 pos = new Vector2(50f * fontscale + MarginWidthHeight.X, scrollPosY + MarginWidthHeight.Y);

            screenManager.SpriteBatch.Begin();
            for (int i = 0; i < developers.Count; ++i)
            {
                // Lines wholly above the top or below the bottom are skipped but still advance
                // pos.Y, which keeps later lines correctly spaced.
                if (pos.Y < -40.0f * fontscale || pos.Y > GameSettings.Global.screenResolution.Y)
                {
                    pos.Y += 40.0f * fontscale;
                    continue;
                }

                float alpha;

                // A line is fully opaque between 15% and 75% of the screen height. Outside that
                // band it fades to zero over one line height.
                float alphaStartY = GameSettings.Global.screenResolution.Y * 0.15f;
                float alphaEndY = GameSettings.Global.screenResolution.Y - GameSettings.Global.screenResolution.Y * 0.25f;
                float lineHeight = 40.0f * fontscale;
                if (pos.Y - MarginWidthHeight.Y < alphaStartY)
                {
                    // On a 720-high screen at Scale 1, alphaStartY is 108. A line at Y 88 gets (88
                    // − 68) / 40 = 0.5, and a line at 68 or above is clamped to 0.
                    float numerator = pos.Y - MarginWidthHeight.Y - (alphaStartY - lineHeight);
                    alpha = Math.Max(0.0f, numerator / lineHeight);
                }
                else if (pos.Y - MarginWidthHeight.Y > alphaEndY)
                {
                    // On that screen alphaEndY is 540, so a line at 560 gets (540 + 40 − 560) / 40
                    // = 0.5.
                    float numerator = alphaEndY + lineHeight - (pos.Y - MarginWidthHeight.Y);
                    alpha = Math.Max(0.0f, numerator / lineHeight);
                }
                else
                {
                    alpha = 1.0f;
                }
                if (developers[i] != "")
                {
                    // Multiplying by TransitionAlpha as well fades the text while the screen
                    // transitions on or off.
                    screenManager.SpriteBatch.DrawString(TeakGame.screenManager.FontBold, developers[i], pos, new Color(1f, 1f, 1f) * alpha * TransitionAlpha, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
                }


                pos.Y += 40.0f * fontscale;

            }

            screenManager.SpriteBatch.End();

        }


    }
}
