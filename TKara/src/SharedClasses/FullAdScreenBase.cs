/*
 * Runs a full-screen ad screen that is throttled by a static last-shown time shared across
 * instances. It tries an AdMob interstitial first, and when that fails or takes more than 10
 * seconds it falls back to a house ad. The house ad is either downloaded from inhouse_url or built
 * from a local texture and title, and the screen exits once every type has failed. A loading
 * spinner is drawn until an ad arrives. House ad content fades in, and the back button or gamepad
 * B closes the screen once that content is half visible. Unloading releases the ad objects and
 * raises ClosedEH, and Admob_AdListener turns the Android SDK callbacks into C# events.
 */
using Android.Content;
using Android.Gms.Ads;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Diagnostics;
using System.Net.Http;

namespace SharedClasses
{
    internal abstract class FullAdScreenBase : GameScreenBase
    {
        #region Vars

        ////admob
        private InterstitialAd admob_inter;

        private static float lastshowntime; //Set when the last full ad screen was shown. A new one waits at least lastshowntime_minwait seconds.
        /// <summary>
        /// Minimum gap in seconds between two shown ad screens, read in LoadContent.
        /// </summary>
        protected float lastshowntime_minwait = 10f;

        //inhouse_ads
        private Rectangle inhouse_srcrec;
        /// <summary>
        /// The house ad image, decoded from the download or taken from inhouse_getlocaltexture; it
        /// is null when only a title is shown.
        /// </summary>
        private Texture2D inhouse_texture;
        private string inhouse_title;
        /// <summary>
        /// Half the measured title size, used as the draw origin that centres the title and to size
        /// its tap area. It stays zero when no title was measured, and HandleInput relies on that.
        /// </summary>
        private Vector2 inhouse_title_pivot;
        private HttpClient inhouse_client; //Webclient gets stuck sometimes while using this. Hence the manual timer.
        protected abstract string inhouse_url { get; } //where to fetch the images, null if local
        protected abstract void inhouse_clicked(); //Event for when user clicks offered purchase

        //scaling
        protected abstract Texture2D inhouse_getlocaltexture();
        protected abstract string inhouse_getlocaltitle();
        protected abstract float inhouse_title_scale { get; } //Scale for the title.       

        protected SpriteFont font;

        //Loading anim
        private Vector2 loadingPosition;
        /// <summary>
        /// Centre of the loading texture, so the spinner rotates and scales about its middle.
        /// </summary>
        private Vector2 loadingOrigin;
        protected abstract float loadingScale { get; }

        //Exit button
        private static Rectangle backbtn_srcrec;
        /// <summary>
        /// On-screen back button, 20 menu-scaled pixels in from the top-left and sized by
        /// MenuScale.
        /// </summary>
        private Rectangle backbtn_rectangle;
        private bool backbtn_pressed;

        //Not loading
        private bool isAdLoading;
        /// <summary>
        /// Seconds spent on the current load attempt, reset by CreateAd and on success, and
        /// compared against isAdLoadingTimeMax in Update.
        /// </summary>
        private float isAdLoadingTime;
        private const float isAdLoadingTimeMax = 10f;
        /// <summary>
        /// Declaration order is the fallback order: AdLoadFailed adds 1 to move to the next type,
        /// and None marks the end of the chain.
        /// </summary>
        private enum AdType
        {
            AdMob,
            DefaultHouseAd,
            None
        }
        private AdType current_adtype = AdType.AdMob;

        //recieved and display
        private bool hasRecievedAd = false; //initial load finished?
        /// <summary>
        /// Set only for house ads, because an AdMob interstitial is drawn by the SDK itself;
        /// hasRecievedAd covers both types.
        /// </summary>
        private bool showContent = false; //was ad succesfull? show it and fade loader.
        private float contentAlpha = 0;

        #endregion

        #region Events

        /// <summary>
        /// Raised from UnloadContent, or once from the terminate and tombstone handlers, which then
        /// null it so it does not fire twice.
        /// </summary>
        public event EventHandler<EventArgs> ClosedEH;

        #endregion

        #region Inits

        public FullAdScreenBase()
        {
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;
            contentAlpha = 0;
            hasRecievedAd = false;
            showContent = false;
            isAdLoading = false;
            isAdLoadingTime = 0;
        }

