/*
 * Holds app-wide game settings and Android platform helpers as an XNA game component, and
 * publishes the instance through the static GlobalBase. The constructor records the title, flags
 * low-memory devices and creates the global services, service, save and push managers plus the
 * input state. InitializeComponent must run afterwards to set the ready flag, and Update only
 * reaches the base component once that flag is set. Each frame Update ticks the save, global
 * services and service managers, and the in-app purchase manager once one has been assigned. The
 * remaining methods derive zoom and menu scale, wrap Android dialogs, toasts and intents, and
 * validate text, while Dispose tears down the managers and clears global and static state.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;

using Android.App;
using Android.Content;
using Android.Content.PM;


namespace SharedClasses
{
    // Generic Game Settings
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    [System.Reflection.Obfuscation(Feature = "properties renaming")]
    public abstract class GameSettingsBase : Microsoft.Xna.Framework.GameComponent
    {
        // Generic setting values
        public string TitleName = "UntitledGame";

        /// <summary>
        /// SetIsLowMemoryDevice writes this flag through GameSettings.Global and only ever sets it
        /// to true.
        /// </summary>
        public bool IsLowMemoryDevice=false;
        public bool IsTrial = false;
        public bool IsPlaying;
        public bool CustomMusic;
        public Texture2D LoadingTexture;
        public string texturesFolder = "Textures";
        public string fontsFolder = "Fonts";

        /// <summary>
        /// InitializeComponent resets both volumes to 1, which is full volume.
        /// </summary>
        public float musicVolume = 1.0f;
        public float sfxVolume = 1.0f;

        public bool isXbox = false;
        public bool useMouse = false;
        public bool useGamePad = false;
        public bool useSteamController = false;
        public bool useTouchScreen = false;
        public bool useMouseTouchScreen = false;
        public bool TrackMultipleTouches = false;

        public bool hasPlayedBefore = false;

        public bool VSync = false;
        public bool FullHDTextures = false;
        public bool IsPhone = true;
        public bool TinyTablet = false;

        /// <summary>
        /// SetResolution overwrites this with 1280x720 and derives Zoom, ZoomFullHD and MenuScale
        /// from it.
        /// </summary>
        public Point screenResolution = new Point(1280, 720);
        public float Zoom = 1f;
        public float MenuScale = 1.0f;
        public float ZoomFullHD = 1f;
        public float Scale = 1f;

        /// <summary>
        /// SetDPIScale fills this from the Android display density, and SetResolution uses it as
        /// the upper bound of MenuScale.
        /// </summary>
        public float DPIScale = 1f;

        public bool GameIsExiting = false;

        public string HostType = "Android";
        public int gamepad_Host = -1;
        /// <summary>
        /// Read-only view of gamepad_Host, which starts at -1.
        /// </summary>
        public int Host { get { return gamepad_Host; }}
        public int GameId = -1;

        public bool HasFocus = true;

        public bool GameIsRunningSlow = false;

        public int username_MaxNrOfCharacters=30;
        public int username_MinNrOfCharacters=3;

        /// <summary>
        /// Lists the same special characters that the ContainsIlligalPasswordCharacter pattern
        /// accepts besides letters and digits.
        /// </summary>
        public string password_AllowedSpecialCharacters = "!?@#¤$£+-_";

        /// <summary>
        /// Constructs a new GameSettings component.
        /// </summary>
        /// <param name="game">The Game to associate this component with.</param>
        public GameSettingsBase(Game g, string _gameName) : base(g)
        {
            this.TitleName = _gameName;
            // GlobalBase points at the most recently constructed instance, so constructing a
            // second one replaces the global reference.
            GlobalBase = this;

            IsInitialized_Ready = false;
            hasPlayedBefore = false;

            // Runs before the managers are created and only needs the Android activity, not the
            // graphics device.
            SetIsLowMemoryDevice();
                       
            // Create new managers
            GlobalServicesManager = new GlobalServicesManager();
            ServiceManager = new ServiceManager();
            SaveManager = new SaveManager();
            PushManager = new PushManager();
            inputState = new InputState();



        }
     

        /// <summary>
        /// Clears the ready flag, so Update stops calling the base component until
        /// InitializeComponent runs again, and resets saved data through SaveManager.
        /// </summary>
        public void Reset() {
            IsInitialized_Ready = false;
            hasPlayedBefore = false;

            SaveManager.Reset ();

        }

        /// <summary>
        /// Disposes of any component resources.
        /// </summary>
        /// <param name="disposing">true if disposing; false otherwise.</param>
        protected override void Dispose(bool disposing)
        {
            // Cleared first so that IsInitialized reports false while the managers below are torn
            // down.
            IsInitialized_Ready = false;

            GlobalServicesManager.Dispose();
            PushManager.Dispose();
            ServiceManager.Dispose();
            SaveManager.Dispose();
            // Cleared only after the managers are disposed; anything that reads GlobalBase
            // afterwards sees null.
            GlobalBase = null;

            // The drawing manager and the category font are held in statics rather than by this
            // instance, so they are released here explicitly.
            FloodedRenderEngine.Drawing.DrawingManager.Dispose ();
            PivotMenuSystem.PivotCategory.font = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes the Android display density to GameSettings.Global.DPIScale; density is 1.0 at
        /// the baseline density and 2.0 at twice that.
        /// </summary>
        protected static void SetDPIScale(){
            GameSettings.Global.DPIScale = Microsoft.Xna.Framework.Game.Activity.Resources.DisplayMetrics.Density;

        }

        public int MaxTextureSize {
            get {

                // Zero means not yet measured; a probe that fails at the first size also yields 0,
                // so the probe runs again on the next read.
                if (maxTextureSize == 0) {
                    maxTextureSize = CalculateMaxTextureSize ();
                }

                return maxTextureSize;
            }
        }

        /// <summary>
        /// Finds the largest width the device accepts by creating one-pixel-high textures of widths
        /// 2^8 up to 2^19, each followed by the same width plus one, and stops at the first
        /// creation that throws. For example, if 4096 and 4097 succeed but 8192 throws, the result
        /// is 4097; if 256 already fails, the result is 0.
        /// </summary>
        private int CalculateMaxTextureSize() {

            int maxSize = 0;
            for (int i = 8; i < 20; i++) {

                try {
                    int textureWidth = (int)Math.Pow ((double)2, (double)i);
                    new Texture2D (this.Game.GraphicsDevice, textureWidth, 1);
                    maxSize = textureWidth;


                    // The odd width probes non-power-of-two support; if it throws, the loop ends
                    // with the preceding power of two as the result.
                    textureWidth = textureWidth + 1;
                    new Texture2D (this.Game.GraphicsDevice, textureWidth, 1);
                    maxSize = textureWidth;



                } catch {
                    break;
                }


            }

            return maxSize;
        }


        // MARK - LowMemoryDevice
        public void SetIsLowMemoryDevice(){

            Android.App.ActivityManager.MemoryInfo mi = new Android.App.ActivityManager.MemoryInfo();
            Android.App.ActivityManager activityManager = (Android.App.ActivityManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService (Android.Content.Context.ActivityService);
            activityManager.GetMemoryInfo (mi);
            // AvailMem is in bytes, and dividing by 1048576 gives whole megabytes.
            long availableMegs = mi.AvailMem / 1048576L;

                Android.Util.DisplayMetrics metrics = Microsoft.Xna.Framework.Game.Activity.Resources.DisplayMetrics;

                // Under 90 MB available, or a longer screen side of 480 pixels or fewer, counts as
                // low memory; for example, an 800x480 screen qualifies even with plenty of free
                // memory.
                if (availableMegs < 90 || Math.Max (metrics.WidthPixels, metrics.HeightPixels) <= 480) {

                    GameSettings.Global.IsLowMemoryDevice = true;

                }
        }

        public virtual Point SetResolution(int preferredWidth, int preferredHeight) {


            screenResolution = new Point (1280, 720);

            // With the fixed 1280x720 resolution, Zoom is 1280 / 1280 = 1 and ZoomFullHD below is
            // 1280 / 1920 ≈ 0.667.
            Zoom = (screenResolution.X) / 1280.0f;

            Point _screensize_new = new Point (screenResolution.X, screenResolution.Y);
            texturesFolder = "Textures";
            Scale = 1f;
            SetDPIScale ();

            ZoomFullHD = ((float)screenResolution.X) / 1920f;

            // With the fixed 1280x720 resolution this is false, so phones take the two-row
            // landscape branch.
            bool portrait = screenResolution.Y > screenResolution.X ? true : false;
            float height =0;

            // Title space counts toward the menu height only when the category title is drawn.
            float titleHeight = PivotMenuSystem.PivotCategory.drawTitle ? PivotMenuSystem.PivotCategory.titleHeight : 0f;

            // Menu height is one item height plus spacing, times the number of visible rows, plus
            // the title. Portrait phones and non-phones use three rows; landscape phones use two.
            if (IsPhone) {
                if (portrait) {
                    height = (PivotMenuSystem.PivotCategory.default_menuItemSize.Y + PivotMenuSystem.PivotCategory.default_menuItemSpacing.Y) * 3 + titleHeight;

                } else {
                    height = (PivotMenuSystem.PivotCategory.default_menuItemSize.Y + PivotMenuSystem.PivotCategory.default_menuItemSpacing.Y) * 2 + titleHeight;
                }
            } else {
                height = (PivotMenuSystem.PivotCategory.default_menuItemSize.Y+PivotMenuSystem.PivotCategory.default_menuItemSpacing.Y) * 3 + titleHeight;
            }
            // MenuScale never exceeds DPIScale and is capped so that 1.5 menu heights fit the
            // screen height. For example, rows of 100 units, two rows and no title give a height
            // of 200, and 720 / 300 = 2.4, so MenuScale is min(DPIScale, 2.4).
            MenuScale = Math.Min (DPIScale, (screenResolution.Y) / (height * 1.5f));

            return _screensize_new;

        }


        /// <summary>
        /// Large or bigger screen layouts count as tablets outright. Normal layouts are tablets
        /// only if the computed diagonalInches exceeds 5.5 in landscape or 3 in portrait. Smaller
        /// layouts, and any exception while measuring, give false.
        /// </summary>
        public static bool IsTabletDevice(Context activityContext)
        {
            if ((activityContext.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask) >= ScreenLayout.SizeLarge)
                return true;

            if ((activityContext.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask) >= ScreenLayout.SizeNormal)
            {
                try
                {                
                    Android.Util.DisplayMetrics metrics = activityContext.Resources.DisplayMetrics;

                    double diagonalInches = 0d;
                    if (metrics.WidthPixels > metrics.HeightPixels)
                        diagonalInches = Math.Abs(metrics.WidthPixels / (metrics.Xdpi * metrics.Density));
                    else
                        diagonalInches = Math.Abs(metrics.WidthPixels / (metrics.Ydpi * metrics.Density));

                    if (activityContext.Resources.DisplayMetrics.WidthPixels > activityContext.Resources.DisplayMetrics.HeightPixels)
                    {
                        if (diagonalInches > 5.5)
                            return true;
                    }
                    else
                    {
                        if (diagonalInches > 3)
                            return true;
                    }
                }
                catch
                {
                }
            }

            return false;
        }

        // Informs the user that an action has been made. This should be along the lines of voice recorded, photo captured.
        public void DisplayToast(string _message)
        {

            // A null message becomes empty before the short toast is shown on the game activity.
            if (_message == null) {
                _message = "";
            }

            Android.Widget.Toast.MakeText (Microsoft.Xna.Framework.Game.Activity, _message, Android.Widget.ToastLength.Short).Show ();

        }

        public virtual void DisplayMessage(string message) {
            // Uses a single space as the title.
            DisplayMessage (" ", message);
        }
        public virtual void DisplayMessage(string title, string message) {

            MessageBox.Show(message, title);
        }




        public delegate void DisplayQuestionEventHandler(object sender, DisplayQuestionEventArgs e);

        public class DisplayQuestionEventArgs : EventArgs 
        {
            public QuestionMessageBoxResult result;

            public DisplayQuestionEventArgs()
            {
                 
            }
        }


        /// <summary>
        /// OK and Cancel are the only outcomes passed to DisplayQuestionMessageEH subscribers.
        /// </summary>
        public enum QuestionMessageBoxResult
        {
            OK = 0,
            Cancel = 1,
        }


        /// <summary>
        /// Raised once per answered DisplayQuestionMessage dialog, with the user's choice in the
        /// event args.
        /// </summary>
        public event DisplayQuestionEventHandler DisplayQuestionMessageEH;


        /// <summary>
        /// Shows an OK/Cancel box with custom button labels and returns at once. The answer arrives
        /// later through DisplayQuestionMessageEH, and any result other than OK is reported as
        /// Cancel.
        /// </summary>
        public virtual void DisplayQuestionMessage(string _title, string _message, string _okTitle, string _cancelTitle) {

            MessageBox.Show(_title, _message, new EventHandler<MessageBoxEventArgs>(
                delegate(object s, MessageBoxEventArgs args) {

                    if (args.Result == MessageBoxResult.OK) { 
                        OnDisplayQuestionMessage(QuestionMessageBoxResult.OK);
                    } else {
                        OnDisplayQuestionMessage(QuestionMessageBoxResult.Cancel);
                    }

                }), MessageBoxButton.OKCancel, _okTitle, _cancelTitle);
            
        }

        protected void OnDisplayQuestionMessage(QuestionMessageBoxResult result)
        {
            // Copying to a local keeps a subscriber that unsubscribes between the null check and
            // the call from causing a null invocation.
            var handler = DisplayQuestionMessageEH;

            // Event will be null if there are no subscribers 

            if (handler != null)
            {
                handler(this, new DisplayQuestionEventArgs() { result = result });
            }
        }


        // Opens a compose mail window
        public void OpenComposeEmail(string _body, string _subject, string _toMail) {

            try {
                // ActionSend with the message/rfc822 type lets mail apps handle the intent. The
                // recipient goes in as a one-element array, and any failure to start the activity
                // is ignored.
                var email = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                email.PutExtra(Android.Content.Intent.ExtraEmail, new string[]{_toMail});
                email.PutExtra(Android.Content.Intent.ExtraSubject, _subject);
                email.PutExtra(Android.Content.Intent.ExtraText, _body);
                email.SetType("message/rfc822");
                Microsoft.Xna.Framework.Game.Activity.StartActivity(email);
            } catch {
            }

        }


        /// <summary>
        /// Opens the app's store page, built from its package name, then records Rating_hasReminded
        /// in the default shared preferences; a failure while saving that flag is ignored.
        /// </summary>
        public void OpenStoreReview() {
            var url = "https://play.google.com/store/apps/details?id=" + Microsoft.Xna.Framework.Game.Activity.PackageName;
            Microsoft.Xna.Framework.Game.Activity.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url)));

            try {
                Android.Content.ISharedPreferencesEditor editor = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Microsoft.Xna.Framework.Game.Activity.ApplicationContext).Edit();
                editor.PutBoolean ("Rating_hasReminded", true);
                editor.Commit ();
            } catch {
            }

        }



        public void OpenComposeSMS(string _body, string _toNr) {
            try {

                // Posting to the application's synchronization context runs the intent later on
                // the Android main thread. This method therefore returns before the composer
                // opens, and errors inside the posted callback are swallowed there.
                Android.App.Application.SynchronizationContext.Post ((_) =>
                    {
                        try
                        {
                            // The smsto URI carries the number, and the sms_body extra carries the
                            // prefilled text.
                            Android.Net.Uri smsToUri = Android.Net.Uri.Parse(string.Format("smsto:{0}",_toNr));
                            Android.Content.Intent smsIntent = new Android.Content.Intent(Android.Content.Intent.ActionSendto, smsToUri);
                            smsIntent.PutExtra("sms_body", _body);
                            Microsoft.Xna.Framework.Game.Activity.StartActivity(smsIntent);
                        }
                        catch {
                        }
                    }
                    , null);
                
            } catch {
            }
        }


        public void OpenUrl(string url) {

            try {
                // A malformed URL, or no app to handle the view intent, is ignored.
                Microsoft.Xna.Framework.Game.Activity.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url)));
            } catch {
            }
        }

        /// <summary>
        /// Sorts scores highest first, with null entries last. For example, x.score_raw 50 against
        /// y.score_raw 80 returns 1, putting y first; equal scores return 0.
        /// </summary>
        public static int CompareScores(ScoreboardEntry x, ScoreboardEntry y) { 


            if (x == null) {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                if (y == null)
                {
                    return -1;
                }
                else
                {
                    if (x.score_raw > y.score_raw)
                    {
                        return -1;
                    }
                    else
                    {
                        if (y.score_raw > x.score_raw)
                        {
                            return 1;
                        }
                        else
                        {
                            return 0;
                        }
                    }
                }
            }
        }




        public override void Initialize()
        {


            base.Initialize();
        }

        public virtual void InitializeComponent(ContentManager _contentManager) {
            InitializeComponent (_contentManager, false);
        }

        /// <summary>
        /// Stores the content manager, resets exit, focus and volume state, and initializes
        /// SaveManager with the tombstoning flag. Only then does it mark the component ready, which
        /// IsInitialized and the base call in Update depend on.
        /// </summary>
        public virtual void InitializeComponent(ContentManager _contentManager, bool _isTombstoning) {


            contentManager = _contentManager;

            isXbox = false;
            GameIsExiting = false;

            sfxVolume = 1f;
            musicVolume = 1f;
            HasFocus = true;

            SaveManager.Initialize(_isTombstoning);

            IsInitialized_Ready = true;
        }


        /// <summary>
        /// Returns the executing assembly's version, or an empty string if it cannot be read.
        /// </summary>
        public static string GetVersionString(){
            string versionString = string.Empty;
            try {
                versionString = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            } catch {
            }

            return versionString;
        }

        public string ToDrawableString(string text)
        {
            return ToDrawableString(text, -1);
        }

        public static bool ContainsIlligalUsernameCharacter(string text)
        {
            // Returns true when text has any character outside ASCII letters and digits. An empty
            // string also returns true, because the pattern needs at least one character, and a
            // null text makes Regex.IsMatch throw.
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex ("^[abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789]+$");

            if (rgx.IsMatch (text) == false) {
                return true;
            }
            return false;
        }


        public static bool ContainsIlligalDisplaynameCharacter(string text)
        {

            // Like the username check, but spaces and parentheses are also allowed.
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex ("^[abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789( )]+$");

            if (rgx.IsMatch (text) == false) {
                return true;
            }
            return false;
        }


        public static bool ContainsIlligalPasswordCharacter(string text)
        {

            // Accepts letters, digits and the characters listed in
            // password_AllowedSpecialCharacters; the hyphen is escaped so it is a literal rather
            // than a range.
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex ("^[abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!?@#¤$£+\\-_]+$");

            if (rgx.IsMatch (text) == false) {
                return true;
            }
            return false;
        }

        public static bool ContainsIlligalEmailCharacter(string text)
        {

            // Only letters, digits, underscore, at sign and dot are allowed, so a plus or a hyphen
            // counts as illegal.
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex ("^[abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_@.]+$");

            if (rgx.IsMatch (text) == false) {
                return true;
            }
            return false;
        }

        public bool IsValidEmail(string strIn)
        {
            // Requires a local part of word characters, hyphens and dots, then either a bracketed
            // dotted IP prefix or dot-terminated domain labels. It must end in 2 to 4 letters or 1
            // to 3 digits, with an optional closing bracket, so a one-letter ending fails.
            return System.Text.RegularExpressions.Regex.IsMatch(strIn, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");

        }


        public bool IsInitialized{ get { return IsInitialized_Ready; } }

        /// <summary>
        /// Updates the Game Settings.
        /// </summary>
        /// <param name="gameTime">Time passed since the last call to Update.</param>
        public override void Update(GameTime gameTime)
        {
            // Most managers get the elapsed time as float seconds; ServiceManager takes the
            // GameTime itself.
            float t = (float)gameTime.ElapsedGameTime.TotalSeconds;

            SaveManager.Update (t);
            GlobalServicesManager.Update (t);
            ServiceManager.Update (gameTime);

            // Only assigning InAppPurchaseManager sets this flag, so no purchase update happens
            // before one is assigned.
            if (has_InAppPurchaseManager) {
                inAppPurchaseManager.Update (t);
            }


            // The managers above tick even before initialization; only the base component update
            // waits for InitializeComponent.
            if (IsInitialized_Ready == false) {
                return;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Assigned by the constructor and cleared in Dispose.
        /// </summary>
        public static GameSettingsBase GlobalBase;
        public GlobalServicesManager GlobalServicesManager;
        public ServiceManager ServiceManager;
        public SaveManager SaveManager;
        public PushManager PushManager;

        public SolneRix.MinetixGamesServiceReference.UserData GetOnlineUser() {
            if (ServiceManager == null) {
                return null;
            }
            return ServiceManager.OnlineUser;
        }

		public abstract ScreenManagerBase GetScreenManager();
        public abstract NotificationManagerBase GetNotificationManager();
        private bool has_InAppPurchaseManager;
        private InAppPurchaseManagerBase inAppPurchaseManager;
        /// <summary>
        /// The setter marks the manager as present, so Update starts ticking it.
        /// </summary>
        public InAppPurchaseManagerBase InAppPurchaseManager { get { return inAppPurchaseManager; } set { inAppPurchaseManager = value; has_InAppPurchaseManager = true;} }
        private InputState inputState;
        public InputState GetInputState() {
            return inputState;
        }

        /// <summary>
        /// Cached result for MaxTextureSize, which stays 0 until measured.
        /// </summary>
        private int maxTextureSize;

        /// <summary>
        /// Implemented by subclasses; the one-argument overload passes -1 for maxchars.
        /// </summary>
        public abstract string ToDrawableString (string text, int maxchars);

        protected ContentManager contentManager;
        /// <summary>
        /// Set to true only at the end of InitializeComponent, and cleared by Reset and Dispose.
        /// </summary>
        private bool IsInitialized_Ready=false;

    }
}
