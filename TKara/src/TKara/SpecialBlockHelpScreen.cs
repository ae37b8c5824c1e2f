/*
 * Shows a popup help box over the current screen for one of four cases: a block type (the next one
 * or a chosen one), the lock block, a supercharged block, or the current game mode. The
 * constructor picks the case once and fills the header, the info text, the pattern and any image
 * names. Loading runs through the background-load path, which creates the content manager before
 * the box and image textures are loaded. Each frame, Draw lays out text, pattern tiles and
 * overlays inside the box, and Update advances the block-type animation that Draw reads. Back, or
 * a tap on the close area, raises CancelledEH and exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Linq.Expressions;
using Microsoft.Xna.Framework.Input.Touch;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Helpers;
using SharedClasses;
using TKara.Save;

namespace TKara
{
    class SpecialBlockHelpScreen : GameScreen, IDisposable
    {
        /// <summary>
        /// Raised just before the screen starts exiting, both on a Back release and on a tap inside
        /// the close area.
        /// </summary>
        public event EventHandler<EventArgs> CancelledEH;

        /// <summary>
        /// Created in BackgroundLoad and released by both UnloadContent and Dispose. Each of them
        /// checks for null and then clears the field, so calling both in either order unloads it
        /// only once.
        /// </summary>
        ThreadSafeContentManager content;

        Texture2D messageBoxTexture;
        /// <summary>
        /// Source rectangle of the lock tile in ObjectMaterial's texture. It is only set when
        /// blockTypeIndex is -5, which is also the only case where nrofLocks becomes non-zero and
        /// Draw uses it.
        /// </summary>
        Rectangle lockTexture;
        /// <summary>
        /// Holds either a plain index into BlockTypeData, -5 for the lock help, or a value of 1000
        /// or more whose integer division by 1000 selects a supercharged type.
        /// </summary>
        int blockTypeIndex;
        Pattern newPattern;
        /// <summary>
        /// Number of lock overlays to place on the pattern; it stays 0 outside the -5 case.
        /// </summary>
        int nrofLocks;

        /// <summary>
        /// Only filled by HelpScreen.GetHelpStrings in the campaign game-mode case. It stays null
        /// elsewhere, so image loading and image drawing are both skipped.
        /// </summary>
        string[] helpImgName;
        Texture2D[] helpImgTexture;

        bool hasManuallySelectedBlockType = false;
        bool helpForGameMode = false;
        string headerText = "";
        string infoText = "";

        /// <summary>
        /// A value of -1 means no block type was chosen, so the constructor falls back to
        /// GameSettings.nextBlock.
        /// </summary>
        public SpecialBlockHelpScreen(List<Pattern> _patterns) : this(_patterns, -1, false) { }
        public SpecialBlockHelpScreen(List<Pattern> _patterns, int _helpForBlockType) : this(_patterns, _helpForBlockType, false) { }
        public SpecialBlockHelpScreen(List<Pattern> _patterns, bool _helpForGameMode) : this(_patterns, -1, _helpForGameMode) { }
        public SpecialBlockHelpScreen(List<Pattern> _patterns, int _helpForBlockType, bool _helpForGameMode)
        {
            TransitionOnTime = 1f;
            TransitionOffTime = 0.3f;

            IsPopup = true;

            // Any value other than -1 is used as given, including -5 and values of 1000 or more.
            hasManuallySelectedBlockType = (_helpForBlockType != -1);
            helpForGameMode = _helpForGameMode;

            if (hasManuallySelectedBlockType) { blockTypeIndex = _helpForBlockType; ; } else { blockTypeIndex = GameSettings.nextBlock; }
            nrofLocks = 0;

            // Game-mode help ignores blockTypeIndex and leaves newPattern null; Draw only reads
            // the pattern when helpForGameMode is false.
            if (helpForGameMode)
            {
                if (GameSettings.Global.CampaignMode == false)
                {
                    // Modes not listed in this switch keep an empty infoText.
                    switch (GameSettings.gameMode)
                    {
                        case GameMode.DirectHit: infoText = StringsBase.Get("helptext_scoremode_small_directhit"); break;
                        case GameMode.LimitedMoves: infoText = StringsBase.Get("helptext_scoremode_small_limitedmoves"); break;
                        case GameMode.Time: infoText = StringsBase.Get("helptext_scoremode_small_timeattack"); break;
                        case GameMode.Puzzle: infoText = StringsBase.Get("helptext_puzzle_small"); break;
                    }
                }
                else
                {
                    // Header, info and image names are filled by reference. In this class this is
                    // the only place where helpImgName gets a value.
                    HelpScreen.GetHelpStrings(ref headerText, ref infoText, ref helpImgName);
                }
            }
            else
            {
                if (blockTypeIndex == -5)
                {
                    // One more than lockMaxAmount. For example, lockMaxAmount 2 gives 3 locks, the
                    // pattern from GetLockPattern(3), and the plural text with 3 formatted into
                    // it.
                    nrofLocks = GameSettings.lockMaxAmount + 1;
                    newPattern = LevelHelper.GetLockPattern(nrofLocks);

                    if (nrofLocks > 1)
                    {
                        headerText = StringsBase.Get("levelup_lock_head");
                        infoText = string.Format(StringsBase.Get("levelup_lockmore"), nrofLocks);
                    }
                    else
                    {
                        headerText = StringsBase.Get("levelup_lock_head");
                        infoText = StringsBase.Get("levelup_lock1");
                    }
                }
                else if (blockTypeIndex >= 1000)
                {
                    // Integer division by 1000 gives the supercharged type. For example, 3000
                    // gives 3, which reads BlockTypeData[3], may fall back to GetBlockPattern(3),
                    // and uses the text key ending in 3.
                    Block.SuperChargedBlockTypeEnum sbte = (Block.SuperChargedBlockTypeEnum)(blockTypeIndex / 1000);
                    BlockType bt = GameSettings.CurrentPuzzle.BlockTypeData[blockTypeIndex / 1000];
                    // A negative PatternIndex makes the code fetch LevelHelper's pattern for the
                    // type instead of indexing _patterns.
                    if (bt.PatternIndex >= 0)
                        newPattern = _patterns[bt.PatternIndex];
                    else
                        newPattern = LevelHelper.GetBlockPattern(blockTypeIndex / 1000);

                    headerText = "";
                    infoText = StringsBase.Get("helptext_superchargedblockhelp_" + ((int)sbte).ToString());
                }
                else
                {
                    BlockType bt = GameSettings.CurrentPuzzle.BlockTypeData[blockTypeIndex];
                    if (bt.PatternIndex >= 0)
                        newPattern = _patterns[bt.PatternIndex];
                    else
                        newPattern = LevelHelper.GetBlockPattern(blockTypeIndex);

                    headerText = bt.HeaderText;
                    infoText = bt.InfoText;
                }
            }

            // Texts from block data or string lookups may be null. Replacing them with empty
            // strings lets Draw measure and draw them without null checks.
            if (headerText == null) { headerText = ""; }
            if (infoText == null) { infoText = ""; }

            // Only taps are enabled, which matches the click test on the close area in
            // HandleInput.
            EnabledGestures = GestureType.Tap;
        }
        public override void LoadContent()
        {
            // Loading is delegated to the background path, which creates the content manager
            // before Load uses it.
            Run_BackgroundLoad();
        }
        protected override void BackgroundLoad()
        {
            // Each screen instance gets its own content manager, so everything loaded here is
            // released together.
            content = new ThreadSafeContentManager(ScreenManager.Game.Services, "Content");

            Load(content);
            base.BackgroundLoad();
        }
        void Load(ContentManager _content)
        {
            if (blockTypeIndex == -5)
            {
                // The lock art is a rectangle in the shared ObjectMaterial atlas rather than a
                // texture loaded through _content.
                lockTexture = GameSettings.ObjectMaterial.GetTileByName("lock").SourceRectangle;
            }

            messageBoxTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/messageNewBlock");

            if (helpImgName != null)
            {
                // One texture per name in the same order, so Draw's slots 0 and 1 match the first
                // and second names.
                helpImgTexture = new Texture2D[helpImgName.Length];

                for (int i = 0; i < helpImgName.Length; i++)
                    helpImgTexture[i] = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/" + helpImgName[i]);
            }

            base.LoadContent();
        }
        public void Dispose()
        {
            if (content != null)
            {
                content.Unload();
                content.Dispose();
            }
            content = null;
        }
        /// <summary>
        /// Clears the texture and name references, then unloads the content manager and sets the
        /// field to null.
        /// </summary>
        public override void UnloadContent()
        {
            messageBoxTexture = null;

            if (helpImgTexture != null)
            {
                for (int i = 0; i < helpImgTexture.Length; i++)
                    helpImgTexture[i] = null;
                helpImgTexture = null;
            }
            if (helpImgName != null)
            {
                for (int i = 0; i < helpImgName.Length; i++)
                    helpImgName[i] = null;
                helpImgName = null;
            }

            if (content != null)
            {
                content.Unload();
                content = null;
            }

            GC.Collect(); GC.Collect(); GC.Collect();

            base.UnloadContent();
        }

        public override void HandleInput(InputState input)
        {
            // A Back release and a tap on the close area take the same path: CancelledEH is
            // notified first, then the exit transition begins.
            if (input.IsNewButtonRelease(Buttons.Back, GameSettings.Global.Host))
            {
                if (CancelledEH != null)
                {
                    CancelledEH(this, EventArgs.Empty);
                }

                ExitScreen();
            }
            else if (input.NewClick)
            {
                // Top-left of the close area: the box's scaled right edge moved 210 px left and
                // its top edge moved 22 px down. For example, a 1280x720 screen, an 800x480 box
                // and Scale 1 give (830, 142).
                Vector2 closeButtonPos = new Vector2(GameSettings.Global.screenResolution.X * 0.5f + (messageBoxTexture.Width * 0.5f) * GameSettings.Global.Scale - 210 * GameSettings.Global.Scale, GameSettings.Global.screenResolution.Y * 0.5f - (messageBoxTexture.Height * 0.5f) * GameSettings.Global.Scale + 22 * GameSettings.Global.Scale);
                // The close area is 170 by 76 texture pixels, scaled by Zoom.
                Point closeButtonSize = new Point((int)(170 * GameSettings.Global.Zoom), (int)(76 * GameSettings.Global.Zoom));

                if (InputHelper.ClickedOnObject(input.ClickPosition, closeButtonPos, closeButtonSize.X, closeButtonSize.Y))
                {
                    if (CancelledEH != null)
                    {
                        CancelledEH(this, EventArgs.Empty);
                    }

                    ExitScreen();
                }
            }

            base.HandleInput(input);
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // Advances block animation state, so the AnimAlpha values that Draw uses keep changing
            // while this popup is open.
            GameSettings.CurrentPuzzle.BlockTypeData.Update(elapsedTime);
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);

            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            float scale = GameSettings.Global.Scale;
            // Squaring the position eases the slide. For example, a TransitionPosition of 0.5
            // gives 0.25, which puts the box 450*scale px below centre; 0 puts it at centre.
            float fadeAmt = (float)Math.Pow(TransitionPosition, 2);

            float transitionOffset = 1800 * scale * fadeAmt;

            // The background dims to at most 65% black when the screen is fully on.
            ScreenManager.FadeBackBufferToBlack((1f - TransitionPosition) * 0.65f);

            ScreenManager.SpriteBatch.Begin();

            // The box keeps its full size during the first half of a transition and reaches half
            // size at position 1; for example, 0.8 gives scale*0.7.
            float messageBoxScale = scale * (1f - (float)Math.Max(TransitionPosition - 0.5, 0.0));
            ScreenManager.SpriteBatch.Draw(
                messageBoxTexture,
                new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f + transitionOffset),
                null,
                Color.White,
                0,
                new Vector2(messageBoxTexture.Width, messageBoxTexture.Height) * 0.5f,
                messageBoxScale,
                SpriteEffects.None,
                0
            );

            // Text and tiles fade with the transition because the white colour is multiplied by
            // the remaining visibility.
            Color textColor = Color.White * (1f - TransitionPosition);

            // Campaign game-mode help uses a two-column layout with images; every other case uses
            // the text-beside-pattern layout below.
            if (helpForGameMode && GameSettings.Global.CampaignMode)
            {
                Color textColorDark = new Color(192, 178, 156) * (1f - TransitionPosition);
                float headerTextScale = 1.1f * scale;
                float infoTextScale = 0.8f * scale;
                Vector2 tPos = new Vector2();
                // The header starts 100 px in from the box's left edge and 140 px down from its
                // top. These are texture pixels scaled with the box, so the text shrinks along
                // with it.
                tPos.X = GameSettings.Global.screenResolution.X * 0.5f - (messageBoxTexture.Width * 0.5f - 100) * messageBoxScale;
                tPos.Y = GameSettings.Global.screenResolution.Y * 0.5f - (messageBoxTexture.Height * 0.5f - 140) * messageBoxScale + transitionOffset;
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, headerText, tPos, textColorDark, 0f, Vector2.Zero, headerTextScale, SpriteEffects.None, 0f);

                // The info text goes below the header's measured height plus a 20 px gap.
                tPos.Y += ScreenManager.Font.MeasureString(headerText).Y * headerTextScale + 20 * scale;
                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, infoText, tPos, textColor, 0f, Vector2.Zero, infoTextScale, SpriteEffects.None, 0f);

                // Draws a 3 px wide vertical divider in the dark text colour. It starts 15% of the
                // box width right of centre and spans 53% of the box height.
                DrawingManager.DrawFilledRectangle(1f, new Rectangle((int)(GameSettings.Global.screenResolution.X * 0.5f + messageBoxTexture.Width * 0.15f * messageBoxScale), (int)(GameSettings.Global.screenResolution.Y * 0.5f - messageBoxTexture.Height * 0.26f * messageBoxScale + transitionOffset), (int)(messageBoxScale * 3f), (int)(messageBoxScale * messageBoxTexture.Height * 0.53f)), textColorDark, true, spriteBatch);

                // Each image is drawn only if its slot exists and holds a texture. Image 0 goes
                // top right, 220 px in from the box's right edge.
                if (helpImgTexture != null && helpImgTexture.Length > 0 && helpImgTexture[0] != null)
                {
                    tPos.X = GameSettings.Global.screenResolution.X * 0.5f + (messageBoxTexture.Width * 0.5f - 220) * messageBoxScale;
                    tPos.Y = GameSettings.Global.screenResolution.Y * 0.5f - (messageBoxTexture.Height * 0.5f - 140) * messageBoxScale + transitionOffset;
                    screenManager.SpriteBatch.Draw(helpImgTexture[0], tPos, null, textColor, 0f, Vector2.Zero, messageBoxScale, SpriteEffects.None, 0f);
                }
                // A second image, if present, goes in the lower left of the box.
                if (helpImgTexture != null && helpImgTexture.Length > 1 && helpImgTexture[1] != null)
                {
                    tPos.X = GameSettings.Global.screenResolution.X * 0.5f - (messageBoxTexture.Width * 0.37f) * messageBoxScale;
                    tPos.Y = GameSettings.Global.screenResolution.Y * 0.5f + (messageBoxTexture.Height * 0.17f) * messageBoxScale + transitionOffset;
                    screenManager.SpriteBatch.Draw(helpImgTexture[1], tPos, null, textColor, 0f, Vector2.Zero, messageBoxScale, SpriteEffects.None, 0f);
                }
            }
            else
            {
                float headerTextScale = 0.4f * scale;
                float infoTextScale = 0.96f * scale;
                Vector2 tPos = new Vector2();
                float tileScale = 1f * scale;

                // Game-mode text is centred on screen because no pattern sits beside it; block
                // help starts at 38% of the box width left of centre.
                if (helpForGameMode)
                {
                    tPos.X = GameSettings.Global.screenResolution.X * 0.5f - ScreenManager.Font.MeasureString(infoText).X * infoTextScale * 0.5f;
                }
                else
                {
                    tPos.X = GameSettings.Global.screenResolution.X * 0.5f - (messageBoxTexture.Width * 0.38f) * scale;
                }

                // Starts at the pattern grid's top line, moves down 1.5 tiles, then moves up by
                // half the info height and the full header height. This centres the info text on
                // that line with the header just above it.
                tPos.Y = GameSettings.Global.screenResolution.Y * 0.5f - (messageBoxTexture.Height * 0.25f) * scale + transitionOffset;
                tPos.Y += GameSettings.CurrentPuzzle.TileSize.X * scale * 1.5f - ScreenManager.Font.MeasureString(infoText).Y * infoTextScale * 0.5f - ScreenManager.FontBold.MeasureString(headerText).Y * headerTextScale;

                if (!helpForGameMode)
                {
                    ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, headerText, tPos, textColor,
                        0f, Vector2.Zero, headerTextScale, SpriteEffects.None, 0f);
                    tPos.Y += ScreenManager.FontBold.MeasureString(headerText).Y * headerTextScale;
                }

                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, infoText, tPos, textColor,
                    0f, Vector2.Zero, infoTextScale, SpriteEffects.None, 0f);

                // In the pattern grid, index i is the column (X) and j is the row (Y). Column 0
                // starts 8% of the box width right of centre.
                if (!helpForGameMode)
                {
                    BlockTypeData blockTypeData = GameSettings.CurrentPuzzle.BlockTypeData;
                    Texture2D blockTexture = GameSettings.CurrentPuzzle.Texture;

                    int amountOfLocksDrawn = 0;
                    for (int i = 0; i < newPattern.pattern.Length; i++)
                    {
                        tPos.X = GameSettings.Global.screenResolution.X * 0.5f + (messageBoxTexture.Width * 0.08f) * scale + i * (GameSettings.CurrentPuzzle.TileSize.X * tileScale);

                        for (int j = 0; j < (newPattern.pattern[i]).Length; j++)
                        {
                            tPos.Y = GameSettings.Global.screenResolution.Y * 0.5f - (messageBoxTexture.Height * 0.25f) * scale + j * (GameSettings.CurrentPuzzle.TileSize.Y * tileScale) + transitionOffset;

                            // A value of -2 is drawn as block type 0; any other negative value
                            // leaves the cell empty.
                            int colorIndex = (newPattern.pattern[i])[j];
                            if (colorIndex == -2) { colorIndex = 0; }
                            if (colorIndex > -1)
                            {
                                var bt = blockTypeData[colorIndex];
                                // For a fading animated block, the fade frame is drawn at full
                                // colour and the main frame is drawn over it at AnimAlpha.
                                if (bt.isAnimated && bt.useAnimFade && bt.AnimAlpha < 1f)
                                {
                                    ScreenManager.SpriteBatch.Draw(blockTexture, tPos,
                                        new Rectangle?(bt.SourceRectangle_fade), textColor,
                                        0f, Vector2.Zero, tileScale, SpriteEffects.None, 0f);

                                    ScreenManager.SpriteBatch.Draw(blockTexture, tPos,
                                              new Rectangle?(bt.SourceRectangle), textColor * bt.AnimAlpha,
                                              0f, Vector2.Zero, tileScale, SpriteEffects.None, 0f);
                                }
                                else
                                {
                                    ScreenManager.SpriteBatch.Draw(blockTexture, tPos,
                                        new Rectangle?(bt.SourceRectangle), textColor,
                                        0f, Vector2.Zero, tileScale, SpriteEffects.None, 0f);
                                }

                                // Supercharged help adds an overlay on every drawn tile. The batch
                                // is restarted in Immediate mode with Additive blending, because
                                // blend state is fixed per Begin, and then restarted with the
                                // defaults for the remaining tiles.
                                if (blockTypeIndex >= 1000)
                                {
                                    Color c = Color.White;
                                    Block.SuperChargedBlockTypeEnum sbte = (Block.SuperChargedBlockTypeEnum)(blockTypeIndex / 1000);
                                    if (sbte == Block.SuperChargedBlockTypeEnum.color)
                                    {
                                        // Only the colour type gets a tint; every other type keeps
                                        // white.
                                        c = RemovedBlocks.ColorForBlockType(blockTypeIndex / 1000);
                                    }

                                    spriteBatch.End();
                                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);

                                    // The tile index table is read at (int)sbte - 1, so type 1
                                    // uses entry 0.
                                    var sourceRect = GameSettings.ObjectMaterial.Tiles[Block.SuperChargedBlockTileIndex[(int)sbte - 1]].SourceRectangle;
                                    var scPos = tPos;
                                    // Centres the overlay inside the tile. For example, a 64 px
                                    // tile, a 48 px source and a tileScale of 1 shift it 8 px
                                    // right.
                                    scPos.X += (GameSettings.tileSize.X - sourceRect.Width) * tileScale * 0.5f;
                                    scPos.Y += (GameSettings.tileSize.Y - sourceRect.Height) * tileScale * 0.5f;

                                    spriteBatch.Draw(
                                        GameSettings.ObjectMaterial.Texture,
                                        scPos, new Rectangle?(sourceRect),
                                        c, 0, Vector2.Zero, tileScale, SpriteEffects.None, 0f);

                                    spriteBatch.End();
                                    spriteBatch.Begin();
                                }

                                // Locks go on the first non-empty cells in column-then-row order.
                                // Row 0 is skipped unless there are at least 4 locks, and column 0
                                // is skipped when there is a single lock; so one lock lands on the
                                // first non-empty cell with i and j both at least 1.
                                if (amountOfLocksDrawn < nrofLocks)
                                {
                                    if (j != 0 || nrofLocks >= 4)
                                    {
                                        if (i != 0 || nrofLocks != 1)
                                        {
                                            ScreenManager.SpriteBatch.Draw(GameSettings.ObjectMaterial.Texture, tPos,
                                                new Rectangle?(lockTexture), textColor, 0f, Vector2.Zero, tileScale, SpriteEffects.None, 0f);

                                            amountOfLocksDrawn++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            ScreenManager.SpriteBatch.End();
        }
    }
}