        /// <summary>
        /// Exits straight away when another ad screen was shown less than lastshowntime_minwait
        /// seconds ago. For example, a screen shown at 100 s blocks a new one at 105 s, since 5 is
        /// less than 10. A last-shown time of 0 means none has been shown yet.
        /// </summary>
        public override void LoadContent()
        {
            if (lastshowntime > 0 && GameSettings.Global.TotalElapsedTime - lastshowntime < lastshowntime_minwait)
            {
                ExitScreen();
                base.LoadContent();
                return;
            }

            // The time is recorded before loading, so a screen whose ads all fail still blocks the
            // next one for the minimum gap.
            lastshowntime = GameSettings.Global.TotalElapsedTime;
            //Back btn
            if (backbtn_srcrec.Width == 0)
            {
                // The source rectangle is static and fetched by tile name only once; a width of 0
                // means it has not been loaded yet.
                backbtn_srcrec = GameSettings.Global.MenuMaterial.GetTileByName("btn_exit").SourceRectangle;
            }

            // With MenuScale 1.5 and a 64×64 tile, the button sits at (30, 30) and measures 96×96.
            backbtn_rectangle = new Rectangle((int)(20 * GameSettings.Global.MenuScale), (int)(20 * GameSettings.Global.MenuScale), 0, 0);
            backbtn_rectangle.Width = (int)(backbtn_srcrec.Width * GameSettings.Global.MenuScale);
            backbtn_rectangle.Height = (int)(backbtn_srcrec.Height * GameSettings.Global.MenuScale);

            //inhouse
            if (font == null)
            {
                // The font must be set before UseLocalInHouseAd measures the title.
                font = screenManager.Font;
            }

            //Anim
            loadingOrigin = new Vector2(GameSettings.Global.LoadingTexture.Width, GameSettings.Global.LoadingTexture.Height) *  0.5f;
            // The spinner is centred on the screen.
            loadingPosition = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f);

            //Try and load ad
            CreateAd(AdType.AdMob);

            // The base is loaded on both the early-exit path and the normal path.
            base.LoadContent();
        }

        #endregion

        #region Unload

        /// <summary>
        /// Releases both ad types, then notifies subscribers that the screen has closed.
        /// </summary>
        public override void UnloadContent()
        {
            UnloadAds();

            font = null;

            if (ClosedEH != null)
            {
                ClosedEH(this, EventArgs.Empty);
            }
            base.UnloadContent();
        }

        private void UnloadAds()
        {
            UnloadAd(AdType.AdMob);
            UnloadAd(AdType.DefaultHouseAd);
        }

        /// <summary>
        /// Unhooks the listener's events before disposing it, so a late SDK callback, such as one
        /// arriving after a timeout, no longer reaches this screen. Exceptions are swallowed so
        /// that unloading continues.
        /// </summary>
        private void UnloadAd(AdType adType)
        {
            try
            {
                if (adType == AdType.AdMob && admob_inter != null)
                {
                    if (admob_inter.AdListener != null)
                    {
                        ((Admob_AdListener)admob_inter.AdListener).AdLoadedEvent -= admob_AdLoadedEvent;
                        ((Admob_AdListener)admob_inter.AdListener).AdFailedToLoadEvent -= admob_AdFailedToLoadEvent;
                        ((Admob_AdListener)admob_inter.AdListener).AdClosedEvent -= admob_AdClosedEvent;

                        admob_inter.AdListener.Dispose();
                        admob_inter.AdListener = null;
                    }
                    admob_inter.Dispose();
                    admob_inter = null;
                }

                if (adType == AdType.DefaultHouseAd)
                {
                    if (inhouse_client != null)
                    {
                        try
                        {
                            // Cancelling stops a pending download that is still writing to this
                            // screen's fields.
                            inhouse_client.CancelPendingRequests();
                        }
                        catch { }
                        inhouse_client = null;
                    }
                    if (inhouse_texture != null)
                    {
                        inhouse_texture = null;
                    }
                }

            }
            catch { }
        }
        #endregion

        #region Application events

        public override void applicationDeactivated()
        {
            base.applicationDeactivated();
        }

