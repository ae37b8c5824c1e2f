/*
 * Represents one challenge turn in a challenge list pivot and draws it as a two-by-one tile. The
 * constructor reads the TurnInfo once: it derives a localized game-mode title, a mode icon and,
 * for won completed battles, a value string. The static LoadContent fills source rectangles shared
 * by all items, and Draw does nothing until it has run. DrawTile picks one of two faces from the
 * selection and rotation state: a button face (remove, play or wait, passcode or time-up) or an
 * info face (mode panels, vs text, news badge, crown or timer). Completed news items share the
 * mother pivot's IsPlayingAnimForBattleID, so only one item runs the full-screen result animation
 * at a time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using SharedClasses.PivotMenuSystem;
using SharedClasses;
using SolneRix.MinetixGamesServiceReference;

namespace TKara.PivotMenuSystem
{

	class ChallengesPivotItem : BattlesPivotItemBase
	{
        /// <summary>
        /// Localized title for the mode. It stays null when mapName is not one of the three handled
        /// modes, and drawing then skips it.
        /// </summary>
        string gamemodestring;
        /// <summary>
        /// Half the measured text height, so the title is centred vertically on its draw position.
        /// </summary>
        Vector2 gamemodestring_pivot;
        Rectangle gamemode_srcRec;

        /// <summary>
        /// Casts the base's stored data object. The cast throws if anything other than a TurnInfo
        /// was stored.
        /// </summary>
        public TurnInfo ItemDataObject
        {
            get
            {
                return (TurnInfo)this.itemDataObject;
            }
        }
        
        /// <summary>
        /// Static source rectangles shared by every item. They are filled once by LoadContent and
        /// are empty until then.
        /// </summary>
        static Rectangle blank_Texture;

        static Rectangle puzzleList_IsNewsTexture;
        static Rectangle puzzleList_CrownTexture;
        static Rectangle indicator_battletimerTexture;
        static Rectangle puzzleList_starburst1_srcrec;

        /// <summary>
        /// Number shown beside the value icon. It stays null unless the battle is completed, won,
        /// and the looked-up value is positive; null hides both the icon and the number.
        /// </summary>
        string sp_string;
        Vector2 sp_string_pivot;
        static Rectangle sp_ico_srcrec;

        /// <summary>
        /// The base constructor takes the list type and the data object in the opposite order from
        /// this constructor.
        /// </summary>
        public ChallengesPivotItem( TurnInfo _battleInfo, BattleListType _battleListType,
            ChallengesScreen_ChallengeListPivot _motherPivot)
			: base(_battleListType, _battleInfo, false, _motherPivot )
		{
            this.gamemode_srcRec = Rectangle.Empty;
            // mapName carries the game-mode number as text, not a map name. It is parsed here and
            // again below.
            this.gamemodestring = ToGameModeTitle(_battleInfo.mapName);
            // Only the Y half-height is used. For example, a measured height of 40 gives a pivot
            // of (0, 20).
            this.gamemodestring_pivot = (this.gamemodestring != null) ? new Vector2(0, TeakGame.screenManager.Font.MeasureString(this.gamemodestring).Y * 0.5f) : Vector2.Zero;

            // Convert.ToInt32 throws on non-numeric text, so mapName must be numeric.
            int index = Convert.ToInt32(_battleInfo.mapName);

            if (index == (int)GameMode.LimitedMoves)
            {
                this.gamemode_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menu_limitedmoves").SourceRectangle;
            }
            if (index == (int)GameMode.TimeAttack)
            {
                this.gamemode_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menu_timeattack").SourceRectangle;
            }
            if (index == (int)GameMode.DirectHit)
            {
                this.gamemode_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menu_directhit").SourceRectangle;
            }

            this.sp_string = null;
            if (battleListType == BattleListType.completed && (_battleInfo.isWinner))
            {
                // Picks the opponent's ID. If the first player is the local online user, the
                // second player is used, otherwise the first. The value is looked up for that
                // opponent and this turn.
                int sp = GameSettings.Global.social_GetBattleValue((_battleInfo.playerIDs[0] == GameSettings.Global.ServiceManager.OnlineUserID)
                    ?  _battleInfo.playerIDs[1]
                    : _battleInfo.playerIDs[0],
                    _battleInfo.turnID);
                
                // Zero or negative values leave sp_string null, so nothing is drawn for them.
                if (sp <= 0)
                {
                    //Auto solved
                }
                else
                {
                    sp_string = sp.ToString();
                    // Half of both dimensions, so the number is centred on its draw point.
                    sp_string_pivot = TeakGame.screenManager.Font.MeasureString(sp_string) * new Vector2(0.5f, 0.5f);
                }
            }
        }

        public override void Initialize()
        {
            // Sets the 2-by-1 size before the base initialization runs.
            this.ResolutionChanged();
            base.Initialize();
        }

        /// <summary>
        /// Maps a mode number to its localized title. Any other number returns null.
        /// Convert.ToInt16 throws for non-numeric text or values outside the Int16 range.
        /// </summary>
        string ToGameModeTitle(string gameIndexString)
        {
            string returnVal = null;

            GameMode index = (GameMode)Convert.ToInt16(gameIndexString);

            if (index == GameMode.DirectHit)
            {
                returnVal = StringsBase.Get("menu_directhit");
            }
            else if (index == GameMode.LimitedMoves)
            {
                returnVal = StringsBase.Get("menu_limitedmoves");
            }
            else if (index == GameMode.TimeAttack)
            {
                returnVal = StringsBase.Get("menu_timeattack");
            }

            return returnVal;
        }
        
        /// <summary>
        /// The background width doubles as the "already loaded" flag. Once it is non-zero, later
        /// calls do nothing. If BattleMenuMaterial is null, the battle rectangles stay empty and
        /// the flag stays open, so a later call tries again.
        /// </summary>
        public static void LoadContent(ContentManager _content)
        {
            if (BattlesPivotItemBase.puzzleList_BackgroundTexture.Width == 0)
            {
                if (BattleScreenBase.BattleMenuMaterial != null)
                {
                    BattlesPivotItemBase.puzzleList_BackgroundTexture = BattleScreenBase.BattleMenuMaterial.GetTileByName("menuitem_long").SourceRectangle;
                   blank_Texture = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
                    BattlesPivotItemBase.puzzleList_PlayTexture = BattleScreenBase.BattleMenuMaterial.GetTileByName("menuitem_playnow").SourceRectangle ;
                    BattlesPivotItemBase.puzzleList_WaitTexture = BattleScreenBase.BattleMenuMaterial.GetTileByName("menuitem_wait").SourceRectangle ;
                    BattlesPivotItemBase.puzzleList_RemoveTexture = BattleScreenBase.BattleMenuMaterial.GetTileByName("menuitem_delete").SourceRectangle ;
                   puzzleList_IsNewsTexture = GameSettings.Global.MenuMaterial.GetTileByName("ico_new").SourceRectangle;
                   puzzleList_CrownTexture = BattleScreenBase.BattleMenuMaterial.GetTileByName("ico_crown").SourceRectangle;
                   puzzleList_starburst1_srcrec = BattleScreenBase.BattleMenuMaterial.GetTileByName("effect_starburst1").SourceRectangle;
                    indicator_battletimerTexture = BattleScreenBase.BattleMenuMaterial.GetTileByName("indicator_battletimer").SourceRectangle;
                }

                // Sits outside the material check, so the value icon is loaded even when the
                // battle material is missing.
                sp_ico_srcrec = GameSettings.Global.MenuMaterial.GetTileByName("sp_ico").SourceRectangle;
            }
        }

        public override void ResolutionChanged()
        {
            // Width and Height are in tile units. Height also multiplies the inner rectangle's
            // height in DrawTile.
            Width = 2;
            Height = 1;
        }

        protected override Color tileColor
        {
            get
            {
                // Black base tint. The info panels use it at 60% opacity.
                return new Color(0, 0, 0);
            }
        }

        protected override void DrawTile(SpriteBatch _spriteBatch, float _alpha, Vector2 _position, Color colorWhite,
            float scale, float thumbScale, float inactive_animtime, float bigRectanglePart, Vector2 tlPos, bool prerender, bool _selected)
        {
            TurnInfo battleInfo = this.ItemDataObject;
            // Insets the inner rectangle by half the gap between the background height and a
            // thumbnail 120 * thumbScale high. The same value is used on both axes. Example:
            // height 160, thumbScale 1, scale 1 gives (160 - 120) * 0.5 = 20 px on each side.
            Point puzzleList_BackgroundTexture_Offset =
                new Point((int)((BattlesPivotItemBase.puzzleList_BackgroundTexture.Height - 120 * thumbScale) * scale * 0.5f),
                (int)((BattlesPivotItemBase.puzzleList_BackgroundTexture.Height - 120 * thumbScale) * scale * 0.5f));

            Rectangle innerDestination = new Rectangle((int)(_position.X + puzzleList_BackgroundTexture_Offset.X), 
                (int)(_position.Y + puzzleList_BackgroundTexture_Offset.Y),
                (int)(BattlesPivotItemBase.puzzleList_BackgroundTexture.Width * scale - (puzzleList_BackgroundTexture_Offset.X * 2)),
                this.Height * (int)(BattlesPivotItemBase.puzzleList_BackgroundTexture.Height * scale - (puzzleList_BackgroundTexture_Offset.Y * 2)));

            // Moves _position to the background's centre, because the draws below use centred
            // origins.
            _position.X += BattlesPivotItemBase.puzzleList_BackgroundTexture.Width * 0.5f * scale;
            _position.Y += BattlesPivotItemBase.puzzleList_BackgroundTexture.Height * 0.5f * scale;

            _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, _position, BattlesPivotItemBase.puzzleList_BackgroundTexture,
                colorWhite, 0, new Vector2(BattlesPivotItemBase.puzzleList_BackgroundTexture.Width * 0.5f, BattlesPivotItemBase.puzzleList_BackgroundTexture.Height * 0.5f),
                new Vector2(scale), SpriteEffects.None, 0.7f);

            // Fraction of time left, from 1 (fresh) to 0 (expired). Completed battles keep 0, and
            // that value is not used on their path.
            float timer_percantage = 0;
            if (battleListType != BattleListType.completed)
            {
                // Allowed time in minutes: 24 * 60 * 3 = 4320, which is three days.
                float totalTime = 24 * 60 * 3;
                // Minutes since the turn lists were fetched. This is added to the server's
                // minSinceUpdate so the timer keeps ageing without a refetch.
                float timeSince = (float)(DateTime.Now - GameSettings.Global.GlobalServicesManager.Turn_ListsCatched).TotalMinutes;

                // Example: minSinceUpdate 2160 and timeSince 0 give 1 - 2160/4320 = 0.5. A
                // non-positive minSinceUpdate counts as full time.
                timer_percantage = (battleInfo.minSinceUpdate > 0) ? 1 - Math.Min(1f, (battleInfo.minSinceUpdate + timeSince) / totalTime) : 1;

                if (timer_percantage <= 0)
                {
                    // Nothing here sets showPlayBtn back to true, so the play button stays hidden
                    // once the time has run out.
                    this.showPlayBtn = false;
                }
            }

            // The tile flips at the rotation midpoint, π/2. The button face shows while an
            // unselected tile is still in the first half of its turn back, or while a selected
            // tile is past halfway or not rotating. Every other state shows the info face.
            if ((!this.isSelected && this.rotationTime <= (float)Math.PI * 0.5f && this.isRotating) ||
                (this.isSelected && ((this.rotationTime > (float)Math.PI * 0.5f && this.isRotating) || !this.isRotating)))
            {
                // A pressed button is tinted black. The flags are cleared right after they are
                // read, so the tint lasts one frame unless the press is set again.
                Color colorRemoveBtn = (this.removeBtnPressed) ? Color.Black * _alpha : colorWhite;
                Color colorPlayBtn = (this.playBtnPressed) ? Color.Black * _alpha : colorWhite;
                this.removeBtnPressed = this.playBtnPressed = false;

                // The remove button sits 0.35 background widths left of centre. The play button
                // goes back to the centre.
                _position.X += BattlesPivotItemBase.puzzleList_BackgroundTexture.Width * -0.35f * scale;
                
                // Prerendered passes do not record positions, so hit-testing uses the on-screen
                // positions.
                if( !prerender ) removeBtnPos = _position;

                if (showRemoveBtn)
                {
                    
                    _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, _position, puzzleList_RemoveTexture,
                        colorRemoveBtn, 0, new Vector2(BattlesPivotItemBase.puzzleList_RemoveTexture.Width * 0.5f, BattlesPivotItemBase.puzzleList_RemoveTexture.Height * 0.5f), scale,
                        SpriteEffects.None, 0.5f);
                }
                _position.X += BattlesPivotItemBase.puzzleList_BackgroundTexture.Width * 0.35f * scale;
                if (!prerender) playBtnPos = _position;
                if (showPlayBtn)
                {
                    // On the player's turn this draws the play texture, otherwise the wait
                    // texture. The origin uses the play texture's size for both.
                    _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, _position,
                        ((int)battleListType == (int)BattleListType.myTurn) ? BattlesPivotItemBase.puzzleList_PlayTexture :
                        BattlesPivotItemBase.puzzleList_WaitTexture,
                        colorPlayBtn, 0, new Vector2(BattlesPivotItemBase.puzzleList_PlayTexture.Width * 0.5f, BattlesPivotItemBase.puzzleList_PlayTexture.Height * 0.5f), scale * 1.0f,
                        SpriteEffects.None, 0.5f);
                }

                if (this.battleListType != BattleListType.completed)
                {
                    // The passcode is shown only when both buttons are hidden and the time has not
                    // run out.
                    if (!this.showPlayBtn && !showRemoveBtn && battleInfo.passcode != null && battleInfo.passcode.Length > 0 && timer_percantage > 0)
                    {
                        string str = string.Format(StringsBase.Get("battle_code"), battleInfo.passcode); 
                        _spriteBatch.DrawString(this.motherPivot.MotherScreen.ScreenManager.Font, str, new Vector2(_position.X - puzzleList_BackgroundTexture.Width * 0.4f * scale, _position.Y), colorWhite, 0, Vector2.Zero, scale * 0.7f, SpriteEffects.None, 0.1f);
                    }
                    else if (timer_percantage <= 0)
                    {
                        // When the time has run out, the button face shows a "time up" text and
                        // the timer icon.
                        string str = StringsBase.Get("gameover_timeup");
                        Vector2 str_pivot = motherPivot.MotherScreen.ScreenManager.Font.MeasureString(str) * 0.5f;
                        _spriteBatch.DrawString(this.motherPivot.MotherScreen.ScreenManager.Font, str, new Vector2(_position.X - puzzleList_BackgroundTexture.Width * 0.3f * scale,
                            _position.Y + 2 * scale),
                            colorWhite, 0, new Vector2(0, str_pivot.Y), scale * 0.6f, SpriteEffects.None, 0.1f);

                        
                        // timer_percantage is at most 0 on this branch, so the icon is drawn at
                        // the red end of the red-to-green scale.
                        _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, new Vector2(_position.X - puzzleList_BackgroundTexture.Width * 0.4f * scale,
                            _position.Y),
                            indicator_battletimerTexture,
                            Color.Lerp(Color.Red, Color.Green, timer_percantage), 0, new Vector2(indicator_battletimerTexture.Width * 0.5f,
                            indicator_battletimerTexture.Height * 0.5f), new Vector2(scale),
                            SpriteEffects.None, 0.5f);
                    }
                }
                
            }
            else
            {
                //Game mode part

                _position.X += BattlesPivotItemBase.puzzleList_BackgroundTexture.Width * -0.25f * scale;
                // The panel tint is the black tile colour at 60% of the item alpha.
                Color colorBlack = this.tileColor * 0.6f * _alpha;

                if (inactive_animtime < 1f)
                {
                    // While inactive_animtime is below 1, the panels fade from white toward black.
                    colorBlack = Color.Lerp(Color.White, this.tileColor, inactive_animtime) * 0.6f * _alpha;
                }
                Rectangle panelRect = innerDestination;
                // Splits the inner area into a left panel and a right panel with a 1 px gap.
                // Example: inner width 300 and bigRectanglePart 0.75 give a left width of 224. The
                // right panel then starts at X + 225 with width 300 - 226 = 74.
                panelRect.Width = (int)(innerDestination.Width * bigRectanglePart) - 1;

                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
                panelRect, blank_Texture, colorBlack,
                0, Vector2.Zero, SpriteEffects.None, 0.65f);

                panelRect.X = innerDestination.X + panelRect.Width + 1;
                panelRect.Width = (innerDestination.Width - (panelRect.Width + 2));

                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
                panelRect, blank_Texture, colorBlack,
                0, Vector2.Zero, SpriteEffects.None, 0.65f);

                // The mode icon is anchored at the inner left edge and centred vertically. Its
                // scale is 0.65 * thumbScale.
                _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(tlPos.X +
                    puzzleList_BackgroundTexture_Offset.X
                    , _position.Y),
                    gamemode_srcRec,
                    colorWhite, 0, new Vector2(0, gamemode_srcRec.Height * 0.5f), new Vector2(scale * thumbScale  * 0.65f), SpriteEffects.None, 0.5f);
                // The title and vs text start 5 * scale to the right of the point that was shifted
                // 0.25 widths left of centre.
                _position.X += 5 * scale;
                if (gamemodestring != null)
                {
                    Vector2 dest = _position;

                    // The mode title sits 27 * scale above the centre line. The vs text below sits
                    // 10 * scale beneath it.
                    dest.Y -= 27 * scale;
                    _spriteBatch.DrawString(TeakGame.screenManager.FontBold, this.gamemodestring,
                        dest, colorWhite, 0, this.gamemodestring_pivot, new Vector2(0.35f * scale), SpriteEffects.None, 0.1f);
                }

                if (vsstring != null)
                {
                    Vector2 dest = _position;

                    dest.Y += 10 * scale;
                    _spriteBatch.DrawString(TeakGame.screenManager.Font, this.vsstring,
                        dest, colorWhite, 0, vsstring_pivot, new Vector2(0.7f * scale), SpriteEffects.None, 0.1f);
                }


                // Moves to the seam between the two panels, where the news badge is centred.
                _position.X = innerDestination.X + innerDestination.Width * bigRectanglePart - 1;
                

                if (battleInfo.isNews)
                {
                    // sin + 1 ranges from 0 to 2, so the badge pulses between scale and scale +
                    // 0.2.
                    float anim = ((float)Math.Sin(GameSettings.Global.TotalElapsedTime * 2) + 1);
                    float scale_temp = scale + anim * 0.1f;

                    
                    _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position,
                        puzzleList_IsNewsTexture,
                        colorWhite, 0, new Vector2(puzzleList_IsNewsTexture.Width * 0.5f, puzzleList_IsNewsTexture.Height * 0.5f),
                    scale_temp, SpriteEffects.None, 0.3f);
                }

                if (this.battleListType == BattleListType.completed)
                {
                    Color fullColorWhite = colorWhite;
                    // Moves to the centre of the right panel. Example: inner width 300 and 0.75
                    // give 300 * 0.125 + 1 = 38.5.
                    _position.X += innerDestination.Width * ((1 - bigRectanglePart) * 0.5f) + 1;

                    // Runs the animation for the item already registered in the mother pivot. It
                    // also runs for an item that wants it when no item holds the slot (-1).
                    // Writing this turnID below claims the slot, so other items wait their turn.
                    if (battleInfo.isNews &&
                        (((ChallengesScreen_ChallengeListPivot)this.motherPivot).IsPlayingAnimForBattleID == battleInfo.turnID ||
                        (this.wantsToPlayAnim && ((ChallengesScreen_ChallengeListPivot)this.motherPivot).IsPlayingAnimForBattleID == -1)))
                    {
                        if (this.wantsToPlayAnim)
                        {
                            this.wantsToPlayAnim = false;
                            ((ChallengesScreen_ChallengeListPivot)this.motherPivot).IsPlayingAnimForBattleID = battleInfo.turnID;
                        }
                        // completedAlpha rises from 0 to 1 as the pivot's BattleAnimTime falls.
                        // Below 0.66 the crown stays at screen centre at double scale. After that
                        // it moves to its slot and shrinks. Example: completedAlpha 0.8 gives
                        // clamp(2.4 - 2) = 0.4 of the way.
                        float completedAlpha = (1 - ((BattlesPivotBase)this.motherPivot).BattleAnimTime);
                        Vector2 animCenter = (completedAlpha < 0.66f) ? new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f) :
                            Vector2.Lerp(new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), _position, MathHelper.Clamp(completedAlpha * 3 - 2, 0, 1));
                        float scaleAnim = (completedAlpha < 0.66f) ? scale * 2 : MathHelper.Lerp(scale * 2, scale, MathHelper.Clamp(completedAlpha * 3 - 2, 0, 1));

                        if (completedAlpha < 0.33f)
                        {
                            // First third of the animation: the crown fades in. Example:
                            // completedAlpha 0.2 gives 0.6 opacity.
                            fullColorWhite = colorWhite * Math.Min(1, completedAlpha * 3);
                        }
                        else if (!battleInfo.isWinner)
                        {
                            // hasPlayedAnimSFX limits the sound to one play per item.
                            if (!this.hasPlayedAnimSFX)
                            {
                                AudioManagerBase.PlayCue(SoundType.SFX, SoundName.lockedBlockDestroyed);
                                this.hasPlayedAnimSFX = true;
                            }
                            // A loss darkens the crown toward half-alpha black. The blend is
                            // complete at completedAlpha ≈ 0.67.
                            fullColorWhite = Color.Lerp(colorWhite, Color.Black * _alpha * 0.5f, Math.Min(1, completedAlpha * 3 - 1));
                        }
                        else
                        {
                            if (!this.hasPlayedAnimSFX)
                            {
                                AudioManagerBase.PlayCue(SoundType.SFX, SoundName.pattern_BlockSquare);
                                this.hasPlayedAnimSFX = true;
                            }
                            // A win fades the starburst in from transparent over the same range.
                            Color colorRayBurst = Color.Lerp(colorWhite * 0, colorWhite, Math.Min(1, completedAlpha * 3 - 1));
                            // Two starbursts rotate in opposite directions over time. The second
                            // is 1.2 times larger.
                            _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, animCenter,
                                puzzleList_starburst1_srcrec,
                                colorRayBurst, -GameSettings.Global.TotalElapsedTime * 0.3f,
                                new Vector2(puzzleList_starburst1_srcrec.Width * 0.5f, puzzleList_starburst1_srcrec.Height * 0.5f), scaleAnim, SpriteEffects.None, 0.012f);
                            _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, animCenter,
                                puzzleList_starburst1_srcrec,
                                colorRayBurst, GameSettings.Global.TotalElapsedTime * 0.3f,
                                new Vector2(puzzleList_starburst1_srcrec.Width * 0.5f, puzzleList_starburst1_srcrec.Height * 0.5f), scaleAnim * 1.2f, SpriteEffects.None, 0.011f);
                        }
                        //Draw crown
                        _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, animCenter,
                            puzzleList_CrownTexture,
                            fullColorWhite, 0, new Vector2(puzzleList_CrownTexture.Width * 0.5f, puzzleList_CrownTexture.Height * 0.5f), scaleAnim * 0.5f,
                            SpriteEffects.None, 0.01f);
                    }
                    else if (!this.wantsToPlayAnim)
                    {
                        // The static result is drawn only once the item no longer wants the
                        // animation. An item still waiting for the slot draws no crown.
                        if (!battleInfo.isWinner)
                        {
                            // A loss shows the crown as half-alpha black.
                            fullColorWhite = Color.Black * _alpha * 0.5f;
                        }
                        else if (battleInfo.isNews)
                        {
                            // A new win gets the same pair of counter-rotating starbursts at
                            // normal scale, around the right panel's centre.
                            _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, _position,
                                    puzzleList_starburst1_srcrec,
                                    colorWhite, -GameSettings.Global.TotalElapsedTime * 0.3f,
                                    new Vector2(puzzleList_starburst1_srcrec.Width * 0.5f, puzzleList_starburst1_srcrec.Height * 0.5f), scale, SpriteEffects.None, 0.511f);
                            _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, _position,
                                    puzzleList_starburst1_srcrec,
                                    colorWhite, GameSettings.Global.TotalElapsedTime * 0.3f,
                                    new Vector2(puzzleList_starburst1_srcrec.Width * 0.5f, puzzleList_starburst1_srcrec.Height * 0.5f), scale * 1.2f, SpriteEffects.None, 0.51f);
                        }
                            //Draw crown
                            _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, _position,
                            puzzleList_CrownTexture,
                             fullColorWhite, 0, new Vector2(puzzleList_CrownTexture.Width * 0.5f, puzzleList_CrownTexture.Height * 0.5f), scale * 0.5f,
                            SpriteEffects.None, 0.5f);
                    }
                      
                    if (this.sp_string != null)
                    {
                        // The value icon is drawn at 0.4 * scale, 40 * scale right of the crown.
                        // The number sits 45 * scale_temp below the icon at 1.2 times the icon
                        // scale.
                        float scale_temp = 0.4f * scale;
                        Vector2 _position_temp = new Vector2(_position.X + 40 * scale, _position.Y);
                        _spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, _position_temp, sp_ico_srcrec, colorWhite,
                            0, new Vector2(sp_ico_srcrec.Width * 0.5f, sp_ico_srcrec.Height * 0.5f), new Vector2(scale_temp), SpriteEffects.None, 0.1f);
                        _spriteBatch.DrawString(TeakGame.screenManager.Font, this.sp_string,
                        new Vector2(_position_temp.X, _position_temp.Y + 45 * scale_temp), colorWhite, 0, this.sp_string_pivot, new Vector2(1.2f * scale_temp), SpriteEffects.None, 0.1f);
                    }
                }
                else
                {
                    // Battles that are not completed show the timer icon in the right panel. It is
                    // tinted from red (no time left) to green (full time).
                    _position.X += innerDestination.Width * ((1 - bigRectanglePart) * 0.5f) + 1;
                    //Draw timer
                    _spriteBatch.Draw(BattleScreenBase.BattleMenuMaterial.Texture, _position,
                        indicator_battletimerTexture,
                        Color.Lerp(Color.Red, Color.Green, timer_percantage), 0, new Vector2(indicator_battletimerTexture.Width * 0.5f,
                        indicator_battletimerTexture.Height * 0.5f), new Vector2(scale),
                        SpriteEffects.None, 0.5f);
                }

            }
		}

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            // Skips drawing until LoadContent has filled the shared rectangles.
            if (BattlesPivotItemBase.puzzleList_BackgroundTexture.Width == 0) return;
            base.Draw(_spriteBatch, _position, _alpha, _selected);
        }

        /// <summary>
        /// Draws nothing, so this item has no gamepad selection highlight.
        /// </summary>
        protected override void DrawGamePadSelection(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
        }
    }
}
