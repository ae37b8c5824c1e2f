/*
 * Implements the social-points screen: three SocialPivot columns (an info tile, Facebook and
 * Twitter share tiles, and tiles that open other game modes) drawn over a dimmed backdrop and a
 * band that holds a SocialMeter. The pieces share two static flags on SocialScreen. pleaseWait
 * puts a wait overlay on tiles that are neither done nor time-locked, and when it changes each
 * pivot re-reads its tiles' done state. needRefresh also triggers that re-read and is cleared by
 * SocialScreen.Update after its base update, which then calls social_RefreshSocialPoints. Each
 * tile also recomputes its time lock on every draw from stored per-network wait dates.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using static TKara.GameSettings;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace TKara
{
    /// <summary>
    /// A tile for one social-points action on one network, or on no network when Length is passed.
    /// It shows a network or mode icon, the points icon and the point value, and overlays a done
    /// mark, a remaining-lock countdown or a please-wait notice.
    /// </summary>
    internal class SocialPivotItem : PivotMenuItem_BotLine
    {
        public SharedItem.SocialPointsType SocialPointsType { get { return socialpointstype; } }
        /// <summary>
        /// The points shown for this tile, read from Global.SocialPointsAmount at the index of the
        /// points type.
        /// </summary>
        private int pointValues;

        private SharedItem.SocialPointsType socialpointstype;
        private SharedItem.SocialNetworkEnum socialnetwork;

        /// <summary>
        /// Source rectangles are looked up by tile name in the constructor, once per item.
        /// </summary>
        private Rectangle sp_ico_srcRec;
        private Rectangle blank_srcRec;
        private Rectangle ico_done_srcRec;
        private Rectangle sp_timeico_srcRec;
        private Rectangle network_srcRec;

        /// <summary>
        /// True from construction until the first Draw, so clicks before the tile is ever drawn are
        /// ignored. Each Draw recomputes it.
        /// </summary>
        private bool isTimeLocked;
        /// <summary>
        /// Never set for tiles whose network is Length, so those stay false.
        /// </summary>
        private bool isDone;

        public SocialPivotItem(String _name, SharedClasses.PivotMenuSystem.PivotCategory _motherPivot, SharedItem.SocialPointsType _socialpointstype, SharedItem.SocialNetworkEnum _socialnetwork)
            : base(_name, _motherPivot)
        {
            isTimeLocked = true;
            socialpointstype = _socialpointstype;
            socialnetwork = _socialnetwork;
            pointValues = Global.SocialPointsAmount[(int)_socialpointstype];

            sp_ico_srcRec = Global.MenuMaterial.GetTileByName("sp_ico").SourceRectangle;
            blank_srcRec = Global.MenuMaterial.GetTileByName("blank").SourceRectangle;

            // The overlay stays off unless the network is Facebook or Twitter. Each of those sets
            // a tinted colour at 40% strength.
            use_overlayColor = false;

            // The network takes precedence over the points type when picking the icon. Any
            // combination that matches none of the five branches leaves network_srcRec at its
            // default value.
            if (_socialnetwork == SharedItem.SocialNetworkEnum.Facebook)
            {
                overlayColor = new Color(0, 89, 228) * 0.4f;
                use_overlayColor = true;
                network_srcRec = Global.MenuMaterial.GetTileByName("menuico_facebook").SourceRectangle;
            }

            else if (_socialnetwork == SharedItem.SocialNetworkEnum.Twitter)
            {
                overlayColor = new Color(0, 126, 218) * 0.4f;
                use_overlayColor = true;
                network_srcRec = Global.MenuMaterial.GetTileByName("menuico_twitter").SourceRectangle;
            }

            else if (_socialpointstype == SharedItem.SocialPointsType.winbattleagainstnewopponent)
            {
                network_srcRec = Global.MenuMaterial.GetTileByName("menuico_challenge").SourceRectangle;
            }

            else if (_socialpointstype == SharedItem.SocialPointsType.sharescoreonmywall)
            {
                network_srcRec = Global.MenuMaterial.GetTileByName("menuico_highscore").SourceRectangle;
            }

            else if (_socialpointstype == SharedItem.SocialPointsType.sharemedalonmywall)
            {
                network_srcRec = Global.MenuMaterial.GetTileByName("menuico_calender").SourceRectangle;
            }

            ico_done_srcRec = Global.MenuMaterial.GetTileByName("ico_done").SourceRectangle;
            sp_timeico_srcRec = Global.MenuMaterial.GetTileByName("sp_timeico").SourceRectangle;

            RefreshIsDone();
        }

        /// <summary>
        /// Re-reads from the global store whether these points were already earned on this network.
        /// RefreshIsDone is called by the constructor and by SocialPivot.Update.
        /// </summary>
        public void RefreshIsDone()
        {
            // Length means the tile has no network, so there is nothing to look up.
            if (socialnetwork != SharedItem.SocialNetworkEnum.Length)
                isDone = Global.socialpoints_HasValue(socialpointstype, socialnetwork);
        }

        protected override void ClickedItem(object sender, EventArgs e)
        {
            // Clicks are ignored while the tile is locked or done, and base.ClickedItem then does
            // not run either.
            if (isTimeLocked)
                return;

            if (isDone)
                return;

            // Only two points types open a share dialog here, and only on Facebook or Twitter. For
            // winbattleagainstmyopponent the message is the sp_forpoints text with the point value
            // inserted. For example, a value of 50 fills the placeholder with "50".
            if (socialpointstype == SharedItem.SocialPointsType.winbattleagainstmyopponent)
            {
                if (socialnetwork == SharedItem.SocialNetworkEnum.Facebook)
                    TeakGame.screenManager.AddScreen(new Facebook_ShareMsg(socialpointstype, string.Format(StringsBase.Get("sp_forpoints"), pointValues.ToString()), null, false));

                else if (socialnetwork == SharedItem.SocialNetworkEnum.Twitter)
                    TeakGame.screenManager.AddScreen(new Twitter_ShareMsg(socialpointstype, string.Format(StringsBase.Get("sp_forpoints"), pointValues.ToString()), null));
            }

            else if (socialpointstype == SharedItem.SocialPointsType.sharegameonwall)
            {
                if (socialnetwork == SharedItem.SocialNetworkEnum.Facebook)
                    TeakGame.screenManager.AddScreen(new Facebook_ShareMsg(socialpointstype, StringsBase.Get("sp_spreadtheword"), null, false));

                else if (socialnetwork == SharedItem.SocialNetworkEnum.Twitter)
                    TeakGame.screenManager.AddScreen(new Twitter_ShareMsg(socialpointstype, StringsBase.Get("sp_spreadtheword"), null));
            }

            // Runs for every click that passes both guards, including those for types that add no
            // screen above.
            base.ClickedItem(sender, e);
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            // The lock is cleared at the start of every frame and set again below only if this
            // network's wait date is still in the future.
            isTimeLocked = false;

            float menuScale = Global.MenuScale;

            // The base draws the tile first. Everything below is positioned from _position as
            // fractions of the pivot's item size, multiplied by menuScale.
            base.Draw(_spriteBatch, _position, _alpha, _selected);


            // The network icon is centred at half the item width and 40% of its height.
            _spriteBatch.Draw(Global.MenuMaterial.Texture,
                 new Vector2(_position.X + motherPivot.MenuItemSize.X * 0.5f * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.4f * menuScale),
                 network_srcRec, Color.White * _alpha, 0.0f,
                network_srcRec.Center(), menuScale,
                SpriteEffects.None, 0.37f);

            // The points icon sits at 1.3 item widths, so it extends past the base item size
            // toward the spacing.
            _spriteBatch.Draw(Global.MenuMaterial.Texture,
                 new Vector2(_position.X + motherPivot.MenuItemSize.X * 1.3f * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.4f * menuScale),
                 sp_ico_srcRec, Color.White * _alpha, 0.0f,
                sp_ico_srcRec.Center(), menuScale,
                SpriteEffects.None, 0.37f);

            // For battle tiles, two lines are drawn: a fifth of the value, with a dash, above the
            // full value. With integer division, 50 gives "10-" over "50", and 12 gives "2-" over
            // "12".
            if (socialpointstype == SharedItem.SocialPointsType.winbattleagainstnewopponent)
            {
                string text = (pointValues / 5).ToString() + "-";
                _spriteBatch.DrawString(TeakGame.screenManager.FontBold, text,
                    new Vector2(_position.X + motherPivot.MenuItemSize.X * 1.6f * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.31f * menuScale), Color.White * _alpha, 0, new Vector2(0, TeakGame.screenManager.FontBold.MeasureString(text).Y * 0.5f),
                    (menuScale * 0.6f), SpriteEffects.None, 0.36f);

                text = (pointValues).ToString();

                _spriteBatch.DrawString(TeakGame.screenManager.FontBold, text,
                    new Vector2(_position.X + motherPivot.MenuItemSize.X * 1.6f * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.53f * menuScale), Color.White * _alpha, 0, new Vector2(0, TeakGame.screenManager.FontBold.MeasureString(text).Y * 0.5f),
                    (menuScale * 0.6f), SpriteEffects.None, 0.36f);
            }
            else
            {
                // Every other type shows the single value, vertically centred at 40% of the item
                // height.
                string text = (pointValues).ToString();

                _spriteBatch.DrawString(TeakGame.screenManager.FontBold, text,
                    new Vector2(_position.X + motherPivot.MenuItemSize.X * 1.6f * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.4f * menuScale), Color.White * _alpha, 0, new Vector2(0, TeakGame.screenManager.FontBold.MeasureString(text).Y * 0.5f),
                    (menuScale * 0.6f), SpriteEffects.None, 0.36f);
            }

            // A done tile gets a dark 80% cover the size of the scaled back tile, plus a done icon
            // centred in the gap between this item and the next.
            if (isDone)
            {
                _spriteBatch.Draw(Global.MenuMaterial.Texture, new Rectangle((int)_position.X, (int)_position.Y, (int)(backSourceRectangle.Width * menuScale), (int)(backSourceRectangle.Height * menuScale)),
                                blank_srcRec, new Color(17, 23, 29) * 0.8f * _alpha, 0f, Vector2.Zero, SpriteEffects.None, 0.05f);

                _spriteBatch.Draw(Global.MenuMaterial.Texture,
                    new Vector2(_position.X + (motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X * 0.5f) * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.5f * menuScale),
                    ico_done_srcRec, Color.White * _alpha, 0.0f,
                    ico_done_srcRec.Center(), menuScale,
                    SpriteEffects.None, 0.04f);
            }

            // Done tiles skip the lock check entirely. The wait date is stored as ticks, keyed by
            // the network's integer value.
            if (!isDone && Global.Social_sharewaitdate.ContainsKey((int)socialnetwork))
            {
                DateTime date = new DateTime(Global.Social_sharewaitdate[(int)socialnetwork]);
                // While the date is ahead, the tile is covered and locked and shows the time left.
                // Once it has passed, the entry is removed, so later frames skip this block.
                if (date > DateTime.Now)
                {
                    _spriteBatch.Draw(Global.MenuMaterial.Texture, new Rectangle((int)_position.X, (int)_position.Y, (int)(backSourceRectangle.Width * menuScale), (int)(backSourceRectangle.Height * menuScale)),
                        blank_srcRec, new Color(17, 23, 29) * 0.8f * _alpha, 0f, Vector2.Zero, SpriteEffects.None, 0.05f);

                    isTimeLocked = true;

                    TimeSpan span = (date - DateTime.Now);

                    string text = "";

                    // Hours are shown from one hour up, and minutes below that, both truncated.
                    // For example, 90 minutes left gives TotalHours 1.5, which shows 1 h; 45
                    // minutes shows 45 min; 30 seconds shows 0 min.
                    if (span.TotalHours >= 1)
                        text = string.Format(StringsBase.Get("sp_lockedfor"), (int)span.TotalHours, "h");
                    else
                        text = string.Format(StringsBase.Get("sp_lockedfor"), (int)span.TotalMinutes, "min");

                    // The origin is half the text width, so the countdown is centred at one item
                    // width, just under the clock icon.
                    _spriteBatch.DrawString(TeakGame.screenManager.Font, text,
                    new Vector2(_position.X + motherPivot.MenuItemSize.X * 1.00f * menuScale, _position.Y + (motherPivot.MenuItemSize.Y * 0.4f + sp_timeico_srcRec.Height * 0.5f) * menuScale), Color.White * _alpha, 0, TeakGame.screenManager.Font.MeasureString(text) * new Vector2(0.5f, 0), (menuScale * 0.7f), SpriteEffects.None, 0.04f);

                    _spriteBatch.Draw(Global.MenuMaterial.Texture,
                        new Vector2(_position.X + (motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X * 0.5f) * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.4f * menuScale),
                        sp_timeico_srcRec, Color.White * _alpha, 0.0f,
                        sp_timeico_srcRec.Center(), menuScale,
                        SpriteEffects.None, 0.04f);
                }
                else
                {
                    Global.Social_sharewaitdate.Remove((int)socialnetwork);
                }
            }

            // Uses the lock value computed earlier in this same frame. The wait notice appears
            // only on tiles that could otherwise be clicked.
            if (!isTimeLocked && !isDone && SocialScreen.pleaseWait)
            {
                _spriteBatch.Draw(Global.MenuMaterial.Texture, new Rectangle((int)_position.X, (int)_position.Y, (int)(backSourceRectangle.Width * menuScale), (int)(backSourceRectangle.Height * menuScale)),
                        blank_srcRec, new Color(17, 23, 29) * 0.8f * _alpha, 0f, Vector2.Zero, SpriteEffects.None, 0.05f);

                string text = StringsBase.Get("user_pleasewait").ToUpper();
                _spriteBatch.DrawString(TeakGame.screenManager.FontBold, text,
                    new Vector2(_position.X + motherPivot.MenuItemSize.X * 1.00f * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.5f * menuScale), Color.White * _alpha, 0, TeakGame.screenManager.FontBold.MeasureString(text) * 0.5f,
                    (menuScale * 0.6f), SpriteEffects.None, 0.04f);
            }
        }
    }

    /// <summary>
    /// A non-clickable info tile drawn on the dark 310x150 tile. It shows an info icon and the
    /// sp_earnbysharing text at 40% of the item alpha.
    /// </summary>
    internal class ShareScoreInfoPivotItem : SharedClasses.PivotMenuSystem.PivotMenuItem
    {
        private Rectangle menuico_info_srcRec;
        public ShareScoreInfoPivotItem(String _name, SharedClasses.PivotMenuSystem.PivotCategory _motherPivot) 
            : base (_name, _motherPivot, null, Global.MenuMaterial.GetTileByName("menutile_310x150_dark").SourceRectangle)
        {
            menuico_info_srcRec = Global.MenuMaterial.GetTileByName("menuico_info").SourceRectangle;
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            float menuScale = Global.MenuScale;

            base.Draw(_spriteBatch, _position, _alpha, _selected);

            // The icon sits at 30% of the item width. The text starts at 55% and is left-aligned
            // and vertically centred.
            _spriteBatch.Draw(Global.MenuMaterial.Texture,
                 new Vector2(_position.X + motherPivot.MenuItemSize.X * 0.3f * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.5f * menuScale),
                 menuico_info_srcRec, Color.White * _alpha, 0.0f,
                menuico_info_srcRec.Center(), menuScale,
                SpriteEffects.None, 0.37f);

             string text = StringsBase.Get("sp_earnbysharing");
                 _spriteBatch.DrawString(TeakGame.screenManager.FontBold, text,
                     new Vector2(_position.X + motherPivot.MenuItemSize.X * 0.55f * menuScale, _position.Y + motherPivot.MenuItemSize.Y * 0.5f * menuScale), Color.White * 0.4f * _alpha, 0, new Vector2(0, TeakGame.screenManager.FontBold.MeasureString(text).Y * 0.5f),
                     (menuScale * 0.4f), SpriteEffects.None, 0.36f);
        }
    }

    /// <summary>
    /// One column of the social screen. Its tiles are chosen by the pivot type, and it refreshes
    /// their done state when the shared flags call for it.
    /// </summary>
    internal class SocialPivot : SharedClasses.PivotMenuSystem.PivotCategory
    {
        /// <summary>
        /// The pleaseWait value seen at the last refresh, used to detect changes. It starts false.
        /// </summary>
        private bool last_pleaseWait;
        public SocialPivot(String _name, PivotMenuScreen _motherScreen, SocialScreen.SocialPivotType _socialpivottype)
            : base(_name, _motherScreen)
        {

            // info holds the single info tile. share holds the Facebook and Twitter tiles for
            // sharing the game. more holds network-less tiles for a battle, a shared score and a
            // shared medal.
            if (_socialpivottype == SocialScreen.SocialPivotType.info)
            {
                AddMenuItem(new ShareScoreInfoPivotItem(null, this));
            }

            else if (_socialpivottype == SocialScreen.SocialPivotType.share)
            {
                // Share tiles also subscribe to spi_Selected, but none of its branches match
                // sharegameonwall. Their dialogs come only from SocialPivotItem.ClickedItem.
                SocialPivotItem newPivotItem = new SocialPivotItem(StringsBase.Get("sp_shareonfb"), this, GameSettings.SharedItem.SocialPointsType.sharegameonwall, GameSettings.SharedItem.SocialNetworkEnum.Facebook);
                newPivotItem.Selected += new EventHandler<EventArgs>(spi_Selected);
                AddMenuItem(newPivotItem);

                newPivotItem = new SocialPivotItem(StringsBase.Get("sp_shareontw"), this, GameSettings.SharedItem.SocialPointsType.sharegameonwall, GameSettings.SharedItem.SocialNetworkEnum.Twitter);
                newPivotItem.Selected += new EventHandler<EventArgs>(spi_Selected);
                AddMenuItem(newPivotItem);
            }

            else if (_socialpivottype == SocialScreen.SocialPivotType.more)
            {
                SocialPivotItem newPivotItem = new SocialPivotItem(StringsBase.Get("sp_winabattle"), this, GameSettings.SharedItem.SocialPointsType.winbattleagainstnewopponent, GameSettings.SharedItem.SocialNetworkEnum.Length);
                newPivotItem.Selected += new EventHandler<EventArgs>(spi_Selected);
                AddMenuItem(newPivotItem);

                newPivotItem = new SocialPivotItem(StringsBase.Get("sp_shareascore"), this, GameSettings.SharedItem.SocialPointsType.sharescoreonmywall, GameSettings.SharedItem.SocialNetworkEnum.Length);
                newPivotItem.Selected += new EventHandler<EventArgs>(spi_Selected);
                AddMenuItem(newPivotItem);

                newPivotItem = new SocialPivotItem(StringsBase.Get("sp_shareamedal"), this, GameSettings.SharedItem.SocialPointsType.sharemedalonmywall, GameSettings.SharedItem.SocialNetworkEnum.Length);
                newPivotItem.Selected += new EventHandler<EventArgs>(spi_Selected);
                AddMenuItem(newPivotItem);
            }
        }

        /// <summary>
        /// Each handled type calls ExitScreens with MainMenuScreen and then pushes the screen where
        /// those points are earned. The sender must be a SocialPivotItem, or the cast throws.
        /// </summary>
        void spi_Selected(object sender, EventArgs e)
        {
            SocialPivotItem socialPivotItem = (SocialPivotItem)sender;
            if (socialPivotItem.SocialPointsType == SharedItem.SocialPointsType.winbattleagainstnewopponent)
            {
                motherScreen.ScreenManager.ExitScreens(typeof(MainMenuScreen));
                motherScreen.ScreenManager.AddScreen(new ChallengesScreen());
            }
            else if (socialPivotItem.SocialPointsType == SharedItem.SocialPointsType.sharescoreonmywall)
            {
                motherScreen.ScreenManager.ExitScreens(typeof(MainMenuScreen));
                motherScreen.ScreenManager.AddScreen(new ScoreAttackMenuScreen(GameMode.None));
            }
            else if (socialPivotItem.SocialPointsType == SharedItem.SocialPointsType.sharemedalonmywall)
            {
                motherScreen.ScreenManager.ExitScreens(typeof(MainMenuScreen));
                // Opens the day screen for today's day of the month.
                motherScreen.ScreenManager.AddScreen(new DC_DayScreen(DateTime.Now.Day));
            }

        }

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
            base.LoadContent(_content);
        }

        public override void Update(float _elapsedTime)
        {
            // Refreshes when pleaseWait has toggled since the last refresh or when needRefresh is
            // set. Null entries and tiles of other types, such as the info tile, are skipped.
            if (SocialScreen.pleaseWait != last_pleaseWait || SocialScreen.needRefresh)
            {
                foreach (SharedClasses.PivotMenuSystem.PivotMenuItem item in menuItems)
                {
                    if (item != null && item is SocialPivotItem)
                        ((SocialPivotItem)item).RefreshIsDone();
                }
                last_pleaseWait = SocialScreen.pleaseWait;
            }

            base.Update(_elapsedTime);
        }

        public override void ResolutionChanged()
        {
            // In vertical mode the column is two tiles wide, filled left to right. In horizontal
            // mode it is two rows tall on a phone and three otherwise, filled top to bottom.
            if (motherScreen.scrollDirection == PivotMenuScreen.ScrollDirection.Vertical)
            {
                maxColumns = 2;
                sortDirection = SortDirection.LeftToRight;
            }
            else
            {
                maxRows = Global.IsPhone ? 2 : 3;
                sortDirection = SortDirection.TopToBottom;
            }

            base.ResolutionChanged();
        }
    }


    /// <summary>
    /// Hosts the three social columns and draws the dimmed backdrop and the meter band beneath
    /// them.
    /// </summary>
    internal class SocialScreen : PivotMenuScreen
    {
        /// <summary>
        /// Shared by every tile and pivot on this screen. The constructor resets it to false.
        /// </summary>
        public static bool pleaseWait;
        /// <summary>
        /// Not reset by the constructor. It stays set until this screen's Update clears it.
        /// </summary>
        public static bool needRefresh;

        /// <summary>
        /// Created in LoadContent and released in UnloadContent. DrawBetweenBackAndPivots uses it,
        /// so it is only valid between those two calls.
        /// </summary>
        private SocialMeter socialMeter;

        private Rectangle menuline_srcRec;

        public SocialScreen()
            : base()
        {
            // Columns are added in info, share, more order.
            categories.Add(new SocialPivot("", this, SocialPivotType.info));
            categories.Add(new SocialPivot("", this, SocialPivotType.share));
            categories.Add(new SocialPivot("", this, SocialPivotType.more));

            DisplayBackBtn = true;

            pleaseWait = false;

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            EnabledGestures = GestureType.Tap | GestureType.Hold;
        }

        // Initilise the pivot menu
        public override void LoadContent()
        {
            // Sets the scroll direction before base.LoadContent runs.
            ResolutionChanged();

            // LoadContent is called on the meter right after it is created.
            socialMeter = new SocialMeter();
            socialMeter.LoadContent();

            menuline_srcRec = Global.MenuMaterial.GetTileByName("menuline").SourceRectangle;
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            socialMeter = null;
            base.UnloadContent();
        }

        public override void ResolutionChanged()
        {
            if (Global.UseVerticalMenu)
                scrollDirection = ScrollDirection.Vertical;
            else
                scrollDirection = ScrollDirection.Horizontal;

            base.ResolutionChanged();

            // Set after the base call so the base cannot overwrite it. Vertical layouts get no
            // spacing.
            if (scrollDirection == ScrollDirection.Vertical)
            {
                spacing = 0f;
            }
        }

        protected override void OnCancel()
        {
            // Repeated cancels while the screen is already exiting are ignored, so ExitScreen is
            // not called twice.
            if (IsExiting)
                return;
            this.ExitScreen();
            base.OnCancel();
        }
        public override void HandleInput(InputState input)
        {
            // Input is dropped during the exit transition.
            if (IsExiting)
                return;

            base.HandleInput(input);
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            // Profile info is shown only while this screen is on top and uncovered.
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                this.ScreenManager.DisplayProfileInfo();
            }

            // The flag is cleared before the refresh call. A refresh that sets it again is then
            // handled on the next update.
            if (needRefresh)
            {
                needRefresh = false;
                Global.social_RefreshSocialPoints();
            }
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }

        protected override void DrawBetweenBackAndPivots(float elapsedTime)
        {
            // Dims the whole screen at 70%, scaled by the transition.
            screenManager.DrawRectangle(new Rectangle(0, 0, Global.screenResolution.X, Global.screenResolution.Y), Color.Black * 0.7f * TransitionAlpha);

            // The band is 94 units tall, multiplied by the menu scale.
            float height = 94 * Global.MenuScale;

            // The band follows the back button as the screen moves in. At TransitionPosition 0 its
            // centre lines up with the back button's centre.
            float bandBottom = ((1f - TransitionPosition) * BackBtn_Rectangle.Bottom) - BackBtn_Rectangle.Height * 0.5f + height * 0.5f;
            // For example, with a back button whose Bottom is 100 and Height is 60, at scale 1:
            // height is 94; at position 0, bandBottom is 100 - 30 + 47 = 117 and bandTop is 23,
            // centred on 70. At position 1, bandBottom is -30 + 47 = 17, so the band is mostly
            // above the screen.
            float bandTop = bandBottom - height;

            // The band is drawn as a dark strip across the full width.
            screenManager.SpriteBatch.Draw(Global.MenuMaterial.Texture, new Rectangle(0, (int)bandTop, Global.screenResolution.X, (int)height),
              ScreenManager.Blank_srcRec, Color.Black * 0.65f * TransitionAlpha, 0f, Vector2.Zero, SpriteEffects.None, 0.029f);

            // A line is drawn on the band's top and bottom edges. Each is stretched to screen
            // width by scaling X by the resolution over the tile width, and the top one is
            // mirrored.
            screenManager.SpriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(Global.screenResolution.X * 0.5f, bandTop), menuline_srcRec, Color.White * TransitionAlpha,
               0.0f, menuline_srcRec.Center(), new Vector2((float)Global.screenResolution.X / (float)menuline_srcRec.Width, Global.MenuScale),
               SpriteEffects.FlipHorizontally, 0.028f);

            screenManager.SpriteBatch.Draw(Global.MenuMaterial.Texture, new Vector2(Global.screenResolution.X * 0.5f, bandBottom), menuline_srcRec, Color.White * TransitionAlpha,
               0.0f, menuline_srcRec.Center(), new Vector2((float)Global.screenResolution.X / (float)menuline_srcRec.Width, Global.MenuScale),
               SpriteEffects.None, 0.028f);


            // With x at 0, the meter spans the full screen width and is centred horizontally.
            float x = 0;
            float width = Global.screenResolution.X - x;
            // On screens narrower than 900 pixels, the meter is centred half a band height below
            // the band; otherwise it is centred inside the band.
            socialMeter.Draw(screenManager.SpriteBatch, new Vector2(x + width * 0.5f, Global.screenResolution.X < 900 ? bandBottom + height * 0.5f : bandTop + height * 0.5f),
                Global.MenuScale, width, TransitionAlpha, 0.027f);
            
            base.DrawBetweenBackAndPivots(elapsedTime);
        }

        #region SocialPivotType enum

        /// <summary>
        /// Selects which tiles a SocialPivot builds; the screen uses each value once.
        /// </summary>
        public enum SocialPivotType
        {
            info,
            share,
            more,
        }

        #endregion
    }
}