        /// <summary>
        /// Recomputes the button and spinner placement from the new MenuScale and resolution; the
        /// button is skipped if its tile was never loaded.
        /// </summary>
        public override void ResolutionChanged()
        {
            base.ResolutionChanged();

            if (backbtn_srcrec.Width > 0)
            {
                backbtn_rectangle = new Rectangle((int)(20 * GameSettings.Global.MenuScale), (int)(20 * GameSettings.Global.MenuScale), 0, 0);
                backbtn_rectangle.Width = (int)(backbtn_srcrec.Width * GameSettings.Global.MenuScale);
                backbtn_rectangle.Height = (int)(backbtn_srcrec.Height * GameSettings.Global.MenuScale);
            }

            loadingPosition = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f);
        }

        /// <summary>
        /// ClosedEH is raised here and then nulled, so UnloadContent will not raise it a second
        /// time.
        /// </summary>
        public override void applicationWillTerminate()
        {
            if (ClosedEH != null)
            {
                ExitScreen();
                ClosedEH(this, EventArgs.Empty);
                ClosedEH = null;
            }
            base.applicationWillTerminate();
        }

        public override void applicationIsTombstoning()
        {
            if (ClosedEH != null)
            {
                ExitScreen();
                ClosedEH(this, EventArgs.Empty);
                ClosedEH = null;
            }
            base.applicationIsTombstoning();
        }

        #endregion

        #region Handle Ads progress

        /// <summary>
        /// Stops the timeout and hides the spinner. Only house ads turn on showContent, because the
        /// AdMob interstitial is shown natively.
        /// </summary>
        private void AdLoadSucceeded(AdType adType)
        {
            isAdLoading = false;
            isAdLoadingTime = 0;
            hasRecievedAd = true;
            if (adType == AdType.DefaultHouseAd)
            {
                showContent = true;
            }
        }

        /// <summary>
        /// Moves down the fallback chain after releasing whatever was partly loaded. If AdMob
        /// fails, the next type is DefaultHouseAd, which is below None and so is created; if the
        /// house ad fails, the next type is None and the screen exits.
        /// </summary>
        private void AdLoadFailed(AdType adType)
        {
            AdType newadtype = adType + 1; //skip to next
            UnloadAds();
            if (newadtype < AdType.None)
            {
                CreateAd(newadtype);
            }
            else
            {
                isAdLoading = false;
                ExitScreen(); //Just exit. Try again later.
            }
        }

        #endregion

        #region Create Ads

        /// <summary>
        /// Marks a load as in progress and resets its timer before starting. Any exception is
        /// routed to AdLoadFailed for the current type.
        /// </summary>
        private bool CreateAd(AdType adType)
        {
            isAdLoading = true;
            current_adtype = adType;
            isAdLoadingTime = 0;
            try
            {
                switch (adType)
                {
                    case AdType.AdMob:
                        // The handlers are attached before LoadAd, so every result of this request
                        // reaches the screen.
                        Admob_AdListener listener = new Admob_AdListener(Microsoft.Xna.Framework.Game.Activity);
                        listener.AdFailedToLoadEvent += admob_AdFailedToLoadEvent;
                        listener.AdClosedEvent += admob_AdClosedEvent;
                        listener.AdLoadedEvent += admob_AdLoadedEvent;

                        string ca_app_pub_string = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX"; //ad unit id
                        admob_inter = new InterstitialAd(Microsoft.Xna.Framework.Game.Activity)
                        {
                            AdUnitId = ca_app_pub_string,
                            AdListener = listener
                        };
                        AdRequest.Builder builder = new AdRequest.Builder();
                        admob_inter.LoadAd(builder.Build());
                        break;

                    case AdType.DefaultHouseAd:
                        // With no URL the local assets decide the outcome synchronously. With a
                        // URL the download runs asynchronously and reports back later, unless a
                        // texture is already held.
                        if (inhouse_url == null)
                        {
                            if (UseLocalInHouseAd())
                            {
                                AdLoadSucceeded(AdType.DefaultHouseAd);
                            }
                            else
                            {
                                AdLoadFailed(AdType.DefaultHouseAd);
                            }
                        }
                        else
                        {
                            if (inhouse_texture == null)
                            {
                                DownloadInHouseAd();
                            }
                        }
                        break;
                }
            }
            catch
            {
                AdLoadFailed(current_adtype);
            }
            return true;
        }

        /// <summary>
        /// Downloads the house ad image and decodes it into a texture. The client is kept in a
        /// field while the request runs so that UnloadAd can cancel it. Empty data or any exception
        /// falls back to the local assets, and the ad fails only if those are missing too.
        /// </summary>
        private async void DownloadInHouseAd()
        {
            try
            {
                Stopwatch watch = Stopwatch.StartNew();

                using (inhouse_client = new HttpClient())
                {
                    byte[] bDownloadData = await inhouse_client.GetByteArrayAsync(inhouse_url);

                    watch.Stop();
                    watch.Restart();

                    // The texture's own size becomes the source rectangle used for scaling in
                    // HandleInput and Draw.
                    if (bDownloadData != null && bDownloadData.Length > 0)
                    {
                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(bDownloadData))
                        {
                            inhouse_texture = Texture2D.FromStream(screenManager.GraphicsDevice, stream);
                        }

                        watch.Stop();
                        inhouse_srcrec = new Rectangle(0, 0, inhouse_texture.Width, inhouse_texture.Height);
                        AdLoadSucceeded(AdType.DefaultHouseAd);
                        showContent = true;
                    }
                    else
                    {
                        if(UseLocalInHouseAd())
                        {
                            AdLoadSucceeded(current_adtype);
                        }else
                        {
                            AdLoadFailed(current_adtype);
                        }
                    }
                }
                // The client is cleared once it has been disposed, so UnloadAd does not cancel a
                // disposed instance.
                inhouse_client = null;
            }
            catch
            {
                if (UseLocalInHouseAd())
                {
                    AdLoadSucceeded(current_adtype);
                }
                else
                {
                    AdLoadFailed(current_adtype);
                }
            }
        }
    

        /// <summary>
        /// Loads the local texture and title and measures the title. It succeeds when either one
        /// exists, so a title-only house ad is valid. An exception leaves whatever was set before
        /// it.
        /// </summary>
        private bool UseLocalInHouseAd()
        {
            try
            {
                inhouse_texture = inhouse_getlocaltexture();
                if (inhouse_texture != null)
                {
                    inhouse_srcrec = new Rectangle(0, 0, inhouse_texture.Width, inhouse_texture.Height);
                }

                inhouse_title = inhouse_getlocaltitle();
                if (inhouse_title!=null)
                {
                    inhouse_title_pivot = font.MeasureString(inhouse_title) * 0.5f;
                }
            }
            catch
            {

            }

            return inhouse_texture != null || inhouse_title != null;
        }
        #endregion

        #region Inputs

        /// <summary>
        /// Closes the screen only once house ad content is shown and at least half faded in (0.5 s
        /// at the rate used in Update). While loading, or while an AdMob ad is up, the back input
        /// does nothing.
        /// </summary>
        protected virtual void Cancel()
        {
            if (showContent && contentAlpha >= 0.5f)
            {
                ExitScreen();
            }
        }

        public override void HandleInput(InputState input)
        {                   
            backbtn_pressed = false;
            if(input.NewClick || input.IsMouseDown() || input.LastMouseDown())
            {
                // A tap counts on an area padded by 20 menu-scaled pixels on every side, which is
                // easier to hit than the drawn button.
                Rectangle tmpback = new Rectangle((int)(backbtn_rectangle.X - 20 * GameSettings.Global.MenuScale), (int)(backbtn_rectangle.Y - 20 * GameSettings.Global.MenuScale), (int)(backbtn_rectangle.Width + 40 * GameSettings.Global.MenuScale), (int)(backbtn_rectangle.Height + 40 * GameSettings.Global.MenuScale));
                if (input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, tmpback))
                {
                    Cancel();
                    backbtn_pressed = true;
                }
                else if (input.IsMouseDown() && InputHelper.ClickedOnObject(input.GetMousePosition(), backbtn_rectangle))
                {
                    // A held press on the exact button rectangle only greys the button; it does
                    // not close the screen.
                    backbtn_pressed = true;
                }
            }

            if (input.IsNewButtonRelease(Buttons.B)) //Gamepad
            {
                Cancel();
            }

            // House ad taps are checked only after loading has finished.
            if (!isAdLoading && current_adtype == AdType.DefaultHouseAd && input.NewClick)
            {
                if (inhouse_texture != null)
                {
                    // The image is fitted to the screen width and to the height left after
                    // reserving the back button's bottom at both top and bottom, then capped at
                    // MenuScale. For example, a 1200×800 screen, a button bottom of 100 and a
                    // 600×300 image give min(2, 2) = 2, which MenuScale 1.5 caps to 1.5.
                    float scale = Math.Min((GameSettings.Global.screenResolution.X / inhouse_srcrec.Width), (GameSettings.Global.screenResolution.Y - backbtn_rectangle.Bottom * 2) / inhouse_srcrec.Height);
                    scale = Math.Min(scale, GameSettings.Global.MenuScale);
                    // The tap area extends up from the centred image by 2.4 times the title's
                    // half-height, which covers the title drawn just above it.
                    Rectangle tmprec = new Rectangle((int)((GameSettings.Global.screenResolution.X - inhouse_srcrec.Width * scale) * 0.5f),
                        (int)((GameSettings.Global.screenResolution.Y - inhouse_srcrec.Height * scale) * 0.5f - inhouse_title_pivot.Y * 2.4f * inhouse_title_scale),
                        (int)(inhouse_srcrec.Width * scale),
                        (int)(inhouse_srcrec.Height * scale + (inhouse_title_pivot.Y * 2.4f * inhouse_title_scale)));
                    if (InputHelper.ClickedOnObject(input.ClickPosition, tmprec))
                    {
                        inhouse_clicked();
                    }
                }
                else if (inhouse_title_pivot.Y > 0)
                {
                    // With no image, the title is centred on screen and the tap area is its full
                    // width by one and a half times its height.
                    Rectangle tmprec = new Rectangle((int)(GameSettings.Global.screenResolution.X * 0.5f - inhouse_title_pivot.X * inhouse_title_scale),
                    (int)(GameSettings.Global.screenResolution.Y * 0.5f - inhouse_title_pivot.Y * 1.5f * inhouse_title_scale),
                     (int)(inhouse_title_pivot.X * 2 * inhouse_title_scale),
                    (int)(inhouse_title_pivot.Y * 3 * inhouse_title_scale));
                    if (InputHelper.ClickedOnObject(input.ClickPosition, tmprec))
                    {
                        inhouse_clicked();
                    }
                }
            }

            base.HandleInput(input);
        }

        #endregion

        #region Draw & Updates

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // Closes the screen when ads are globally disabled; the IsExiting check avoids calling
            // ExitScreen again each frame.
            if (!SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds && !IsExiting)
            {
                ExitScreen();
            }

            // After 10 s without a result, the current type counts as failed and the next one is
            // tried.
            if (isAdLoading)
            {
                isAdLoadingTime += elapsedTime;
                if(isAdLoadingTime > isAdLoadingTimeMax)
                {
                    AdLoadFailed(current_adtype);
                }
            }
            
            // Content fades in over one second.
            if (showContent)
            {
                contentAlpha = Math.Min(1f, contentAlpha + elapsedTime);
            }
        }

        public override void Draw(float elapsedTime)
        {
            //Always darken background and fade screen
            screenManager.FadeBackBufferToBlack(TransitionAlpha * 0.5f);

            base.Draw(elapsedTime);
            
            //still loading
            if (!showContent && !hasRecievedAd)
            {
                // The spinner shows only before any ad is received. After an AdMob success,
                // hasRecievedAd is true and showContent false, so only the dimmed background is
                // drawn under the SDK's interstitial.
                screenManager.SpriteBatch.Begin();
                screenManager.SpriteBatch.Draw(GameSettings.Global.LoadingTexture, loadingPosition, null, Color.White * 0.7f * TransitionAlpha,
                0, loadingOrigin, loadingScale, SpriteEffects.None, 0);
                screenManager.SpriteBatch.End();               
            }
            else if(showContent && contentAlpha > 0)
            {
                // While contentAlpha is below 1, the spinner fades out at the same rate the
                // content fades in.
                screenManager.SpriteBatch.Begin();
                if (contentAlpha < 1f) //fade loading out with ad
                {
                    screenManager.SpriteBatch.Draw(GameSettings.Global.LoadingTexture, loadingPosition, null, Color.White * 0.7f * (1f -contentAlpha) * TransitionAlpha,
                  0, loadingOrigin, loadingScale, SpriteEffects.None, 0);
                }

                Texture2D tex = GameSettings.Global.MenuMaterial.Texture;
                // A held press greys the button.
                screenManager.SpriteBatch.Draw(tex, backbtn_rectangle, new Rectangle?(backbtn_srcrec), backbtn_pressed ?
                  new Color(150, 150, 150) * contentAlpha * TransitionAlpha : Color.White * contentAlpha * TransitionAlpha, 0.0f, Vector2.Zero, SpriteEffects.None, 0.0f);
                if (!isAdLoading && current_adtype == AdType.DefaultHouseAd)
                {
                    Rectangle inhouse_destrec = Rectangle.Empty;
                    if (inhouse_texture != null)
                    {

                        // Same fit as in HandleInput, so the drawn image and its tap area match.
                        float scale = Math.Min((GameSettings.Global.screenResolution.X / inhouse_srcrec.Width), (GameSettings.Global.screenResolution.Y - backbtn_rectangle.Bottom * 2) / inhouse_srcrec.Height);
                        scale = Math.Min(scale, GameSettings.Global.MenuScale);
                        inhouse_destrec = new Rectangle((int)((GameSettings.Global.screenResolution.X - inhouse_srcrec.Width * scale) * 0.5f), (int)((GameSettings.Global.screenResolution.Y - inhouse_srcrec.Height * scale) * 0.5f), (int)(inhouse_srcrec.Width * scale), (int)((inhouse_srcrec.Height * scale)));
                        screenManager.SpriteBatch.Draw(inhouse_texture, inhouse_destrec, Color.White * contentAlpha * TransitionAlpha);
                    }
                    if(inhouse_title !=null)
                    {
                        Vector2 titlepos = Vector2.Zero;
                        if(inhouse_destrec.Height>0)
                        {
                            // The title's origin is its centre, so placing it one scaled
                            // half-height above the image top makes the text sit directly on the
                            // image.
                            titlepos = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, inhouse_destrec.Top - inhouse_title_pivot.Y * inhouse_title_scale);
                        }else
                        {
                            titlepos = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f);
                        }
                        screenManager.SpriteBatch.DrawString(font, inhouse_title, titlepos, Color.White * contentAlpha * TransitionAlpha, 0f, inhouse_title_pivot, inhouse_title_scale, SpriteEffects.None, 0f);
                    }
                }
                screenManager.SpriteBatch.End();
            }
          
               
        }
        #endregion

        #region AdMob

        /// <summary>
        /// The load may finish after the screen started exiting or after the ad was unloaded; in
        /// either case nothing is shown.
        /// </summary>
        private void admob_AdLoadedEvent(object sender, EventArgs e)
        {
            if (IsExiting)
            {
                return;
            }
            if (admob_inter == null)
            {
                return;
            }
            admob_inter.Show();
            AdLoadSucceeded(AdType.AdMob);
        }

        void admob_AdFailedToLoadEvent(object sender, EventArgs e)
        {
            AdLoadFailed(AdType.AdMob);
        }

        /// <summary>
        /// Closing the native interstitial closes this screen too.
        /// </summary>
        void admob_AdClosedEvent(object sender, EventArgs e)
        {
            ExitScreen();
        }

        #endregion
    }
}


