/*
 * Shows a help panel over a centered background texture, with content chosen when the screen is
 * built. Page 0, used in puzzle mode, shows two instruction lines and a button image. Page 1 shows
 * score-mode text, or in campaign mode a win-condition header, text and up to two pictures. When
 * opened in game, page 1 also shows one block type with its pattern; outside campaign mode the
 * player steps through the special block types and a lock entry with arrows. Draw computes the
 * panel bounds and arrow positions that HandleInput uses for hit tests, so clicks depend on at
 * least one Draw having run.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;

namespace TKara
{
    /// <summary>
    /// Implements IDisposable so the screen's own content manager can be released; UnloadContent
    /// also unloads that manager but clears the reference without disposing it.
    /// </summary>
    class HelpScreen : PivotMenuScreen, IDisposable
    {
        /// <summary>
        /// 0 selects the puzzle-mode instructions and 1 the general or campaign help. It is set
        /// once in the constructor and read by Load and Draw; Draw also has an empty case for 2.
        /// </summary>
        int page;
		Texture2D helpButtonTexture;

        string headerText;
        string infoText;
        Texture2D[] helpImgTexture;

        /// <summary>
        /// Source rectangle of the arrow tile in the menu atlas. It is filled only on page 1, so on
        /// page 0 its zero width keeps HandleInput from testing arrow clicks.
        /// </summary>
        Rectangle nextArrowSourceRectangle;
        /// <summary>
        /// Panel bounds in unscaled units. Every Draw writes them and HandleInput reads them for
        /// the back-button hit box, so they stay zero until the first Draw.
        /// </summary>
        float backX;
        float backY;
        float backWidth;
        float backHeight;

        ThreadSafeContentManager content;
        Texture2D backTexture;

        /// <summary>
        /// Although this is a Rectangle, it holds the lock tile's source rectangle in the object
        /// atlas; it is set only in game on page 1.
        /// </summary>
        Rectangle lockTexture;
        /// <summary>
        /// Pattern drawn for the lock entry, selectedBlockTypeIndex -1, taken from
        /// LevelHelper.GetLockPattern(1).
        /// </summary>
        Pattern lockPattern;
        /// <summary>
        /// Arrow centers in screen pixels, set by Draw only when arrows are shown. HandleInput
        /// treats a zero-length vector as an arrow that was never drawn.
        /// </summary>
        Vector2 arrowLeftPosition;
        Vector2 arrowRightPosition;
        bool inGame;

        /// <summary>
        /// Block type key shown in the non-campaign in-game view, or -1 for the lock entry. It
        /// starts at 0, and Draw moves it forward to the next valid entry when the current one is
        /// not usable.
        /// </summary>
        int selectedBlockTypeIndex;

        Vector2 blockPosition = Vector2.Zero;
        Vector2 messagePosition = Vector2.Zero;
        Color colorWhite = Color.White;

        public HelpScreen(bool inGame)
        {
            IsPopup = false;

            this.inGame = inGame;
            // Puzzle mode gets the instruction page 0; every other mode gets page 1.
            if (GameSettings.gameMode == GameMode.Puzzle)
            {
                page = 0;
            }
            else
            {
                page = 1;
            }

            DisplayBackBtn = true;
            TransitionOffTime = 0.5f;
            TransitionOnTime = 0.5f;

            EnabledGestures = GestureType.Tap;
        }

        public override void LoadContent()
        {
            Run_BackgroundLoad();
        }

        /// <summary>
        /// Creates a fresh content manager on the game's services so that everything this screen
        /// loads can be unloaded together, then loads and lets the base class finish its background
        /// load.
        /// </summary>
        protected override void BackgroundLoad()
        {
            content = new ThreadSafeContentManager(ScreenManager.Game.Services, "Content");

            Load(content);

            base.BackgroundLoad();
        }

        /// <summary>
        /// Loads what the chosen page needs: page 0 loads only the pattern button, and page 1 loads
        /// the campaign help images, the arrow tile and, in game, the lock data. Both pages load
        /// the panel background.
        /// </summary>
        void Load(ContentManager _content)
        {
            if (page == 0)
            {
			    helpButtonTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder+"/Ingame/patternBtn");
            }
            else
            {
                // Help strings and images are loaded only in campaign mode; the other modes build
                // their text in Draw.
                if (GameSettings.Global.CampaignMode)
                {
                    headerText = null;
                    infoText = null;
                    string[] helpImgNames = null;
                    // The fields are reset to null first because GetHelpStrings leaves them
                    // unchanged for win conditions it has no case for. The Final case never sets
                    // image names, so helpImgNames stays null and no images are loaded.
                    GetHelpStrings(ref headerText, ref infoText, ref helpImgNames);

                    if (helpImgNames != null)
                    {
                        helpImgTexture = new Texture2D[helpImgNames.Length];

                        for (int i = 0; i < helpImgNames.Length; i++)
                        {
                            // Each name maps to a texture under the Menu folder; for example
                            // helpimg_star loads texturesFolder/Menu/helpimg_star.
                            helpImgTexture[i] = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/" + helpImgNames[i]);
                        }
                    }
                }

                nextArrowSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("messageArrowNext").SourceRectangle;

                // The lock page is shown only in game, where the game's tile atlas is loaded.
                if (inGame)
                {
                    lockTexture = GameSettings.ObjectMaterial.GetTileByName("lock").SourceRectangle;
                    lockPattern = LevelHelper.GetLockPattern(1);
                }
            }

		    // The background is loaded for both pages, and Draw uses it without a null check.
		    backTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder+"/Menu/messageHelp");

            // base.LoadContent runs here, at the end of the background load, rather than from the
            // LoadContent override.
            base.LoadContent();
        }

        /// <summary>
        /// Unloads and disposes the content manager if it is still held. UnloadContent clears the
        /// field without disposing it, so once UnloadContent has run this method does nothing.
        /// </summary>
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
        /// Drops this screen's references to the help images and the background before unloading
        /// the content manager. It then forces three garbage collections before the base unload.
        /// </summary>
        public override void UnloadContent()
        {
            if (helpImgTexture != null)
            {
                for (int i = 0; i < helpImgTexture.Length; i++)
                {
                    helpImgTexture[i] = null;
                }
                helpImgTexture = null;
            }

            backTexture = null;

            if (content != null)
            {
                content.Unload();
                content = null;
            }

            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
            }

            base.UnloadContent();
        }

        /// <summary>
        /// Fills the three outputs from the current win condition. Conditions with no case leave
        /// the caller's values untouched. Final sets an empty header and the artifact text and
        /// leaves the image names as passed in. CollectColor is the only case with two images,
        /// which Draw places in separate spots.
        /// </summary>
        public static void GetHelpStrings(ref string headerText, ref string infoText, ref string[] helpImgName)
        {
            switch (GameSettings.winCondition)
            {
                case WinConditions.CollectColor:
                    headerText = StringsBase.Get("helptext_campaign_collectcolor_title");
                    infoText = StringsBase.Get("helptext_campaign_collectcolor");
                    helpImgName = new string[] { "helpimg_color", "helpimg_color2" };
                    break;

                case WinConditions.CollectScore:
                    headerText = StringsBase.Get("helptext_campaign_collectscore_title");
                    infoText = StringsBase.Get("helptext_campaign_collectscore");
                    helpImgName = new string[] { "helpimg_color" };
                    break;

                case WinConditions.CollectStars:
                    headerText = StringsBase.Get("helptext_campaign_collectstars_title");
                    infoText = StringsBase.Get("helptext_campaign_collectstars");
                    helpImgName = new string[] { "helpimg_star" };
                    break;

                case WinConditions.Cover:
                    headerText = StringsBase.Get("helptext_campaign_cover_title");
                    infoText = StringsBase.Get("helptext_campaign_cover");
                    helpImgName = new string[] { "helpimg_fill" };
                    break;

                case WinConditions.Inplace:
                    headerText = StringsBase.Get("helptext_campaign_inplace_title");
                    infoText = StringsBase.Get("helptext_campaign_inplace");
                    helpImgName = new string[] { "helpimg_inplace" };
                    break;

                case WinConditions.MarkedExplosion:
                    headerText = StringsBase.Get("helptext_campaign_markedexplosion_title");
                    infoText = StringsBase.Get("helptext_campaign_markedexplosion");
                    helpImgName = new string[] { "helpimg_markedexplosion" };
                    break;

                case WinConditions.RemoveLocks:
                    headerText = StringsBase.Get("helptext_campaign_removelocks_title");
                    infoText = StringsBase.Get("helptext_campaign_removelocks");
                    helpImgName = new string[] { "helpimg_lock" };

                    break;

                case WinConditions.Final:
                    headerText = "";
                    infoText = StringsBase.Get("helptext_campaign_small_artifact");
                    break;
            }
        }

        /// <summary>
        /// Exits the screen before running the base cancel handling.
        /// </summary>
        protected override void OnCancel()
        {
            ExitScreen();
            base.OnCancel();
        }

        /// <summary>
        /// In game, arrow clicks step selectedBlockTypeIndex through the valid entries. After that,
        /// a Back button release or a click on the back area closes the screen, and base input
        /// handling runs last in every case.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (inGame)
            {
                // The entry count is the number of special block types, plus one for the lock
                // entry when the level can have locks. With zero entries the arrows are ignored.
                int nrOfSpecialBlocks = LevelHelper.NrOfSpecialBlocks();

                if (GameSettings.lockMaxAmount > 0)
                {
                    nrOfSpecialBlocks++;
                }

                if (nrOfSpecialBlocks > 0)
                {
                    BlockTypeData blockTypeData = GameSettings.CurrentPuzzle.BlockTypeData;

                    if (input.NewClick && nextArrowSourceRectangle.Width > 0f)
                    {
                        Vector2 mp = input.ClickPosition;

                        // arrowLeftPosition is the arrow's center, so half the scaled tile size is
                        // subtracted to get the corner of the hit box. The box itself is the arrow
                        // tile's scaled size.
                        if (arrowLeftPosition.Length() > 0f && InputHelper.ClickedOnObject(mp, arrowLeftPosition - new Vector2(nextArrowSourceRectangle.Width * GameSettings.Global.Scale * 0.5f, nextArrowSourceRectangle.Height * GameSettings.Global.Scale * 0.5f), (int)(nextArrowSourceRectangle.Height * GameSettings.Global.Scale), (int)(nextArrowSourceRectangle.Width * GameSettings.Global.Scale)))
                        {
                            selectedBlockTypeIndex--;

                            // An index is valid if it is -1 while locks exist, or if it is a key
                            // of blockTypeData that is unlocked and special. For example, with no
                            // locks and stepping left from 0, the first decrement gives -1, which
                            // is invalid. The loop then goes to -2, wraps to MaxKeyValue and keeps
                            // decrementing until it reaches a valid key. The loop exits only on a
                            // valid index.
                            while ((selectedBlockTypeIndex == -1 && GameSettings.lockMaxAmount < 1) || (selectedBlockTypeIndex != -1 && (!blockTypeData.ContainsKey(selectedBlockTypeIndex) || !GameSettings.unlockedBlocks.Contains(selectedBlockTypeIndex) || !blockTypeData[selectedBlockTypeIndex].IsSpecial)))
                            {
                                selectedBlockTypeIndex--;

                                if (selectedBlockTypeIndex < -1)
                                {
                                    selectedBlockTypeIndex = blockTypeData.MaxKeyValue;
                                }
                            }
                        }
                        else if (arrowRightPosition.Length() > 0f && InputHelper.ClickedOnObject(mp, arrowRightPosition - new Vector2(nextArrowSourceRectangle.Width * GameSettings.Global.Scale * 0.5f, nextArrowSourceRectangle.Height * GameSettings.Global.Scale * 0.5f), (int)(nextArrowSourceRectangle.Height * GameSettings.Global.Scale), (int)(nextArrowSourceRectangle.Width * GameSettings.Global.Scale)))
                        {
                            selectedBlockTypeIndex++;

                            while ((selectedBlockTypeIndex == -1 && GameSettings.lockMaxAmount < 1) || (selectedBlockTypeIndex != -1 && (!blockTypeData.ContainsKey(selectedBlockTypeIndex) || !GameSettings.unlockedBlocks.Contains(selectedBlockTypeIndex) || !blockTypeData[selectedBlockTypeIndex].IsSpecial)))
                            {
                                selectedBlockTypeIndex++;

                                // Stepping right wraps past MaxKeyValue to -1, so in the cycle the
                                // lock entry sits between the highest and the lowest keys.
                                if (selectedBlockTypeIndex > blockTypeData.MaxKeyValue)
                                {
                                    selectedBlockTypeIndex = -1;
                                }
                            }
                        }
                    }
                }
            }

            // The back hit box starts 200 units left of the panel's right edge at the panel's top,
            // covers 170 by 60 units, and is scaled like the panel. For example, with backX 240, a
            // width of 800 and scale 1, the box begins at x 840.
            if (input.IsNewButtonRelease(Buttons.Back, GameSettings.Global.Host))
            {
                ExitScreen();
            }
            else if (input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, new Vector2((backX + backWidth - 200) * GameSettings.Global.Scale, backY * GameSettings.Global.Scale), (int)(170 * GameSettings.Global.Scale), (int)(60 * GameSettings.Global.Scale)))
            {
                ExitScreen();
            }

            base.HandleInput(input);
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            if (GameSettings.CurrentPuzzle != null && GameSettings.CurrentPuzzle.BlockTypeData != null)
            {
                // Advances the puzzle's block type animations each frame, because Draw reads
                // AnimAlpha from them for its fades. The null checks let the screen run when no
                // puzzle is loaded.
                GameSettings.CurrentPuzzle.BlockTypeData.Update(elapsedTime);
            }
        }

        /// <summary>
        /// Draws everything in one SpriteBatch pass that the final End closes. The supercharged
        /// overlay briefly switches the batch to additive blending and then back.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);

            float scale = GameSettings.Global.Scale;
            float zoom = GameSettings.Global.Zoom;
            float fontScale = 0.96f * scale;
            Vector2 origin = Vector2.Zero;

            ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);

            // Centers the panel in unscaled units. For example, a 1280-pixel-wide screen at scale
            // 1 with an 800-wide texture gives backX = (1280 - 800) * 0.5 = 240. The panel is
            // drawn at the screen center with its own center as origin, so backX * scale matches
            // its on-screen left edge.
            backX = (GameSettings.Global.screenResolution.X / scale - backTexture.Width) * 0.5f;
            backY = (GameSettings.Global.screenResolution.Y / scale - backTexture.Height) * 0.5f;

            backWidth = backTexture.Width;
            backHeight = backTexture.Height;

            //Draw background screen
            screenManager.SpriteBatch.Draw(backTexture, new Vector2(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y) * 0.5f, null, Color.White * TransitionAlpha, 0f, new Vector2(backTexture.Width, backTexture.Height) * 0.5f, scale, SpriteEffects.None, 0f);

            // Starts empty so the non-campaign branch can append one mode description for each
            // matching mode.
            string text = "";

            switch (page)
            {
                case 0:
                    messagePosition.X = GameSettings.Global.screenResolution.X * 0.22f + origin.X;
                    messagePosition.Y = GameSettings.Global.screenResolution.Y * 0.25f;
                    text = StringsBase.Get("helptext_completepuzzle");
                    ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, text, messagePosition, colorWhite * TransitionAlpha, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);

                    messagePosition.Y += 300 * zoom;
                    text = StringsBase.Get("helptext_pressforsolution");
                    ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, text, messagePosition, colorWhite * TransitionAlpha, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);

                    blockPosition.X = messagePosition.X + 90 * zoom;
                    blockPosition.Y = messagePosition.Y;
                    ScreenManager.SpriteBatch.Draw(helpButtonTexture, blockPosition, null, colorWhite * TransitionAlpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    break;

                case 1:
                    if (!GameSettings.Global.CampaignMode)
                    {
                        messagePosition.X = (backX + 64) * scale + origin.X;
                        messagePosition.Y = (backY + 90) * scale + origin.Y;

                        // Outside a game all three score-mode descriptions are concatenated into
                        // one string; in game only the current mode's text is added.
                        if (!inGame || GameSettings.gameMode == GameMode.Normal)
                        {
                            text = text + StringsBase.Get("helptext_scoremode_timeattack");
                        }

                        if (!inGame || GameSettings.gameMode == GameMode.LimitedMoves)
                        {
                            text = text + StringsBase.Get("helptext_scoremode_limitedmoves");
                        }
                        
                        if (!inGame || GameSettings.gameMode == GameMode.DirectHit)
                        {
                            text = text + StringsBase.Get("helptext_scoremode_directhit");
                        }

                        ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, text, messagePosition, colorWhite * TransitionAlpha, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);
                    }

                    if (GameSettings.Global.CampaignMode)
                    {
                        // This muted color is shared by the header and the vertical separator.
                        Color separatorColor = new Color(192, 178, 156) * TransitionAlpha;
                        float headerScale = 1.2f * scale;
                        float infoTextScale = 0.95f * scale;
                        float helpImgScale = 1f * scale;

                        messagePosition.X = (backX + 90) * scale + origin.X;
                        messagePosition.Y = (backY + 120) * scale + origin.Y;

                        if(headerText != null)
                            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, headerText, messagePosition, separatorColor, 0f, Vector2.Zero, headerScale, SpriteEffects.None, 0f);

                        // Moves down by the header's scaled height plus a 20-unit gap. This is
                        // skipped when headerText is null.
                        if (headerText != null)
                            messagePosition.Y += ScreenManager.Font.MeasureString(headerText).Y * headerScale + 20 * scale;
                        // The info text draws at the position left by the header step above, which
                        // is the header's own position when there is no header.
                        if (infoText != null)
                            ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, infoText, messagePosition, colorWhite * TransitionAlpha, 0f, Vector2.Zero, infoTextScale, SpriteEffects.None, 0f);

                        // Draws a vertical separator 3 by 320 scaled units. It sits 15% of the
                        // panel width right of the screen center and starts 120 scaled units below
                        // the panel top.
                        DrawingManager.DrawFilledRectangle(1f, new Rectangle((int)((GameSettings.Global.screenResolution.X * 0.5f) + (backWidth * 0.15f) * helpImgScale), (int)((GameSettings.Global.screenResolution.Y * 0.5f) - ((backHeight * 0.5f) - 120) * helpImgScale + origin.Y), (int)(helpImgScale * 3), (int)(helpImgScale * 320)), separatorColor, true, screenManager.SpriteBatch);

                        // Helpimgs
                        if (helpImgTexture != null && helpImgTexture.Length > 0 && helpImgTexture[0] != null)
                        {
                            // The first image goes 220 scaled units left of the panel's right edge
                            // and 140 below its top.
                            messagePosition.X = (GameSettings.Global.screenResolution.X * 0.5f) + ((backWidth * 0.5f) - 220) * helpImgScale + origin.X;
                            messagePosition.Y = (GameSettings.Global.screenResolution.Y * 0.5f) - ((backHeight * 0.5f) - 140) * helpImgScale + origin.Y;
                            screenManager.SpriteBatch.Draw(helpImgTexture[0], messagePosition, null, colorWhite * TransitionAlpha, 0f, Vector2.Zero, helpImgScale, SpriteEffects.None, 0f);
                        }

                        if (helpImgTexture != null && helpImgTexture.Length > 1 && helpImgTexture[1] != null)
                        {
                            // The second image, which only CollectColor provides, goes 120 scaled
                            // units right of the panel's left edge and 380 below its top.
                            messagePosition.X = (GameSettings.Global.screenResolution.X * 0.5f) - ((backWidth * 0.5f) - 120) * helpImgScale + origin.X;
                            messagePosition.Y = (GameSettings.Global.screenResolution.Y * 0.5f) - ((backHeight * 0.5f) - 380) * helpImgScale + origin.Y;
                            screenManager.SpriteBatch.Draw(helpImgTexture[1], messagePosition, null, colorWhite * TransitionAlpha, 0f, Vector2.Zero, helpImgScale, SpriteEffects.None, 0f);
                        }
                    }

                    if (inGame)
                    {
                        if (GameSettings.Global.CampaignMode)
                        {
                            // Campaign maps show a single block. It is the map's supercharged
                            // special block if one is set; otherwise it is block type 0 with a
                            // lock, when the map has locked blocks.
                            if (GameSettings.CurrentMap.specialBlock >= 0 || GameSettings.CurrentMap.lockedBlocks != null)
                            {
                                bool isSuperCharged = false;
                                bool isLockBlock = false;

                                Block.SuperChargedBlockTypeEnum sct = Block.SuperChargedBlockTypeEnum.none;
                                string blockDescription = "";
                                int blockIndex = 0;

                                if (GameSettings.CurrentMap.specialBlock >= 0)
                                {
                                    // specialBlock serves as the supercharged enum value, the
                                    // description key suffix and the block type key. For example,
                                    // 3 reads the string helptext_superchargedblockhelp_3 and
                                    // block type 3.
                                    sct = (Block.SuperChargedBlockTypeEnum)GameSettings.CurrentMap.specialBlock;
                                    blockDescription = StringsBase.Get("helptext_superchargedblockhelp_" + (int)sct);
                                    isSuperCharged = true;
                                    blockIndex = GameSettings.CurrentMap.specialBlock;
                                }
                                else if (GameSettings.CurrentMap.lockedBlocks != null)
                                {
                                    blockDescription = StringsBase.Get("levelup_lock1");
                                    blockIndex = 0;
                                    isLockBlock = true;
                                }

                                BlockType blockType = GameSettings.CurrentPuzzle.BlockTypeData[blockIndex];
                                Pattern blockPattern = LevelHelper.GetBlockPattern(blockIndex);
                                float descriptionFontScale = 0.55f * fontScale;
                                messagePosition.X = (backX + 95) * scale + origin.X;
                                messagePosition.Y = (backY + backHeight - 330) * scale + origin.Y;
                                // Adds one bold line height so the description lands where the
                                // non-campaign view puts its info text under a header.
                                messagePosition.Y += TeakGame.screenManager.FontBold.MeasureString("I").Y * descriptionFontScale;
                                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, blockDescription, messagePosition, colorWhite * TransitionAlpha, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);

                                Texture2D blockTexture = GameSettings.CurrentPuzzle.Texture;
                                // Only cell [1][1] of the block's pattern is drawn. It is placed
                                // one 0.7-scaled tile right and down from the pattern origin that
                                // the non-campaign view uses.
                                int y = 1;
                                int x = 1;
                                {
                                    messagePosition.X = (backX + backWidth - 290) * scale + origin.X + x * (GameSettings.CurrentPuzzle.TileSize.X * scale * 0.7f);
                                    messagePosition.Y = (backY + backHeight - 320) * scale + origin.Y + y * (GameSettings.CurrentPuzzle.TileSize.Y * scale * 0.7f);
                                    float scaleForPattern = scale * 0.7f;

                                    if (blockPattern.pattern[x][y] > -1)
                                    {
                                        ScreenManager.SpriteBatch.Draw(blockTexture, messagePosition, blockType.SourceRectangle, colorWhite * TransitionAlpha, 0f, Vector2.Zero, scale * 0.7f, SpriteEffects.None, 0);

                                        if (isLockBlock)
                                        {
                                            ScreenManager.SpriteBatch.Draw(GameSettings.ObjectMaterial.Texture, messagePosition, lockTexture, colorWhite * TransitionAlpha, 0f, Vector2.Zero, scale * 0.7f, SpriteEffects.None, 0);
                                        }
                                        else if (isSuperCharged)
                                        {
                                            Color color = Color.White;
                                            if (sct == Block.SuperChargedBlockTypeEnum.color)
                                            {
                                                color = RemovedBlocks.ColorForBlockType(GameSettings.CurrentMap.specialBlock);
                                            }

                                            // The overlay needs additive blending, so the batch is
                                            // ended and restarted in immediate additive mode. It
                                            // is then restored to deferred alpha blending so that
                                            // the End at the bottom has an open batch to close.
                                            screenManager.SpriteBatch.End();
                                            screenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, null, null, null, null);

                                            // The supercharged tile index table is read at the
                                            // enum value minus one.
                                            Rectangle srcRect = GameSettings.ObjectMaterial.Tiles[Block.SuperChargedBlockTileIndex[(int)sct - 1]].SourceRectangle;

                                            Vector2 pos = messagePosition;
                                            // Centers the overlay on the tile. For example, a
                                            // 64-unit tile with a 48-unit overlay at pattern scale
                                            // 0.7 shifts it (64 - 48) * 0.7 * 0.5 = 5.6 pixels.
                                            pos.X += ((GameSettings.tileSize.X - srcRect.Width) * scaleForPattern) * 0.5f;
                                            pos.Y += ((GameSettings.tileSize.Y - srcRect.Height) * scaleForPattern) * 0.5f;

                                            ScreenManager.SpriteBatch.Draw(GameSettings.ObjectMaterial.Texture, pos, srcRect, color * TransitionAlpha, 0f, Vector2.Zero, scaleForPattern, SpriteEffects.None, 0);
                                            screenManager.SpriteBatch.End();
                                            screenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            int nrOfSpecialBlocks = LevelHelper.NrOfSpecialBlocks();

                            if (GameSettings.lockMaxAmount > 0)
                            {
                                nrOfSpecialBlocks++;
                            }

                            // Arrows appear only for pointer input and only when there is more
                            // than one entry to step between. Their positions are stored for
                            // HandleInput's hit tests.
                            if (!GameSettings.Global.isXbox && !GameSettings.Global.useGamePad && nrOfSpecialBlocks > 1)
                            {
                                arrowLeftPosition = new Vector2((backX + 80) * scale + origin.X, (backY + backHeight - 120) * scale + origin.Y);
                                ScreenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, arrowLeftPosition, nextArrowSourceRectangle, Color.White * 1 * TransitionAlpha, 0f, new Vector2(nextArrowSourceRectangle.Width, nextArrowSourceRectangle.Height) * 0.5f, scale, SpriteEffects.FlipHorizontally, 0f);

                                // The right arrow shares the left arrow's height and is drawn
                                // unflipped near the panel's right edge.
                                arrowRightPosition = arrowLeftPosition;
                                arrowRightPosition.X = (backX + backWidth - 80) * scale + origin.X;
                                ScreenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, arrowRightPosition, nextArrowSourceRectangle, Color.White * 1 * TransitionAlpha, 0f, new Vector2(nextArrowSourceRectangle.Width, nextArrowSourceRectangle.Height) * 0.5f, scale, SpriteEffects.None, 0f);
                            }

                            BlockTypeData blockTypeData = GameSettings.CurrentPuzzle.BlockTypeData;

                            if (nrOfSpecialBlocks > 0)
                            {
                                // If the current index is not a usable entry, for example when the
                                // initial 0 is not a special block type, it is moved forward with
                                // the same wrap and test that the right arrow uses.
                                if ((selectedBlockTypeIndex == -1 && GameSettings.lockMaxAmount < 1) || (selectedBlockTypeIndex != -1 && (!blockTypeData.ContainsKey(selectedBlockTypeIndex) || !blockTypeData[selectedBlockTypeIndex].IsSpecial)))
                                {
                                    while ((selectedBlockTypeIndex == -1 && GameSettings.lockMaxAmount < 1) || (selectedBlockTypeIndex != -1 && (!blockTypeData.ContainsKey(selectedBlockTypeIndex) || !GameSettings.unlockedBlocks.Contains(selectedBlockTypeIndex) || !blockTypeData[selectedBlockTypeIndex].IsSpecial)))
                                    {
                                        selectedBlockTypeIndex++;

                                        if (selectedBlockTypeIndex > blockTypeData.MaxKeyValue)
                                        {
                                            selectedBlockTypeIndex = -1;
                                        }
                                    }
                                }
                            }
                            
                            if (nrOfSpecialBlocks > 0)
                            {
                                List<Pattern> specialBlockPatterns = Blocks.patterns;

                                // This local hides the headerText field, so the campaign header
                                // loaded in Load is left untouched.
                                string headerText;
                                string infoStr = "";
                                BlockType blockType = null;

                                // -1 selects the lock entry with its fixed strings; any other
                                // index uses the block type's own header and info text.
                                if (selectedBlockTypeIndex == -1)
                                {
                                    headerText = StringsBase.Get("levelup_lock_head");
                                    infoStr = StringsBase.Get("levelup_lock1");
                                }
                                else
                                {
                                    blockType =  blockTypeData[selectedBlockTypeIndex];
                                    headerText = blockType.HeaderText;
                                    infoStr = blockType.InfoText;
                                }

                                float descriptionFontScale = 0.55f * fontScale;
                                messagePosition.X = (backX + 95) * scale + origin.X;
                                messagePosition.Y = (backY + backHeight - 330) * scale + origin.Y;
                                ScreenManager.SpriteBatch.DrawString(TeakGame.screenManager.FontBold, headerText, messagePosition, colorWhite * TransitionAlpha, 0f, Vector2.Zero, descriptionFontScale, SpriteEffects.None, 0f);

                                // The info text starts just below the header's measured bold
                                // height, which is taken at the same reduced scale.
                                messagePosition.Y += TeakGame.screenManager.FontBold.MeasureString(headerText).Y * descriptionFontScale;
                                ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, infoStr, messagePosition, colorWhite * TransitionAlpha, 0f, Vector2.Zero, fontScale, SpriteEffects.None, 0f);

                                Pattern pattern;
                                int numLocks = 0;
                                // The lock entry uses the lock pattern with one lock overlay.
                                // Block types draw no locks and use the shared pattern when
                                // PatternIndex is set, or a pattern built by LevelHelper
                                // otherwise.
                                if (selectedBlockTypeIndex == -1)
                                {
                                    pattern = lockPattern;
                                    numLocks = 1;
                                }
                                else
                                {
                                    if (blockType.PatternIndex >= 0)
                                    {
                                        pattern = specialBlockPatterns[blockType.PatternIndex];
                                    }
                                    else
                                    {
                                        pattern = LevelHelper.GetBlockPattern(selectedBlockTypeIndex);
                                    }
                                }

                                Texture2D blockTexture = GameSettings.CurrentPuzzle.Texture;
                                int currentNumLocks = 0;

                                // The pattern is indexed [x][y], column first. Cells are spaced
                                // 0.7 scaled tile sizes apart from an origin near the panel's
                                // lower right.
                                for (int x = 0; x < pattern.pattern.Length; ++x)
                                {
                                    messagePosition.X = (backX + backWidth - 290) * scale + origin.X + x * (GameSettings.CurrentPuzzle.TileSize.X * scale * 0.7f);
                                    for (int y = 0; y < pattern.pattern[x].Length; ++y)
                                    {
                                        messagePosition.Y = (backY + backHeight - 320) * scale + origin.Y + y * (GameSettings.CurrentPuzzle.TileSize.Y * scale * 0.7f);
                                        int blockTypeIndex = pattern.pattern[x][y];
                                        // Cells holding -2 are drawn as block type 0; cells
                                        // holding any other negative value stay empty.
                                        if (blockTypeIndex == -2)
                                        {
                                            blockTypeIndex = 0;
                                        }

                                        if (blockTypeIndex > -1)
                                        {
                                            BlockType btype = blockTypeData[blockTypeIndex];

                                            // While an animated fading type is below full alpha,
                                            // its fade frame is drawn underneath and its main
                                            // frame over it at AnimAlpha. The two cross-fade as
                                            // Update advances the animation.
                                            if (btype.isAnimated && btype.useAnimFade && btype.AnimAlpha < 1f)
                                            {
                                                ScreenManager.SpriteBatch.Draw(blockTexture, messagePosition, btype.SourceRectangle_fade, colorWhite * TransitionAlpha, 0f, Vector2.Zero, scale * 0.7f, SpriteEffects.None, 0);
                                                ScreenManager.SpriteBatch.Draw(blockTexture, messagePosition, btype.SourceRectangle, colorWhite * btype.AnimAlpha * TransitionAlpha, 0f, Vector2.Zero, scale * 0.7f, SpriteEffects.None, 0);
                                            }
                                            else
                                            {
                                                ScreenManager.SpriteBatch.Draw(blockTexture, messagePosition, btype.SourceRectangle, colorWhite * TransitionAlpha, 0f, Vector2.Zero, scale * 0.7f, SpriteEffects.None, 0);
                                            }

                                            // At most numLocks locks are placed. Row 0 is skipped
                                            // unless there are four or more locks, and column 0 is
                                            // skipped when there is exactly one. With the lock
                                            // pattern's single lock, the lock goes on the first
                                            // filled cell with x and y of at least 1, scanning
                                            // column by column.
                                            if (currentNumLocks < numLocks)
                                            {
                                                if ((y != 0) || (numLocks >= 4))
                                                {
                                                    if ((x != 0) || (numLocks != 1))
                                                    {
                                                        ScreenManager.SpriteBatch.Draw(GameSettings.ObjectMaterial.Texture, messagePosition, lockTexture, colorWhite * TransitionAlpha, 0f, Vector2.Zero, scale * 0.7f, SpriteEffects.None, 0);
                                                        currentNumLocks++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Page 2 draws nothing beyond the background.
                case 2:
                    break;
            }

            // Closes the batch, including the deferred batch that was restarted after a
            // supercharged overlay.
            ScreenManager.SpriteBatch.End();
        }
    }
}
