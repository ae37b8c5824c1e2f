/*
 * Lays out a row or column of pivot categories that the user scrolls through, with an optional
 * back button and a band behind it. ResolutionChanged derives spacing, the layout origin and the
 * back-button rectangles from screen size and menu scale. HandleInput forwards input to categories
 * while re-measuring totalWidth, then turns flicks and scrolls into either a snapping page target
 * (wpPivots) or a momentum speed. Update moves scrollPosition toward that target or applies and
 * decays the speed, clamped to the content extent, and Draw steps through categories exactly as
 * HandleInput does. Categories load one at a time: LoadContent starts the first and Update starts
 * each next once the current reports ContentLoaded.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.SceneItems.TileGridClasses;

namespace SharedClasses.PivotMenuSystem
{
    class PivotMenuScreenBase : GameScreenBase
    {

        #region Enums

        /// <summary>
        /// The direction the menu scrolls in. By default DisplayScreenScrollDirection scrolls horizontally.
        /// </summary>
        public enum ScrollDirection { 
            Horizontal = 0,
            Vertical = 1
        }

        #endregion

        #region Properties

        /// <summary>
        /// The direction the menu scrolls in. By default DisplayScreenScrollDirection scrolls horizontally.
        /// </summary>
        public ScrollDirection scrollDirection = ScrollDirection.Horizontal;

        /// <summary>
        /// The vector position the menu has scrolled to.
        /// </summary>
        protected Vector2 scrollPosition = new Vector2();

        /// <summary>
        /// Temporarily skip/prevent scrolling in the overall scroll update.
        /// Should be set back to false in the update cycle after scrolling has been prevented.
        /// </summary>
        public bool SkipScrolling = false;

        /// <summary>
        /// The Windows Phone style scroll position the screen wants to scroll to on the next update cycle.
        /// </summary>
        protected Vector2 wantedScrollPosition = new Vector2();

        /// <summary>
        /// Set to true when the scroll position should be skipped on the next update cycle.
        /// </summary>
        private bool skipAutoScroll = false;

        /// <summary>
        /// The vector speed the menu is scrolling with.
        /// </summary>
        protected Vector2 scrollSpeed = new Vector2();

        /// <summary>
        /// Hit area for the back button: the drawn rectangle scaled by
        /// PivotCategory.btn_touch_scale about its centre, set in SetBackBtnSize.
        /// </summary>
        private Rectangle backBtn_touch_Rectangle;

        /// <summary>
        /// Internal - prevents flick/scroll processing hickups.
        /// </summary>
        private bool lastWasFlick = false;

        /// <summary>
        /// The pixel distance used between the edge of the screen and the pivot menus.
        /// </summary>
        protected float spacing;

        /// <summary>
        /// The current total width/height of the pivot menus.
        /// </summary>
        protected float totalWidth = 0;

        /// <summary>
        /// Has Windows Phone style scrolling been enabled (snap-to to each pivot menu).
        /// </summary>
        protected bool wpPivots = false;

        #endregion

        #region Rectangle Properties

        /// <summary>
        /// The sourceRectangle used to draw the btnLine.
        /// </summary>
        private static Rectangle blank_srcrec = new Rectangle();

        /// <summary>
        /// Should a line be drawn between the Back Button and the pivot menus.
        /// </summary>
        protected bool DisplayBtnLine = false;

        /// <summary>
        /// The rectangle used to display the line between the Back Button and the pivot menus.
        /// </summary>
        private Rectangle btnLine_Rectangle;

        /// <summary>
        /// Should a Back Button be displayed on the screen.
        /// </summary>
        protected bool DisplayBackBtn = false;
        /// <summary>
        /// Read-only view of the drawn back-button rectangle; its size stays zero until the
        /// btn_back tile's source rectangle is known.
        /// </summary>
        public Rectangle BackBtn_Rectangle
        {
            get { return backBtn_Rectangle; }
        }
        protected Rectangle backBtn_Rectangle;
        /// <summary>
        /// Static, so the tile lookup happens once for all instances; a zero width means it has not
        /// been found yet.
        /// </summary>
        private static Rectangle backBtnSourceRectangle = new Rectangle();
        /// <summary>
        /// Cleared at the start of every HandleInput; while true the back button is drawn in black.
        /// </summary>
        private bool backBtnPressed = false;

        #endregion

        #region Vector2 & List Properties

        /// <summary>
        /// The top left position the menus are drawn on.
        /// </summary>
        protected Vector2 basePosition_tl;
        /// <summary>
        /// The bottom right position the menus are drawn on.
        /// Used to help calculate the right edge of all the pivot menus.
        /// </summary>
        protected Vector2 basePosition_br;

        /// <summary>
        /// The pivot categories created on the screen.
        /// Each category contains pivot menus.
        /// </summary>
        protected List<PivotCategory> categories = new List<PivotCategory>();
        /// <summary>
        /// Queue of categories still to load; the head is the one currently loading.
        /// </summary>
        protected List<PivotCategory> categoriesNeedLoad = new List<PivotCategory>();

        /// <summary>
        /// ResolutionChanged raises refresh_TotalWidth_ad, Draw promotes it to refresh_TotalWidth,
        /// and HandleInput then re-measures totalWidth once even with no click or gamepad.
        /// </summary>
        private bool refresh_TotalWidth = false;
        private bool refresh_TotalWidth_ad = false;

        #endregion

        #region Constructors

        public PivotMenuScreenBase() : 
            base()
        {
            scrollDirection = ScrollDirection.Horizontal;
            DisplayBackBtn = false;
            DisplayBtnLine = false;
            SkipScrolling = false;
            refresh_TotalWidth = false;
            refresh_TotalWidth_ad = false;
        }

        #endregion

        #region Content Loading

        public override void Initialize()
        {
            base.Initialize();
            // Computes the layout once the base screen is initialized.
            ResolutionChanged();
        }

        public override void LoadContent()
        {
            // Any exception from the tile lookups or sizing is caught and ignored, so loading
            // continues.
            try
            {
                if (backBtnSourceRectangle.Width == 0)
                {
                    MaterialTile tmpMi = GameSettings.Global.MenuMaterial.GetTileByName("btn_back");
                    if (tmpMi != null)
                    {
                        backBtnSourceRectangle = tmpMi.SourceRectangle;
                    }
                }
                if (blank_srcrec.Width == 0)
                {
                    MaterialTile tmpMi = GameSettings.Global.MenuMaterial.GetTileByName("blank");
                    if (tmpMi != null)
                    {
                        blank_srcrec = tmpMi.SourceRectangle;
                    }
                }
                SetBackBtnSize();
            }
            catch { }

            // A null font is treated as the shared pivot settings not being loaded; the layout is
            // recomputed afterwards because it depends on their sizes.
            if (PivotCategory.font == null)
            {
                GameSettings.LoadPivotCategory();
                ResolutionChanged();
            }

            // Every category is queued, but only the first starts loading here; Update starts the
            // rest in order.
            foreach (PivotCategory category in categories) {
                categoriesNeedLoad.Add(category);
            }
            if (categoriesNeedLoad.Count > 0)
            {
                categoriesNeedLoad[0].LoadContent(ScreenManager.Content);
            }

            base.LoadContent();
        }

        // It's important to dispose of our unmanaged resources (aka textures!)
        public override void UnloadContent()
        {
            foreach (PivotCategory category in categories)
            {
                category.UnloadContent();
            }
            base.UnloadContent();
        }

        #endregion

        /// <summary>
        /// Order matters: the back button is placed and sized before the layout origin, because
        /// vertical mode starts the menus below its bottom edge.
        /// </summary>
        public override void ResolutionChanged()
        {
            base.ResolutionChanged();

            if (GameSettings.Global.IsPhone || GameSettings.Global.TinyTablet)
            {
                // Only the position is set here; width and height of zero are filled in by
                // SetBackBtnSize once the source rectangle is known.
                backBtn_Rectangle = new Rectangle((int)(PivotCategory.btn_offset_smallscreen * GameSettings.Global.MenuScale), (int)(PivotCategory.btn_offset_smallscreen * GameSettings.Global.MenuScale), 0, 0);
            }
            else
            {
                backBtn_Rectangle = new Rectangle((int)(PivotCategory.btn_offset_largescreen * GameSettings.Global.MenuScale), (int)(PivotCategory.btn_offset_largescreen * GameSettings.Global.MenuScale), 0, 0);
            }

            SetBackBtnSize();
            
            if (GameSettings.Global.IsPhone)
            {
                // With MenuScale 1.5, spacing is 45 px on phones and 90 px otherwise.
                spacing = 30f * GameSettings.Global.MenuScale;
            }
            else
            {
                spacing = 60f * GameSettings.Global.MenuScale;
            }

            float menuTitleHeight = PivotCategory.drawTitle ? PivotCategory.titleHeight : 0;

            // basePosition_br is a right or bottom margin rather than a coordinate; it only enters
            // the scroll limit in Update.
            basePosition_br = new Vector2(spacing, spacing);
            // Portrait screens and non-phones centre three item rows plus the title vertically;
            // e.g. item height 100, item spacing 20, title 50, scale 1 and a 720 px screen give Y
            // = (720 - 410) * 0.5 = 155. The left edge is always 10% of the width.
            if (GameSettings.Global.screenResolution.Y > GameSettings.Global.screenResolution.X || !GameSettings.Global.IsPhone)
            {
                basePosition_tl = new Vector2(GameSettings.Global.screenResolution.X * 0.1f,
                    (GameSettings.Global.screenResolution.Y - ((PivotCategory.default_menuItemSize.Y + PivotCategory.default_menuItemSpacing.Y) * 3f + menuTitleHeight) *
                    GameSettings.Global.MenuScale) * 0.5f);
            }
            else
            {
                // Landscape phones place the block near the top instead: with the same sizes, 410
                // * 0.16 gives Y = 65.6 at scale 1.
                float totalHeight = (3f * (PivotCategory.default_menuItemSize.Y + PivotCategory.default_menuItemSpacing.Y)) + menuTitleHeight;
                basePosition_tl = new Vector2(GameSettings.Global.screenResolution.X * 0.1f, totalHeight * 0.16f * GameSettings.Global.MenuScale);
            }

            // Vertical mode centres two item columns across the screen, starts 20% below the back
            // button's bottom (Bottom 120 gives Y 144), and keeps a bottom margin of at least 100
            // px times MenuScale.
            if (scrollDirection == ScrollDirection.Vertical)
            {
                basePosition_tl.X = (GameSettings.Global.screenResolution.X - (PivotCategory.default_menuItemSize.X + PivotCategory.default_menuItemSpacing.X) * 2 * GameSettings.Global.MenuScale) * 0.5f;
                basePosition_tl.Y = backBtn_Rectangle.Bottom * 1.2f;
                basePosition_br.Y = Math.Max(basePosition_br.Y, 100f * GameSettings.Global.MenuScale);
            }
            
            // Categories re-lay out here, but totalWidth is only re-measured in HandleInput, hence
            // the deferred flag.
            foreach (PivotCategory category in categories)
            {
                category.ResolutionChanged();
            }
            refresh_TotalWidth_ad = true;
        }

        /// <summary>
        /// Scales the btn_back tile by MenuScale and btn_draw_scale and keeps the X and Y set by
        /// ResolutionChanged; nothing changes while the source width is zero.
        /// </summary>
        protected void SetBackBtnSize()
        {
            if(backBtnSourceRectangle.Width > 0)
            {
                backBtn_Rectangle.Width = (int)(backBtnSourceRectangle.Width * GameSettings.Global.MenuScale * PivotCategory.btn_draw_scale);
                backBtn_Rectangle.Height = (int)(backBtnSourceRectangle.Height * GameSettings.Global.MenuScale * PivotCategory.btn_draw_scale);
                // The touch area is centred on the button: a 64 px button with btn_touch_scale 1.5
                // gets a 96 px area starting 32 - 48 = 16 px to its left.
                backBtn_touch_Rectangle = new Rectangle(backBtn_Rectangle.X + ((int)(backBtn_Rectangle.Width * 0.5f) - (int)(backBtn_Rectangle.Width * PivotCategory.btn_touch_scale * 0.5f)),
                    backBtn_Rectangle.Y + ((int)(backBtn_Rectangle.Height * 0.5f) - (int)(backBtn_Rectangle.Height * PivotCategory.btn_touch_scale * 0.5f)),
                    (int)(backBtn_Rectangle.Width * PivotCategory.btn_touch_scale), (int)(backBtn_Rectangle.Height * PivotCategory.btn_touch_scale));
                if (blank_srcrec.Width > 0)
                {
                    // The band spans the full screen width and extends spc pixels above and below
                    // the button; MenuScale 2 and btn_draw_scale 1 give spc 10, so a 100 px button
                    // gets a 120 px band starting 10 px above it.
                    int spc = (int)(5 * GameSettings.Global.MenuScale * PivotCategory.btn_draw_scale);
                    btnLine_Rectangle.Width = GameSettings.Global.screenResolution.X;
                    btnLine_Rectangle.Height = backBtn_Rectangle.Height + spc * 2;
                    btnLine_Rectangle.X = 0;
                    btnLine_Rectangle.Y = backBtn_Rectangle.Y - spc;
                }
            }
        }

        public override void HandleInput(InputState input)
        {
            // While transitioning, all input is ignored, including cancel and the base screen's
            // handling.
            if (TransitionPosition != 0)
                return;

            backBtnPressed = false;
            // Any of the three pointer states counts as pointer activity for the back button and
            // the categories.
            bool newClick = input.NewClick || input.IsMouseDown() || input.LastMouseDown();
            bool useGamePad = GameSettings.Global.useGamePad || GameSettings.Global.useSteamController;
            if (useGamePad || newClick || refresh_TotalWidth)
            {
                // Only the Global useGamePad flag disables the back button here, not the Steam
                // controller; a new click inside the touch area cancels, a held press only shows
                // it pressed.
                if (newClick && !GameSettings.Global.useGamePad && DisplayBackBtn)
                {
                    if (input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, backBtn_touch_Rectangle))
                    {
                        OnCancel();
                        backBtnPressed = true;
                    }
                    else if (input.IsMouseDown() && InputHelper.ClickedOnObject(input.GetMousePosition(), backBtn_touch_Rectangle))
                    {
                        backBtnPressed = true;
                    }
                }
                // A pressed back button keeps this frame's input from every category and skips the
                // re-measure.
                if (!backBtnPressed)
                {
                    // Starts at the layout origin shifted back by the scroll offset along the
                    // scroll axis, the same start Draw uses, so each category receives its
                    // on-screen position.
                    Vector2 tmpPos = scrollDirection == ScrollDirection.Horizontal ? new Vector2(basePosition_tl.X - scrollPosition.X, basePosition_tl.Y) : new Vector2(basePosition_tl.X, basePosition_tl.Y - scrollPosition.Y);
                    this.totalWidth = 0;
                    for (int i = 0; i < categories.Count; i++)
                    {
                        PivotCategory picat = categories[i];
                        // On a refresh-only pass categories are measured but receive no input.
                        if (newClick || useGamePad)
                        {
                            picat.HandleInput(input, tmpPos);
                        }
                        // Categories with zero width take no space, matching the layout in Draw.
                        if (picat.Width != 0f)
                        {
                            if (scrollDirection == ScrollDirection.Horizontal)
                            {
                                tmpPos.X += picat.Width + spacing;
                            }
                            else
                            {
                                tmpPos.Y += picat.Width + spacing;
                            }
                            this.totalWidth += picat.Width + spacing;
                        }
                    }
                    // The trailing spacing is dropped: widths 300, 0 and 400 with spacing 45 give
                    // 300 + 45 + 400 = 745.
                    if (this.totalWidth > 0)
                        this.totalWidth -= spacing;
                    if (refresh_TotalWidth)
                    {
                        refresh_TotalWidth = false;
                    }
                }
            }
            // Cancel input is checked separately from the on-screen back button.
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                OnCancel();
            }

            // Pointer scrolling runs only without a gamepad; skipAutoScroll is recomputed each
            // frame and read by Update.
            if (!GameSettings.Global.useGamePad)
            {

                // Flick and scroll logic:
                skipAutoScroll = false;
                // Snap mode: the target moves in whole screen widths, one page per category, up to
                // screenResolution.X times (categories.Count - 1).
                if (wpPivots)
                {
                    // In the frame after a flick the release check is skipped once and the flag
                    // cleared.
                    if (!lastWasFlick)
                    {
                        if (input.IsMouseDown())
                        {
                            // While the pointer is down, Update must not pull scrollPosition
                            // toward the target.
                            skipAutoScroll = true;
                        }
                        else if (input.IsNewMouseRelease())
                        {
                            // On release after a drag of over half a screen the target steps one
                            // page; e.g. on a 1280 px screen with target 1280 and scrollPosition
                            // 500, the gap 780 exceeds 640, so the target becomes 0.
                            if ((wantedScrollPosition.X - scrollPosition.X) > GameSettings.Global.screenResolution.X * 0.5f)
                            {
                                wantedScrollPosition.X = Math.Max(0, wantedScrollPosition.X - GameSettings.Global.screenResolution.X);
                            }
                            else if ((wantedScrollPosition.X - scrollPosition.X) < -GameSettings.Global.screenResolution.X * 0.5f)
                            {
                                wantedScrollPosition.X = Math.Min(wantedScrollPosition.X + GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.X * (categories.Count - 1));
                            }
                        }
                    }
                    else
                    {
                        lastWasFlick = false;
                    }
                    if (input.NewFlick)
                    {
                        // Flick
                        if (Math.Abs(input.FlickAmount.X) > Math.Abs(input.FlickAmount.Y))
                        {
                            if (input.FlickAmount.X > 0)
                            {
                                wantedScrollPosition.X = wantedScrollPosition.X + GameSettings.Global.screenResolution.X;
                            }
                            else if (input.FlickAmount.X < 0)
                            {
                                wantedScrollPosition.X = wantedScrollPosition.X - GameSettings.Global.screenResolution.X;
                            }
                        }
                        
                        wantedScrollPosition.X = MathHelper.Clamp(wantedScrollPosition.X,
                            0, GameSettings.Global.screenResolution.X * (categories.Count - 1));
                        lastWasFlick = true;
                    }
                    else if (input.NewScroll)
                    {
                        // Scroll
                        this.scrollPosition += input.ScrollAmount;

                        this.scrollPosition.X = MathHelper.Clamp(this.scrollPosition.X, 0, GameSettings.Global.screenResolution.X * (categories.Count - 1));
                    }
                }
                else if (!SkipScrolling)
                {
                    // Free mode: a flick sets the momentum speed, a scroll both moves the position
                    // and sets the speed, and a press stops the motion.
                    if (input.NewFlick)
                    {
                        // Flick
                        this.scrollSpeed = input.FlickAmount;
                    }
                    else if (input.NewScroll)
                    {
                        // Scroll
                        this.scrollSpeed = input.ScrollAmount;
                        this.scrollPosition += input.ScrollAmount;
                        // Keeps Update from adding the same scroll amount again in this frame.
                        skipAutoScroll = true;
                    }
                    else if (input.IsMouseDown())
                    {
                        // Stop the flick on mouse down
                        this.scrollSpeed = Vector2.Zero;
                    }

                    // Movement is locked to the scroll axis.
                    if (scrollDirection == ScrollDirection.Horizontal)
                    {
                        this.scrollSpeed.Y = 0;
                        this.scrollPosition.Y = 0;
                    }
                    else
                    {
                        this.scrollPosition.X = 0;
                        this.scrollSpeed.X = 0;
                    }
                }
                else
                {
                    // SkipScrolling suppresses a single frame and then clears itself.
                    SkipScrolling = false;
                }
            }

            base.HandleInput(input);
        }

        /// <summary>
        /// Plays the cancel sound when one is configured, a negative index meaning none; the base
        /// does nothing else.
        /// </summary>
        protected virtual void OnCancel()
        {
            if (PivotCategory.menuSFX_cancel >= 0)
            {
                AudioManagerBase.PlayCue(SoundType.SFX, (SoundName)PivotCategory.menuSFX_cancel);
            }
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            // Loading, category updates and scrolling all pause while another screen has focus or
            // covers this one.
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                // The head is removed only once loaded and the next is started, so at most one
                // category loads at a time.
                if (categoriesNeedLoad.Count > 0 && categoriesNeedLoad[0].ContentLoaded)
                {
                    categoriesNeedLoad.RemoveAt(0);
                    if (categoriesNeedLoad.Count > 0)
                    {
                        categoriesNeedLoad[0].LoadContent(screenManager.Content);
                    }
                }
                foreach (PivotCategory category in categories)
                {
                    category.Update(elapsedTime);
                }
                if (!GameSettings.Global.useGamePad)
                {

                    // Drag & drop logic:
                    if (wpPivots)
                    {
                        // Eases toward the target at five times the remaining distance per second,
                        // at least 100 px/s, without overshooting; 1000 px away with elapsedTime
                        // 0.016 moves 80 px.
                        if(!skipAutoScroll)
                        {
                            if (scrollPosition.X > wantedScrollPosition.X)
                            {
                                scrollPosition.X = Math.Max(wantedScrollPosition.X, scrollPosition.X - elapsedTime * Math.Max(100f, 5 * Math.Abs(wantedScrollPosition.X - scrollPosition.X)));
                            }
                            else if (scrollPosition.X < wantedScrollPosition.X)
                            {
                                scrollPosition.X = Math.Min(wantedScrollPosition.X, scrollPosition.X + elapsedTime * Math.Max(100f, 5 * Math.Abs(wantedScrollPosition.X - scrollPosition.X)));
                            }
                        }
                    }
                    else
                    {
                        // Move the display screen by the flick values:
                        float applySpeed = (scrollDirection == ScrollDirection.Horizontal) ? scrollSpeed.X : scrollSpeed.Y;

                        if (Math.Abs(applySpeed) > 0f)
                        {
                            if (!skipAutoScroll)
                            {
                                // Speed is in pixels per frame: it is added without elapsedTime,
                                // then loses 2 * elapsedTime of itself, so 10 becomes 9.68 at
                                // 0.016 s; at 1 px or less it stops and the position snaps to
                                // whole pixels.
                                this.scrollPosition += this.scrollSpeed;
                                float minim = 1.0f;
                                if (applySpeed > minim || applySpeed < -minim)
                                {
                                    this.scrollSpeed -= this.scrollSpeed * elapsedTime * 2f;
                                }
                                else
                                {
                                    this.scrollSpeed = Vector2.Zero;
                                    this.scrollPosition = new Vector2((int)this.scrollPosition.X, (int)this.scrollPosition.Y);
                                }
                            }

                            // Clamping happens only while moving. The limit is totalWidth minus
                            // the visible length (screen minus both margins), never below 0:
                            // totalWidth 745, screen 1280, tl.X 128 and br.X 45 give 745 - 1107,
                            // so content that fits cannot scroll.
                            if (this.categories != null && this.categories.Count > 0)
                            {
                                if (scrollDirection == ScrollDirection.Horizontal)
                                {
                                    if (this.scrollPosition.X > 0f && scrollPosition.X > this.totalWidth - (GameSettings.Global.screenResolution.X - (this.basePosition_tl.X + this.basePosition_br.X)))
                                    {
                                        this.scrollPosition.X = Math.Max(0f, this.totalWidth - (GameSettings.Global.screenResolution.X - (this.basePosition_tl.X + this.basePosition_br.X)));
                                    }
                                    else if (scrollPosition.X < 0f)
                                    {
                                        scrollPosition.X = 0f;
                                    }
                                }
                                else
                                {
                                    if (this.scrollPosition.Y > 0f && scrollPosition.Y > this.totalWidth - (GameSettings.Global.screenResolution.Y - (this.basePosition_tl.Y + this.basePosition_br.Y)))
                                    {
                                        this.scrollPosition.Y = Math.Max(0f, this.totalWidth - (GameSettings.Global.screenResolution.Y - (this.basePosition_tl.Y + this.basePosition_br.Y)));
                                    }
                                    else if (scrollPosition.Y < 0f)
                                    {
                                        scrollPosition.Y = 0f;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public override void PreRender(float elapsedTime)
        {
            base.PreRender(elapsedTime);
            foreach (PivotCategory category in categories)
            {
                // Each category gets the shared sprite batch after the base screen's PreRender.
                category.PreRender(screenManager.SpriteBatch, elapsedTime);
            }
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
            Vector2 tmpPos = scrollDirection == ScrollDirection.Horizontal ? new Vector2(basePosition_tl.X - scrollPosition.X, basePosition_tl.Y) : new Vector2(basePosition_tl.X, basePosition_tl.Y - scrollPosition.Y);
            float helpYPos = 0f;
            if (TransitionPosition != 0)
            {
                // During a transition categories slide across the scroll axis by
                // TransitionPosition squared times 1.5 screen heights, negated when transitioning
                // off; 0.5 on a 720 px screen gives 270 px.
                float helpVal = (float)Math.Pow(TransitionPosition, 2);
                if (ScreenState == SharedClasses.ScreenState.TransitionOff)
                    helpVal = -helpVal;
                helpYPos = helpVal * GameSettings.Global.screenResolution.Y * 1.5f;
            }
            // BackToFront sorts by layer depth, so the back button at 0.02 appears over the band
            // at 0.021 whatever the call order.
            screenManager.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            int ind = 0;
            int catCount = 0;
            if (categories != null)
            {
                catCount = categories.Count;
            }
            for (int i = 0; i < catCount; i++)
            {
                // Guards against the list shrinking after catCount was read.
                if (categories.Count <= i)
                    break;
                PivotCategory picat = categories[i];
                if (picat != null)
                {
                    Vector2 tmpPos2 = tmpPos;
                    bool selectedPivot = false;
                    if (TransitionPosition != 0)
                    {
                        if (scrollDirection == ScrollDirection.Horizontal)
                        {
                            tmpPos2.Y = tmpPos.Y + helpYPos;
                        }
                        else
                        {
                            tmpPos2.X = tmpPos.X + helpYPos;
                        }
                        // Each following non-null category slides the opposite way.
                        helpYPos = -helpYPos;
                    }
                    picat.Draw(screenManager.SpriteBatch, tmpPos2, selectedPivot);
                    // Zero-width categories take no space, matching the measurement in
                    // HandleInput.
                    if (picat.Width != 0f)
                    {
                        if (scrollDirection == ScrollDirection.Horizontal)
                        {
                            tmpPos.X = tmpPos.X + (picat.Width + spacing);
                        }
                        else
                        {
                            tmpPos.Y = tmpPos.Y + (picat.Width + spacing);
                        }
                    }
                    ind++;
                }
            }

            // Runs inside the open sprite batch, before the band and back button are queued.
            DrawBetweenBackAndPivots(elapsedTime);

            if (DisplayBtnLine)
            {
                screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, btnLine_Rectangle, blank_srcrec, Color.Black * 0.1f * TransitionAlpha, 0f, new Vector2(), SpriteEffects.None, 0.021f);
            }

            // On the screen Back key:
            if (DisplayBackBtn)
            {
                screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, backBtn_Rectangle, backBtnSourceRectangle,
                    backBtnPressed ? Color.Black * TransitionAlpha : Color.White * TransitionAlpha, 0f, new Vector2(), SpriteEffects.None, 0.02f);
            }

            screenManager.SpriteBatch.End();
            // The pending refresh is promoted only after a frame is drawn, so the next HandleInput
            // re-measures totalWidth with the new layout.
            if (refresh_TotalWidth_ad)
            {
                refresh_TotalWidth = true;
                refresh_TotalWidth_ad = false;
            }
        }

        /// <summary>
        /// Empty hook for subclasses, called between drawing the categories and the back button.
        /// </summary>
        protected virtual void DrawBetweenBackAndPivots(float elapsedTime)
        {
        }
    }
}
