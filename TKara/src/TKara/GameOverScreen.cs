/*
 * Shows a popup panel over the finished puzzle with a header, an optional new-highscore line, four
 * stats, a match count for each block type, and two buttons. The constructor reads the final
 * values in GameSettings once. It finds the matching challenge in the player's turn list, decides
 * whether to queue a score-share popup, and grants achievements. Update runs a three-stage
 * open/close animation that Draw renders, and Draw records the button positions that HandleInput
 * hit-tests. The right button or Back raises continueEvent; the left button raises retryEvent, or
 * in multiplayer without a retry handler offers to add the opponent as a friend.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using FloodedRenderEngine.Helpers;
using SharedClasses;


namespace TKara
{
    class GameOverScreen : GameScreen, IDisposable
    {
        #region Fields
        /// <summary>
        /// Created in BackgroundLoad and owns every texture loaded in Load, so unloading it leaves
        /// those texture fields unusable.
        /// </summary>
        ThreadSafeContentManager content;
        
		Texture2D ico_ResetTexture;
		Texture2D ico_PlayTexture;
        
        
        /// <summary>
        /// Source rectangle of the favourite icon inside the battle menu sheet; set only when
        /// multiplayer_ID &gt; 0 and that sheet exists, otherwise it stays an empty rectangle.
        /// </summary>
        Rectangle ico_FavOn_srcRec;
        /// <summary>
        /// Three states: -1 means not yet checked, 0 means the opponent is not a friend and the
        /// favour button is offered, and 1 means already a friend or just added. Draw moves -1 to 0
        /// or 1, and HandleInput moves 0 to 1.
        /// </summary>
        int opponent_isfav = -1;
        /// <summary>
        /// The entry of Challenges_MyTurn whose challengeID equals multiplayer_ID; stays null
        /// outside multiplayer, with challenges off, or when no entry matches.
        /// </summary>
        SolneRix.MinetixGamesServiceReference.ChallengeData challengeData = null;

        Texture2D btnTexture;

        /// <summary>
        /// Top-left screen corners of the two buttons, written by Draw and read by HandleInput, so
        /// clicks are tested against the layout of the last drawn frame.
        /// </summary>
        Vector2 retryBtnPosition = Vector2.Zero;
        Vector2 continueBtnPosition = Vector2.Zero;
        /// <summary>
        /// Scratch vectors reused by Draw for every text item and block icon; their values carry no
        /// meaning between frames.
        /// </summary>
        Vector2 textPosition = Vector2.Zero;
        Vector2 textOrigin = Vector2.Zero;
        Vector2 blockPosition = Vector2.Zero;

        Texture2D border_leftrightTexture;
        Texture2D border_topbotTexture;
        /// <summary>
        /// borderBackAnim1 (0 to 1) widens the top and bottom borders outward from the centre.
        /// borderBackAnim2 (0 to 1) grows the side borders and the black fill. Both rise at 2 per
        /// second while opening and fall at 4 per second while closing.
        /// </summary>
        float borderBackAnim1;
        float borderBackAnim2;

        /// <summary>
        /// Alpha from 0 to 1 applied to all text, icons and buttons; it rises only after
        /// borderBackAnim2 reaches 1 and is the first value to fall on close.
        /// </summary>
        float contentAlphaTime;
        /// <summary>
        /// Seconds accumulated by Update and reset in Load; drives the two looping sweeps drawn at
        /// the end of Draw.
        /// </summary>
        float backAnimTime;
        Texture2D backanimTexture;

        /// <summary>
        /// Starts false and is set true only at the end of Load, so input is ignored until textures
        /// exist. A button press clears it, which blocks further presses and starts the closing
        /// sequence in Update.
        /// </summary>
        bool transitioningOn;

        Color colorWhite = Color.White;

        #endregion

        #region Events

        /// <summary>
        /// Having a retryEvent subscriber also changes the left button: with one it is a retry
        /// button, without one it can become the favour-opponent button in multiplayer.
        /// </summary>
        public event EventHandler<EventArgs> retryEvent;
        public event EventHandler<EventArgs> continueEvent;

        #endregion

        #region Initialization

        /// <summary>
        /// Must be constructed after a game ends, because every decision here reads the final
        /// score, mode and match counts from GameSettings at construction time.
        /// </summary>
        public GameOverScreen()
        {
            // Linear scan of the player's pending challenges that stops at the first entry with
            // the current multiplayer_ID.
            if (GameSettings.multiplayer_ID > 0 && GameSettings.Global.GlobalServicesManager.UseChallenges)
            {
                for (int o = 0; o < GameSettings.Global.GlobalServicesManager.Challenges_MyTurn.Length; o++)
                {
                    if (GameSettings.Global.GlobalServicesManager.Challenges_MyTurn[o].challengeID == GameSettings.multiplayer_ID)
                    {
                        challengeData = GameSettings.Global.GlobalServicesManager.Challenges_MyTurn[o];
                        break;
                    }
                }
            }


            share_addShareScreen = false;
            // A share prompt is only considered for non-puzzle modes with a score above 1000, a
            // score-based win condition, and no daily challenge running.
            if (GameSettings.gameMode != GameMode.Puzzle && GameSettings.score>1000 && GameSettings.winCondition==WinConditions.Score && GameSettings.Global.DailyChallangeData==null)
            {
                int score = GameSettings.score;
                int gamemode=(int)GameSettings.gameMode;

                //get highest score of all friends
                int highestFriendScore = 0;
                // The shared-score table of Social_pointscollected, keyed by game mode, is used as
                // the friends' score table. If it is missing or has no entry for this mode, the
                // friend best stays 0.
                if (GameSettings.Global.Social_pointscollected[(int)GameSettings.SharedItem.SocialPointsType.sharescoreonmywall] != null)
                {
                    if (GameSettings.Global.Social_pointscollected[(int)GameSettings.SharedItem.SocialPointsType.sharescoreonmywall].ContainsKey(gamemode))
                    {
                        List<GameSettings.SharedItem> list = GameSettings.Global.Social_pointscollected[(int)GameSettings.SharedItem.SocialPointsType.sharescoreonmywall][gamemode];
                        for (int o = 0; o < list.Count; o++)
                            if (list[o].Value_int > highestFriendScore) highestFriendScore = list[o].Value_int;
                    }

                }

                //get highest local-score
                int highestLocalScore = 0;
                // LocalScores is indexed by the game-mode number; if the array has no slot for
                // this mode the local best stays 0.
                if (GameSettings.Global.LocalScores.Length > gamemode)
                {
                    List<SharedClasses.ScoreboardEntry> gamemodelocalscores = GameSettings.Global.LocalScores[gamemode];
                    for (int o = 0; o < gamemodelocalscores.Count; o++)
                        if (gamemodelocalscores[o].score_raw > highestLocalScore) highestLocalScore = gamemodelocalscores[o].score_raw;

                }




                // Both bests must be strictly lower than the score. Example: score 1500, friend
                // best 1400, local best 1500 gives no prompt, because 1500 < 1500 is false.
                if (highestFriendScore < GameSettings.score && highestLocalScore < GameSettings.score)
                {
                    // The share popup is only recorded here; the first Update adds it to the
                    // screen manager.
                    share_addShareScreen = true;
                    share_score = score;
                    share_gamemode = gamemode;
                }
            }


            // Achievement checks look up fixed BlockTypeData keys, then use that block's Type as
            // an index into blockTypeMatches, guarded by the Count check. Each achievement is
            // added at most once because HasAchievement is tested first.
            if (GameSettings.gameMode == GameMode.LimitedMoves)
            {
                if (!ScreenManager.AchievementManager.HasAchievement(AchievementType.Crosser))
                {
                    BlockType blockType = GameSettings.CurrentPuzzle.BlockTypeData[7];
                    if (GameSettings.blockTypeMatches.Count > blockType.Type && GameSettings.blockTypeMatches[blockType.Type] >= 10)
                        ScreenManager.AchievementManager.Add(AchievementType.Crosser);
                }

                if (!ScreenManager.AchievementManager.HasAchievement(AchievementType.Survivor))
                {
                    BlockType blockType = GameSettings.CurrentPuzzle.BlockTypeData[16];
                    if (GameSettings.blockTypeMatches.Count > blockType.Type && GameSettings.blockTypeMatches[blockType.Type] >= 1)
                        ScreenManager.AchievementManager.Add(AchievementType.Survivor);
                }
            }

            if (GameSettings.gameMode == GameMode.Normal){
                if (!ScreenManager.AchievementManager.HasAchievement(AchievementType.Squared))
                {
                    BlockType blockType = GameSettings.CurrentPuzzle.BlockTypeData[8];
                    if (GameSettings.blockTypeMatches.Count > blockType.Type && GameSettings.blockTypeMatches[blockType.Type] >= 10)
                        ScreenManager.AchievementManager.Add(AchievementType.Squared);
                }
            }


            // Half-second transitions in both directions; only tap gestures are enabled for this
            // screen.
            IsPopup = true;
            TransitionOffTime = 0.5f;
            TransitionOnTime = 0.5f;
            EnabledGestures = GestureType.Tap;
        }

        /// <summary>
        /// Loading goes through Run_BackgroundLoad; BackgroundLoad below creates the content
        /// manager, loads the textures and then calls the base implementation.
        /// </summary>
        public override void LoadContent()
        {
            Run_BackgroundLoad();
        }

        protected override void BackgroundLoad()
        {
            content = new ThreadSafeContentManager(ScreenManager.Game.Services, "Content");
            Load(content);
            base.BackgroundLoad();
        }

        /// <summary>
        /// Resets all animation values to 0, so every load reopens the panel from fully collapsed.
        /// </summary>
        private void Load(ContentManager _content)
        {

            border_leftrightTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_border_leftright");
            border_topbotTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_border_topbot");
            borderBackAnim1 = 0;
            borderBackAnim2 = 0;
            contentAlphaTime = 0;
            backanimTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_backanim");
            backAnimTime = 0;

            ico_ResetTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_icoretry");

        

            // The favourite icon only comes from the shared battle menu sheet; without that sheet
            // ico_FavOn_srcRec stays empty, and Draw skips the favour label.
            if (GameSettings.multiplayer_ID > 0)
            {
                if (SharedClasses.BattleScreenBase.BattleMenuMaterial != null)
                {
                    ico_FavOn_srcRec = SharedClasses.BattleScreenBase.BattleMenuMaterial.GetTileByName("ico_favbtn_on").SourceRectangle;
                }
            }


            ico_PlayTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_icocontinue");

            btnTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/menuMode_NormBtn");
           
            // Set last so input handling and the opening animation start only once every texture
            // above is loaded.
            transitioningOn = true;
            base.LoadContent();
        }

        /// <summary>
        /// Unloads and disposes the content manager. UnloadContent unloads but does not dispose;
        /// both null the field and test it first, so calling both in either order unloads only
        /// once.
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
        /// Drops the texture references and unloads their content manager. Draw must not run
        /// afterwards, since it reads these textures without null checks.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
            btnTexture = null;
            ico_ResetTexture = null;

            ico_PlayTexture = null;
            border_leftrightTexture = null;
            border_topbotTexture = null;

            if (content != null) { content.Unload(); content = null; }
            for (int i = 0; i < 3; i++)
                GC.Collect();
        }

        #endregion 

        #region Handle Input

 
        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
            // Input counts only in the open state, so at most one button action happens per
            // screen, except the favour button, which leaves the screen open.
            if (transitioningOn)
            {
                // The Back button is tested separately in the continue branch.
                if (input.NewClick)
                {
                    // The hit area is the button texture size times Scale, placed at the position
                    // recorded by the last Draw.
                    if (SharedClasses.InputHelper.ClickedOnObject(input.ClickPosition, retryBtnPosition, (int)(btnTexture.Width * GameSettings.Global.Scale), (int)(btnTexture.Height * GameSettings.Global.Scale)))
                    {
                        // With a retry handler the click raises it and starts closing the screen.
                        if (retryEvent != null)
                        {
                            
                            if (retryEvent != null)
                                retryEvent(this, EventArgs.Empty);
                            transitioningOn = false;
                            return;
                        }else{
                            // Without a retry handler the left button is the favour-opponent
                            // button. It acts only after Draw has found the opponent missing from
                            // the friend list (opponent_isfav 0) and a challenge was found.
                            if (GameSettings.multiplayer_ID > 0 && opponent_isfav == 0 &&  challengeData!=null)
                            {
                                int opponentUID = challengeData.challengerUserID;
                                if (opponentUID > 0)
                                {
                                    SharedClasses.ServiceManagerBase.OnlineFriend? friend = GameSettings.Global.ServiceManager.GetFriend(opponentUID);

                                    // The opponent is added only if still absent from the friend
                                    // list. Marking opponent_isfav as 1 removes the favour button
                                    // on the next Draw; the screen stays open.
                                    if (friend == null)
                                    {
                                        string opponentName = challengeData.challangerName;
                                        GameSettings.Global.GlobalServicesManager.GlobalServices_AddFriend(opponentUID.ToString(), opponentName, SolneRix.MinetixGamesServiceReference.UserServiceEnum.GooglePlayGames);

                                        opponent_isfav = 1;
                                        return;
                                    }
                                }
                            }
                        }

                    }
                    else if (SharedClasses.InputHelper.ClickedOnObject(input.ClickPosition, continueBtnPosition, (int)(btnTexture.Width * GameSettings.Global.Scale), (int)(btnTexture.Height * GameSettings.Global.Scale)) || input.IsNewButtonRelease(Buttons.Back, GameSettings.Global.Host))
                    {
                        // Covers a click on the continue button or a Back release. transitioningOn
                        // is cleared even with no subscriber, so the screen still closes.
                        if (continueEvent != null)
                        {
                            continueEvent(this, EventArgs.Empty);
                            
                        }
                        transitioningOn = false;
                    }
                }

            }
        }

        #endregion

        #region Update and Draw

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

           

            // One-shot: the flag is cleared before the share screen is added, so it is added at
            // most once.
            if (share_addShareScreen)
            {
               
                share_addShareScreen = false;

                ScreenManager.AddScreen(new ScoreAttack_ShareScoreMsg(share_score, share_gamemode));
            }



            // The sweep clock advances every frame, whether opening or closing.
            backAnimTime += elapsedTime;

            // Opening runs in three stages at 2 per second, each about 0.5 s: top/bottom borders,
            // then side borders and fill, then content alpha. Example: a 0.016 s frame adds 0.032
            // to the active stage.
            if (transitioningOn)
            {
                if (borderBackAnim1 < 1)
                    borderBackAnim1 = Math.Min(1, borderBackAnim1 + elapsedTime * 2);
                else
                {
                    borderBackAnim2 = Math.Min(1, borderBackAnim2 + elapsedTime * 2);
                    if (borderBackAnim2 == 1)
                    {
                        contentAlphaTime = Math.Min(1, contentAlphaTime + elapsedTime * 2);
                    }
                }
            }else{
                // Closing reverses the order at 4 per second: content fades in about 0.25 s, then
                // the sides shrink, then the top/bottom borders, about 0.75 s in all.
                if (contentAlphaTime > 0)
                    contentAlphaTime = Math.Max(0, contentAlphaTime - elapsedTime * 4);
                else{

                    if (borderBackAnim2 > 0)
                        borderBackAnim2 = Math.Max(0, borderBackAnim2 - elapsedTime * 4);
                    else
                        borderBackAnim1 = Math.Max(0, borderBackAnim1 - elapsedTime * 4);
                }
            }
            // The screen exits only once fully collapsed after a button press; the IsExiting test
            // keeps ExitScreen from being called again on later frames.
            if (!transitioningOn && borderBackAnim1==0 && !IsExiting)
                ExitScreen();
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
            // The whole frame is skipped while the puzzle texture is missing or disposed, because
            // the block icons below draw from it. The skip comes before Begin, so Begin and End
            // stay paired.
            if (GameSettings.CurrentPuzzle.Texture == null || GameSettings.CurrentPuzzle.Texture.IsDisposed)
                return;

            this.ScreenManager.SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null);

     
            float statscale = 0.9f * GameSettings.Global.Scale;
            float textscale = 0.5f * GameSettings.Global.Scale;

            // The button, header and value colours are multiplied by contentAlphaTime so all text
            // fades together with the content.
            Color btnWriteColor = new Color(142, 127, 92) * contentAlphaTime;
            Color headerColor = new Color(232, 210, 86) * contentAlphaTime;
            Color valueColor = new Color(208, 200, 152) * contentAlphaTime;







            // basex and basey are the panel's top-left in unzoomed units. The panel is centred on
            // the puzzle grid, shifted by the gameplay transition offset divided by Zoom, and
            // drawing multiplies by Zoom. Example: 8 columns of 64 and a 400-wide border give
            // basex = PuzzlePosition.X + 56. w is the top border width; h is the side border
            // height plus two top/bottom strips.
            float basex = GameSettings.PuzzlePosition.X + ((float)GameSettings.nrOfBlocks.X * GameSettings.tileSize.X - (float)border_topbotTexture.Width) * 0.5f + GameplayScreen.transitionXOffset/GameSettings.Global.Zoom;
            float basey = GameSettings.PuzzlePosition.Y + ((float)GameSettings.nrOfBlocks.Y * GameSettings.tileSize.Y - (float)border_leftrightTexture.Height) * 0.5f - (float)border_topbotTexture.Height + GameplayScreen.transitionYOffset / GameSettings.Global.Zoom;
            float w = (float)border_topbotTexture.Width;
            float h = (float)border_leftrightTexture.Height + (float)border_topbotTexture.Height * 2;

            // While the sides are still growing, two black rectangles at 0.85 times
            // borderBackAnim2 opacity grow from the top and bottom edges toward the middle. Each
            // is half the panel height times borderBackAnim2.
            if (borderBackAnim2 < 1)
            {
                //draw balck background of screen, including border

                FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(0, new Rectangle((int)(basex*GameSettings.Global.Zoom), (int)((basey)*GameSettings.Global.Zoom), (int)((w)*GameSettings.Global.Zoom), (int)(0.5f * h * borderBackAnim2 * GameSettings.Global.Zoom)), (Color.Black * borderBackAnim2 * 0.85f), true, this.screenManager.SpriteBatch);
                FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(0, new Rectangle((int)(basex * GameSettings.Global.Zoom), (int)((basey + h/2.0f + h/2.0f*(1-borderBackAnim2)) * GameSettings.Global.Zoom), (int)((w) * GameSettings.Global.Zoom), (int)(0.5f * h * borderBackAnim2 * GameSettings.Global.Zoom)), (Color.Black * borderBackAnim2 * 0.85f), true, this.screenManager.SpriteBatch);
                //draw border left right
                Vector2 position = new Vector2((basex + 0) * GameSettings.Global.Zoom, (basey + border_topbotTexture.Height) * GameSettings.Global.Zoom);
                // The upper side piece shows the top borderBackAnim2 fraction of the texture's
                // upper half. The lower piece takes its source from the bottom of the texture and
                // is placed so it stays attached to the bottom edge. Example: height 400 and anim
                // 0.5 give source rows 0–100 at the top and rows 300–400 placed 300 lower.
                Rectangle sourceRectangle = new Rectangle(0, 0, border_leftrightTexture.Width, (int)(border_leftrightTexture.Height * 0.5f * borderBackAnim2));
                this.ScreenManager.SpriteBatch.Draw(border_leftrightTexture, position, sourceRectangle, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
                // The right side is the same texture flipped horizontally and placed so its right
                // edge meets the panel's right edge.
                position.X += (w - (float)border_leftrightTexture.Width) * GameSettings.Global.Zoom;
                this.ScreenManager.SpriteBatch.Draw(border_leftrightTexture, position, sourceRectangle, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipHorizontally, 0);
                position = new Vector2((basex + 0) * GameSettings.Global.Zoom, (basey + border_topbotTexture.Height + border_leftrightTexture.Height * 0.5f + border_leftrightTexture.Height * 0.5f*(1-borderBackAnim2)) * GameSettings.Global.Zoom);
                sourceRectangle = new Rectangle(0, (int)(border_leftrightTexture.Height * 0.5f + border_leftrightTexture.Height * 0.5f * (1 - borderBackAnim2)), border_leftrightTexture.Width, (int)(border_leftrightTexture.Height * 0.5f * borderBackAnim2));
                this.ScreenManager.SpriteBatch.Draw(border_leftrightTexture, position, sourceRectangle, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
                position.X += (w - (float)border_leftrightTexture.Width) * GameSettings.Global.Zoom;
                this.ScreenManager.SpriteBatch.Draw(border_leftrightTexture, position, sourceRectangle, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipHorizontally, 0);


            }else{

                // Fully open: one black rectangle covers the whole panel and both side borders are
                // drawn uncropped.
                FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(0, new Rectangle((int)(basex * GameSettings.Global.Zoom), (int)((basey) * GameSettings.Global.Zoom), (int)((w) * GameSettings.Global.Zoom), (int)(1 * h  * GameSettings.Global.Zoom)), (Color.Black * 0.85f), true, this.screenManager.SpriteBatch);

                //draw border left right
                Vector2 position = new Vector2((basex + 0) * GameSettings.Global.Zoom, (basey + border_topbotTexture.Height) * GameSettings.Global.Zoom);
                this.ScreenManager.SpriteBatch.Draw(border_leftrightTexture, position, null, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
                position.X += (w - (float)border_leftrightTexture.Width) * GameSettings.Global.Zoom;
                this.ScreenManager.SpriteBatch.Draw(border_leftrightTexture, position, null, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipHorizontally, 0);

            }
            //draw border up down

            Vector2 position2 =  new Vector2((basex + w * 0.5f*(1-borderBackAnim1)) * GameSettings.Global.Zoom, (basey + 0) * GameSettings.Global.Zoom);
                // The source is a centred slice Width*borderBackAnim1 wide, drawn starting
                // w/2*(1-borderBackAnim1) from the left, so the strip grows outward from the
                // middle. Example: width 400 and anim 0.5 give source x 100–300 drawn at
                // basex+100.
                Rectangle sourceRectangle2 = new Rectangle((int)(border_topbotTexture.Width * 0.5f * (1 - borderBackAnim1)), 0, (int)(border_topbotTexture.Width * borderBackAnim1), border_topbotTexture.Height);

            this.ScreenManager.SpriteBatch.Draw(border_topbotTexture, position2, sourceRectangle2, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
            position2.Y += (h - border_topbotTexture.Height) * GameSettings.Global.Zoom;
            // The bottom strip is the same slice flipped vertically and moved down by h minus the
            // strip height.
            this.ScreenManager.SpriteBatch.Draw(border_topbotTexture, position2, sourceRectangle2, Color.White, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipVertically, 0);

            //Draw text
            textPosition.X = (basex + w * 0.5f) * GameSettings.Global.ZoomFullHD;
            // The header is centred horizontally on the panel and sits a fixed 70 units below the
            // panel top.
            textPosition.Y = (basey + 70) * GameSettings.Global.Scale;
            string s = "";
            // Running out of moves or lives shows the out-of-moves text; any other lose condition
            // shows the upper-cased time-up text.
            if (GameSettings.looseCondition == LooseConditions.Moves || GameSettings.looseCondition == LooseConditions.Lives)
            {
                s = StringsBase.Get("gameover_outofmoves");
            }
            else
            {
                s = StringsBase.Get("gameover_timeup").ToUpper();
            }
            textOrigin = ScreenManager.FontBold.MeasureString(s) * 0.5f;
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, s, textPosition, headerColor, 0, textOrigin, GameSettings.Global.Scale * 1.0f , SpriteEffects.None, 0);

            // Both branches advance Y by 60*Zoom, so the stats row stays at the same height
            // whether or not the highscore line is shown.
            if (GameSettings.stats.IsNewHighscore)
            {
                textPosition.Y += 30 * GameSettings.Global.Zoom;
                textPosition.Y += 30 * GameSettings.Global.Zoom;
                s = StringsBase.Get("gameover_newhighscore");
                textOrigin = ScreenManager.Font.MeasureString(s) * 0.5f;
                this.ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, s, textPosition, valueColor, 0, textOrigin, statscale, SpriteEffects.None, 0);
            }
            else
            {
                textPosition.Y += 30 * GameSettings.Global.Zoom;
                textPosition.Y += 30 * GameSettings.Global.Zoom;
            }


            //Draw stats

            textPosition.X = (basex + w / 8.0f) * GameSettings.Global.ZoomFullHD;
            // Four stat columns start w/8 from the left and step w/4 apart, centring them at 1/8,
            // 3/8, 5/8 and 7/8 of the panel width. Each column draws a header, then a value
            // 30*Zoom lower, then steps Y back up for the next column.
            textPosition.Y += 60 * GameSettings.Global.Zoom;
            s = StringsBase.Get("stat_score");
            textOrigin = ScreenManager.FontBold.MeasureString(s) * 0.5f;
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, s, textPosition, headerColor, 0, textOrigin, textscale, SpriteEffects.None, 0);
            textPosition.Y += 30 * GameSettings.Global.Zoom;
            s = GameSettings.score.ToString();
            textOrigin = ScreenManager.Font.MeasureString(s) * 0.5f;
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, s, textPosition, valueColor, 0, textOrigin, statscale, SpriteEffects.None, 0);

            textPosition.X += w /4 * GameSettings.Global.ZoomFullHD;
            textPosition.Y -= 30 * GameSettings.Global.Zoom;
            s = StringsBase.Get("stat_time");
            textOrigin = ScreenManager.FontBold.MeasureString(s) * 0.5f;
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, s, textPosition, headerColor, 0, textOrigin, textscale, SpriteEffects.None, 0);
            textPosition.Y += 30 * GameSettings.Global.Zoom;
            // elapsedPlayTime is read as seconds, and the first eight characters of the TimeSpan
            // string give hh:mm:ss. Example: 3725.4 s formats as 01:02:05.4000000 and is shown as
            // 01:02:05.
            TimeSpan t = TimeSpan.FromSeconds(GameSettings.elapsedPlayTime);
            s = t.ToString().Substring(0,8);
            textOrigin = ScreenManager.Font.MeasureString(s) * 0.5f;
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, s, textPosition, valueColor, 0, textOrigin, statscale, SpriteEffects.None, 0);

            textPosition.X += w / 4 * GameSettings.Global.ZoomFullHD;
            textPosition.Y -= 30 * GameSettings.Global.Zoom;
            s = StringsBase.Get("stat_level");
            textOrigin = ScreenManager.FontBold.MeasureString(s) * 0.5f;
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, s, textPosition, headerColor, 0, textOrigin, textscale, SpriteEffects.None, 0);
            textPosition.Y += 30 * GameSettings.Global.Zoom;
            string majorLevel = GameSettings.majorLevelString;
            string minorLevel = ".";
            // The minor level counts from 1 to MajorLevelUp within each major level. Example: with
            // MajorLevelUp 10, currentLevel 23 gives 1 + 22 % 10 = 3, shown as the major string
            // followed by .3.
            int minor = 1 + ((GameSettings.currentLevel - 1) % LevelHelper.MajorLevelUp);
            s = majorLevel + minorLevel + minor;
            textOrigin = ScreenManager.Font.MeasureString(s) * 0.5f;
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, s, textPosition, valueColor, 0, textOrigin, statscale, SpriteEffects.None, 0);

            textPosition.X += w /4 * GameSettings.Global.ZoomFullHD;
            textPosition.Y -= 30 * GameSettings.Global.Zoom;
            s = StringsBase.Get("stat_moves");
            textOrigin = ScreenManager.FontBold.MeasureString(s) * 0.5f;
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, s, textPosition, headerColor, 0, textOrigin, textscale, SpriteEffects.None, 0);
            textPosition.Y += 30 * GameSettings.Global.Zoom;
            // Zero moves is shown as two dashes instead of a number.
            if (GameSettings.moves == 0)
                s = "--";
            else
                s = GameSettings.moves.ToString();
            textOrigin = ScreenManager.Font.MeasureString(s) * 0.5f;
            this.ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, s, textPosition, valueColor, 0, textOrigin, statscale, SpriteEffects.None, 0);

            //Draw matches

            blockPosition.Y = (basey + w  * 0.35f) * GameSettings.Global.ZoomFullHD;
            // The match grid holds six icons per row, and textOrigin.X is zeroed so each count is
            // left-aligned beside its icon. Y steps down one row whenever i % 6 is 0, including
            // the first icon, so the first row sits one row below the starting Y.
            textOrigin.X = 0;
            float blockscale = 0.6f;
            int i = 0;
            foreach (BlockType bType in GameSettings.CurrentPuzzle.BlockTypeData.Values)
            {
                // The column comes from i % 6, with icons spaced 2.1 scaled tile widths apart at
                // 0.6 scale; the cast to int snaps X to whole pixels.
                blockPosition.X = (int)((basex + 30) * GameSettings.Global.ZoomFullHD + (float)GameSettings.CurrentPuzzle.TileSize.X * GameSettings.Global.Scale * blockscale*2.1f * (i%6));
                blockPosition.Y += (float)GameSettings.CurrentPuzzle.TileSize.Y * GameSettings.Global.Scale * blockscale*1.2f * Convert.ToInt32(i%6==0);
                this.ScreenManager.SpriteBatch.Draw(GameSettings.CurrentPuzzle.Texture, blockPosition, bType.SourceRectangle, colorWhite * contentAlphaTime , 0, Vector2.Zero, GameSettings.Global.Zoom * blockscale, SpriteEffects.None, 0);
                // Block types whose Type is beyond the recorded matches show 0.
                if (GameSettings.blockTypeMatches.Count > bType.Type)
                    s = GameSettings.blockTypeMatches[bType.Type].ToString();
                else
                    s = "0";
                textOrigin.Y = (int)(ScreenManager.Font.MeasureString(s).Y * 0.5f);
                textPosition.X = blockPosition.X + (float)GameSettings.CurrentPuzzle.TileSize.X * blockscale*1.2f * GameSettings.Global.Zoom;
                textPosition.Y = blockPosition.Y + (float)GameSettings.CurrentPuzzle.TileSize.Y * blockscale * 0.5f * GameSettings.Global.Zoom;
                this.ScreenManager.SpriteBatch.DrawString(ScreenManager.Font, s, textPosition, colorWhite * contentAlphaTime, 0, textOrigin, statscale*0.8f, SpriteEffects.None, 0);  
                i++;
            }


            // The left button is drawn when a retry handler exists, or in multiplayer while the
            // opponent is not known to be a friend (-1 or 0). With -1 only the empty button
            // background shows until the friend lookup below resolves.
            if (retryEvent != null || (GameSettings.multiplayer_ID > 0 && opponent_isfav < 1))
            {
                retryBtnPosition = new Vector2((basex + 6) * GameSettings.Global.Scale, (basey + h - (float)btnTexture.Height - 6) * GameSettings.Global.Scale);

                Vector2 basePosition_text = retryBtnPosition;
                this.ScreenManager.SpriteBatch.Draw(btnTexture, basePosition_text, null, Color.White * contentAlphaTime, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);


                basePosition_text.X = basePosition_text.X + (float)btnTexture.Width * 0.5f * GameSettings.Global.Scale;
                basePosition_text.Y = basePosition_text.Y + (float)btnTexture.Height * 0.5f * GameSettings.Global.Scale;
                if (retryEvent != null)
                {
                    string s2 = StringsBase.Get("com_retry");
                    this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, s2, basePosition_text, btnWriteColor, 0, ScreenManager.FontBold.MeasureString(s2) * 0.5f, 0.55f * GameSettings.Global.Scale, SpriteEffects.None, 0);
                    // The reset icon sits 14 pixels right of the button's left edge, vertically
                    // centred through its origin.
                    basePosition_text.X = basePosition_text.X + (float)-btnTexture.Width * 0.5f * GameSettings.Global.Scale + 14;
                    this.ScreenManager.SpriteBatch.Draw(ico_ResetTexture, basePosition_text, null, Color.White * contentAlphaTime, 0, new Vector2(0, (float)ico_ResetTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);
                }else{

                    // The friend lookup runs lazily here, only while the state is -1 and the
                    // challenge matches. If the challenger's ID is not positive the state stays -1
                    // and the check repeats every frame.
                    if (opponent_isfav == -1 && challengeData!=null && challengeData.challengeID == GameSettings.multiplayer_ID)
                    {

                        int opponentUID = challengeData.challengerUserID;
                        if (opponentUID > 0)
                        {
                            SharedClasses.ServiceManagerBase.OnlineFriend? friend = GameSettings.Global.ServiceManager.GetFriend(opponentUID);
                            if (friend != null)
                                opponent_isfav = 1;
                            else
                                opponent_isfav = 0;
                        }
                    }


                    // The favour label and icon need the battle menu sheet, the same condition
                    // under which Load filled ico_FavOn_srcRec.
                    if (opponent_isfav == 0 && SharedClasses.BattleScreenBase.BattleMenuMaterial != null)
                    {
                        //Draw text
                        string s2 = StringsBase.Get("battle_favoropponent");
                        this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, s2, basePosition_text, btnWriteColor, 0, ScreenManager.FontBold.MeasureString(s2) * 0.5f, 0.55f * GameSettings.Global.Scale, SpriteEffects.None, 0);
                        

                        basePosition_text.X = basePosition_text.X + (float)-btnTexture.Width * 0.5f * GameSettings.Global.Scale + 14;
                        this.ScreenManager.SpriteBatch.Draw(SharedClasses.BattleScreenBase.BattleMenuMaterial.Texture, basePosition_text, ico_FavOn_srcRec, Color.White * contentAlphaTime, 0, new Vector2(0, (float)ico_FavOn_srcRec.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);
                    }
                }
            }

            // The continue button is always drawn, anchored to the bottom-right corner with a
            // 6-unit inset.
            continueBtnPosition = new Vector2((basex  + w -btnTexture.Width-6) * GameSettings.Global.Scale, (basey + h - btnTexture.Height-6) * GameSettings.Global.Scale);
            Vector2 position_text = continueBtnPosition;

            this.ScreenManager.SpriteBatch.Draw(btnTexture, position_text, null, Color.White * contentAlphaTime, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);

            {
                //Draw text
                position_text.X = position_text.X + (float)btnTexture.Width * 0.5f * GameSettings.Global.Scale;
                position_text.Y = position_text.Y + (float)btnTexture.Height * 0.5f * GameSettings.Global.Scale;
                string s2 = StringsBase.Get("com_continue").ToUpper();
                this.ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, s2, position_text, btnWriteColor, 0, ScreenManager.FontBold.MeasureString(s2) * 0.5f, 0.55f * GameSettings.Global.Scale, SpriteEffects.None, 0);

                // The play icon's origin is its right edge, so the icon ends 14 pixels left of the
                // button's right edge.
                position_text.X = position_text.X + (float)btnTexture.Width * 0.5f * GameSettings.Global.Scale - 14;
                this.ScreenManager.SpriteBatch.Draw(ico_PlayTexture, position_text, null, Color.White * contentAlphaTime, 0, new Vector2((float)ico_PlayTexture.Width, (float)ico_PlayTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);

            }

            //draw backanim
            float tValue = (backAnimTime * 0.2f) % 1;
            // The sweep moves from 5% to 95% of the panel height once every 5 seconds (rate 0.2),
            // fading in over the first tenth and out over the last tenth of each cycle. Example:
            // tValue 0.95 gives fade 1 - 0.05*10 = 0.5.
            float fade = 1;
            if (tValue < 0.1f) fade = (tValue) * 10;
            if (tValue > 0.9f) fade = 1 - (tValue - 0.9f) * 10;

            this.ScreenManager.SpriteBatch.Draw(backanimTexture, new Vector2((basex + w * 0.5f) * GameSettings.Global.Scale, (basey + h * 0.05f + h * tValue * 0.9f) * GameSettings.Global.Scale), null, Color.White * fade * contentAlphaTime, 0, new Vector2((float)backanimTexture.Width *0.5f, (float)backanimTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);

            // A second sweep at rate 0.15 repeats every 6.67 seconds, so the two drift apart
            // instead of overlapping.
            tValue = (backAnimTime * 0.15f) % 1;
            fade = 1;
            if (tValue < 0.1f) fade = (tValue) * 10;
            if (tValue > 0.9f) fade = 1 - (tValue - 0.9f) * 10;

            this.ScreenManager.SpriteBatch.Draw(backanimTexture, new Vector2((basex + w * 0.5f) * GameSettings.Global.Scale, (basey + h * 0.05f + h * tValue * 0.9f) * GameSettings.Global.Scale), null, Color.White * fade * contentAlphaTime, 0, new Vector2((float)backanimTexture.Width * 0.5f, (float)backanimTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);


           
          

            // Ends the batch begun near the top of Draw; every drawing call above must stay
            // between Begin and this End.
            this.ScreenManager.SpriteBatch.End();

        }


        #endregion

        #region Fields
        /// <summary>
        /// Set by the constructor when the score beats every friend and local best, and consumed by
        /// the first Update.
        /// </summary>
        bool share_addShareScreen;
        int share_score;
        int share_gamemode;
        #endregion
    }
}
