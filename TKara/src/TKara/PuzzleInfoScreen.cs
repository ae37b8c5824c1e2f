/*
 * A popup overlay that dims the screen, draws the current puzzle's finished pattern at reduced
 * opacity, and shows a short help text and a resume label. Show adds the screen to the screen
 * manager and starts a fade-in. Update moves transitionTime toward 1 or 0 at five units per
 * second, and removes the screen once a fade-out reaches 0. HandleInput does nothing until the
 * fade-in is complete; it then calls Hide, which only reverses the fade direction. The mustClick
 * flag passed to Show selects a stricter input path, in which dismissal is gated by userClicked.
 */
using System;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;

namespace TKara
{
    class PuzzleInfoScreen : GameScreen
    {
        #region Protected Fields

        #region Material Fields

        /// <summary>
        /// Reused for every tile, so Draw allocates nothing per frame; all four fields are
        /// rewritten before each tile is drawn.
        /// </summary>
        Rectangle puzzleTileSourceRect = Rectangle.Empty;

        #endregion

        #region Position & Geometry Fields

        /// <summary>
        /// Screen position of the next tile to draw; it moves right along a row and is reset to the
        /// row start before each new row.
        /// </summary>
        Vector2 puzzleTilePosition = Vector2.Zero;

        #endregion

        #region UI Fields

        #region Color Fields

        Color colorWhite = Color.White;

        #endregion

        #region Font Fields

        string helpText;

        #endregion

        #endregion

        #region Transition Effects

        /// <summary>
        /// Direction of the fade: true fades in, false fades out. Show sets it and Hide clears it.
        /// </summary>
        bool transitionOn = false;
        /// <summary>
        /// Fade progress from 0 to 1. Every colour in Draw is multiplied by it, and HandleInput
        /// only reacts when it is exactly 1.
        /// </summary>
        float transitionTime = 0f;

        #endregion

        #endregion

        #region Private Fields

        bool mustClick = false;

        /// <summary>
        /// Gates dismissal when mustClick is set. A dismiss clears it, and releasing the mouse
        /// while visible, or releasing a listed button, sets it again.
        /// </summary>
        bool userClicked = false;

        /// <summary>
        /// Set by Show and cleared only when a fade-out reaches 0. While it is true, further Show
        /// calls are ignored, even during a fade-out.
        /// </summary>
        bool isVisible;

        /// <summary>
        /// When true and mustClick is false, letting go of the right trigger dismisses the popup.
        /// </summary>
        bool openedWithRightTrigger;

        #endregion

        #region Constructors