namespace SharedClasses
{
    /// <summary>
    /// Forwards the AdMob SDK's loaded, failed and closed callbacks as C# events; the opened and
    /// left-application callbacks only call the base.
    /// </summary>
    public class Admob_AdListener : AdListener
    {
        private Context context;

        public event EventHandler<EventArgs> AdLoadedEvent;
        public event EventHandler<EventArgs> AdClosedEvent;
        public event EventHandler<EventArgs> AdFailedToLoadEvent;

        public Admob_AdListener(Context context)
        {
            this.context = context;

        }

        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            if (AdLoadedEvent != null)
            {
                AdLoadedEvent(null, null);
            }
        }

        public override void OnAdFailedToLoad(int errorCode)
        {
            base.OnAdFailedToLoad(errorCode);
            if (AdFailedToLoadEvent != null)
            {
                // The error code is passed as the sender, and the args are null.
                AdFailedToLoadEvent(errorCode, null);
            }
        }

        public override void OnAdClosed()
        {
            base.OnAdClosed();
            if (AdClosedEvent != null)
            {
                AdClosedEvent(null, null);
            }
        }

        public override void OnAdLeftApplication()
        {
            base.OnAdLeftApplication();
        }

        public override void OnAdOpened()
        {
            base.OnAdOpened();
        }




        /// <summary>
        /// Dropping the events releases every subscriber once the SDK object is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            AdLoadedEvent = null;
            AdFailedToLoadEvent = null;
            AdClosedEvent = null;
        }
    }
}