        public PuzzleInfoScreen()
        {
            IsPopup = true;
            openedWithRightTrigger = false;
            isVisible = false;
            transitionOn = false;
            transitionTime = 0f;

            EnabledGestures = GestureType.Tap | GestureType.Hold;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows the window.
        /// </summary>        
        public void Show(bool mustClick)
        {
            // Opens without the right-trigger release rule.
            Show(mustClick, false);
        }

        /// <summary>
        /// Shows the window.
        /// </summary>        
        public void Show(bool mustClick, bool _openedWithRightTrigger)
        {
            // A Show call during a fade-out is ignored, because isVisible stays true until
            // transitionTime reaches 0.
            if (!isVisible)
            {
                openedWithRightTrigger = _openedWithRightTrigger;

                this.mustClick = mustClick;

                // Starts true, so the first qualifying click or button release after the fade-in
                // can dismiss the popup.
                userClicked = true;

                isVisible = true;

                // The lookup is by type, so this screen is added to the manager at most once while
                // it is already present.
                if (!ScreenManager.ContainsScreen(GetType()))
                    ScreenManager.AddScreen(this);

                transitionOn = true;
            }
        }

        /// <summary>
        /// Hides the window.
        /// </summary>
        public void Hide()
        {
            // Hide does not remove anything. Update removes the screen once the reversed fade
            // brings transitionTime down to 0.
            if (isVisible)
            {
                if (transitionOn)
                    transitionOn = false;
            }
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            helpText = StringsBase.Get("helptext_short_completepuzzle");
            
            base.LoadContent();
        }

        /// <summary>
        /// Unload graphics content for the screen.
        /// </summary>
        public void Unload()
        {
            helpText = null;
        }

        /// <summary>
        /// Handles input for the screen.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (mustClick)
            {
                // Exact comparison works because Update clamps with Math.Min, which yields exactly
                // 1f.
                if (transitionTime == 1f)
                {
                    if (userClicked)
                    {
                        if (input.NewClick ||
                            input.IsNewButtonRelease(Buttons.Back, GameSettings.Global.Host) ||
                            input.IsNewButtonRelease(Buttons.A, GameSettings.Global.Host) ||
                            input.IsNewButtonRelease(Buttons.B, GameSettings.Global.Host) ||
                            input.IsNewButtonRelease(Buttons.X, GameSettings.Global.Host))
                        {
                            Hide();
                            userClicked = false;
                        }
                    }

                    // Re-arms dismissal once the mouse is up or a listed button is released, so a
                    // press that was held down while the popup opened cannot close it.
                    if ((!input.IsMouseDown() && isVisible) ||
                        input.IsNewButtonRelease(Buttons.Back, GameSettings.Global.Host) ||
                        input.IsNewButtonRelease(Buttons.A, GameSettings.Global.Host) ||
                        input.IsNewButtonRelease(Buttons.B, GameSettings.Global.Host) ||
                        input.IsNewButtonRelease(Buttons.X, GameSettings.Global.Host))
                        userClicked = true;
                }
            }
            else
            {
                if (transitionTime == 1f)
                {
                    // Besides a click or a listed button, releasing the right trigger closes a
                    // popup that was opened with it.
                    if (input.NewClick ||
                        (openedWithRightTrigger && !input.IsButtonPress(Buttons.RightTrigger, GameSettings.Global.Host)) ||
                        input.IsNewButtonRelease(Buttons.Back, GameSettings.Global.Host) ||
                        input.IsNewButtonRelease(Buttons.A, GameSettings.Global.Host) ||
                        input.IsNewButtonRelease(Buttons.B, GameSettings.Global.Host) ||
                        input.IsNewButtonRelease(Buttons.X, GameSettings.Global.Host))
                        Hide();
                }
            }

            base.HandleInput(input);
        }


        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The fade is frozen while another screen has focus or covers this one.
            if (!otherScreenHasFocus && !coveredByOtherScreen && isVisible)
            {
                // Rate 5 per second gives a 0.2 s fade. At elapsedTime 0.016 each frame adds 0.08,
                // so the value reaches 1 after 13 frames.
                if (transitionOn)
                    transitionTime = Math.Min(1f, transitionTime + elapsedTime * 5f);
                else
                {
                    transitionTime = Math.Max(0f, transitionTime - elapsedTime * 5f);

                    // Math.Max clamps to exactly 0f, so this equality check is reached and the
                    // screen removes itself.
                    if (transitionTime == 0f)
                    {
                        isVisible = false;
                        ScreenManager.RemoveScreen(this);
                    }
                }
            }

            // Passes false for both flags, so the base screen updates as if it were unobstructed.
            base.Update(elapsedTime, false, false);
        }

        /// <summary>
        /// Draws the screen.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);

            // Overlay alpha is 0.6 * TransitionAlpha * transitionTime; with TransitionAlpha 1 and
            // transitionTime 0.5 it is 0.3.
            ScreenManager.SpriteBatch.Begin();

            //draw a black semi-transparent overlay
            DrawingManager.DrawFilledRectangle(0,
                new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y),
                Color.Black * 0.6f * TransitionAlpha * transitionTime,
                true,
                screenManager.SpriteBatch);


            #region Draw Completed Puzzle

            //draw puzzle
            puzzleTileSourceRect.X = 0;
            puzzleTileSourceRect.Y = 0;
            // Each source cell is one tile of the puzzle texture.
            puzzleTileSourceRect.Width = GameSettings.CurrentPuzzle.TileSize.X;
            puzzleTileSourceRect.Height = GameSettings.CurrentPuzzle.TileSize.Y;

            puzzleTilePosition.X = GameSettings.PuzzlePosition.X * GameSettings.Global.Scale;
            puzzleTilePosition.Y = GameSettings.PuzzlePosition.Y * GameSettings.Global.Scale;

            Color color = colorWhite * 0.6f * TransitionAlpha * transitionTime;
            for (int j = 0; j < GameSettings.nrOfBlocks.Y; j++)
            {
                for (int i = 0; i < GameSettings.nrOfBlocks.X; i++)
                {
                    // PatternData holds one tile index per grid cell, row-major, with nrOfBlocks.X
                    // cells per row. The tile's column is index % TilesPerRow and its row is index
                    // / TilesPerRow. Example: TilesPerRow 4, index 6, tile width and height 64
                    // gives X = 2*64 = 128 and Y = 1*64 = 64.
                    puzzleTileSourceRect.X = (GameSettings.CurrentPuzzle.PatternData[GameSettings.nrOfBlocks.X * j + i] % GameSettings.CurrentPuzzle.TilesPerRow) * puzzleTileSourceRect.Width;
                    puzzleTileSourceRect.Y = (GameSettings.CurrentPuzzle.PatternData[GameSettings.nrOfBlocks.X * j + i] / GameSettings.CurrentPuzzle.TilesPerRow) * puzzleTileSourceRect.Height;

                    this.ScreenManager.SpriteBatch.Draw(
                                GameSettings.CurrentPuzzle.Texture,
                                puzzleTilePosition,
                                puzzleTileSourceRect,
                                color,
                                0f,
                                Vector2.Zero,
                                GameSettings.Global.Scale,
                                SpriteEffects.None,
                                0f);

                    // Advances by the scaled tile width, because the tile is drawn at
                    // GameSettings.Global.Scale.
                    puzzleTilePosition.X += puzzleTileSourceRect.Width * GameSettings.Global.Scale;
                }

                // Returns to the left edge of the puzzle for the next row.
                puzzleTilePosition.X = GameSettings.PuzzlePosition.X * GameSettings.Global.Scale;
                puzzleTilePosition.Y += puzzleTileSourceRect.Height * GameSettings.Global.Scale;
            }

            #endregion

            #region Draw Help Text

            float textScale = GameSettings.Global.Scale;

            // In portrait, the origin is set to the full text size, so the text's bottom-right
            // corner sits 40 scaled pixels in from the screen's bottom-right corner. Otherwise the
            // top-left corner of the text sits at a fixed scaled offset from the puzzle grid.
            if (GameSettings.UsePortraitGrid)
                ScreenManager.SpriteBatch.DrawString(this.ScreenManager.Font,
                                        helpText,
                                        new Vector2(GameSettings.Global.screenResolution.X - 40 * GameSettings.Global.Scale,
                                            GameSettings.Global.screenResolution.Y - 40 * GameSettings.Global.Scale),
                                        colorWhite * TransitionAlpha * transitionTime, 0,
                                        this.ScreenManager.Font.MeasureString(helpText), textScale,
                                        SpriteEffects.None, 0);
            else
                ScreenManager.SpriteBatch.DrawString(this.ScreenManager.Font,
                                        helpText,
                                        GameSettings.PuzzleGridPosition * GameSettings.Global.Scale 
                                                        + new Vector2(936 * GameSettings.Global.Scale,
                                                            650 * GameSettings.Global.Scale),
                                        colorWhite * TransitionAlpha * transitionTime, 0,
                                        Vector2.Zero, textScale,
                                        SpriteEffects.None, 0);

            #endregion

            #region Draw Button Text

            // Looked up and upper-cased on every frame.
            String btnText = StringsBase.Get("com_resume").ToUpper();

            // An origin of half the measured size centres the label on the help button position.
            ScreenManager.SpriteBatch.DrawString(this.ScreenManager.FontBold,
                                        btnText,
                                        GameplayScreen.helpBtnPosition, 
                                        GameplayScreen.btnTextColor * TransitionAlpha * transitionTime, 0,
                                        this.ScreenManager.FontBold.MeasureString(btnText) * 0.5f, GameplayScreen.btnTextScale,
                                        SpriteEffects.None, 0);

            #endregion

            ScreenManager.SpriteBatch.End();
        }

        #endregion
    }
}
