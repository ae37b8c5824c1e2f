/*
 * Sets up the Android build of the game on top of GameBase by supplying the screen manager, audio,
 * ads, in-app purchases, starting screens, particle systems and on-screen effect components. The
 * screenManager property and the static effect fields are shared across the game, and each effect
 * field stays null until LoadCustomContent creates it. AddToastScreens picks the first screens
 * from a lowercased argument string. TryAskForRating keeps a launch counter in Android shared
 * preferences to decide when to offer a rating prompt. UpdateCamera resizes and recentres the main
 * camera, then tells the screen manager that the resolution changed.
 */
using System;
using System.Linq;
using SharedClasses;
using SharedClasses.Helpers.Ads;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Xamarin;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FloodedEngineHandling.Helpers;
using Android.Net;
using Android.Preferences;
using Xamarin.Social;
using TKara.Helpers.Ads;

namespace TKara
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class TeakGame : GameBase
    {
        #region Variables

        /// <summary>
        /// Hides the base property and returns the manager held in screenManager_base, cast to this
        /// game's ScreenManager type. It returns null until Create_ScreenManager has assigned that
        /// field, and the cast throws if any other type is stored there.
        /// </summary>
        public new static ScreenManager screenManager
        {
            get { return (screenManager_base == null) ? null : (ScreenManager)screenManager_base; }
        }

        /// <summary>
        /// The effect managers are static so screens can reach them without a game reference; each
        /// one is null until LoadCustomContent creates it and adds it to Components.
        /// </summary>
        public static LightningBolts lightningBolts;
        public static MultiplierEffects multiplierEffects;
        public static ComboMultiplierTexts comboMultiplierTexts;
        public static ScoreRecievedTexts scoreRecievedTexts;
        public static ScoreEffects scoreEffects;
        public static MessageEffects messageEffects;
        public static FireWorks fireWorks;

        #endregion

        #region Accessors

        protected override string title_gamename_string
        {
            get { return StringsBase.Get("title_gamename"); }
        }

        protected override bool supportLandscape
        {
            // Phones get portrait only, because supportPortrait always returns true; every other
            // device allows both orientations.
            get { return !GameSettings.Global.IsPhone; }
        }

        protected override bool supportPortrait
        {
            get { return true; }
        }

        protected override Color load_clearcolor
        {
            get { return new Color(0, 0, 0); }
        }

        #endregion

        #region Initialzie

        // Creates the ScreenManager for this instance
        protected override void Create_ScreenManager()
        {
            screenManager_base = new ScreenManager(this);
        }

        protected override void Init_AudioManager()
        {
            // Loads the audio engine settings from the given path through this game's content
            // manager.
            AudioManager.Initialize("Content/Audio/TKara.xgs", Content);
        }

        protected override void Init_AdHelper()
        {
            AdHelper.Initialize(this);
        }

        protected override void Show_Ads()
        {
            // The flag is set before UpdateVisibleAds runs, so that call works from the new value.
            AdHelperBase.Current.DisplayAds = true;
            AdHelperBase.Current.UpdateVisibleAds();
        }

        protected override void Create_InAppPurchaseManager()
        {
            GameSettings.Global.InAppPurchaseManager = new InAppPurchaseManager();
        }

        // Adds the initial screens to the ScreenManager
        protected override void AddInitialScreens()
        {
            // The guard stops a repeated call from stacking a second logo screen.
            if (!screenManager.ContainsScreen(typeof(LogoScreen)))
                screenManager.AddScreen(new LogoScreen());
        }

        // Adds the initial screens to the ScreenManager in response to parsed in args
        protected override void AddToastScreens(string _args)
        {
            // Lowercasing makes the matching case-insensitive, so "-Score-" matches "-score-". A
            // null argument is left as it is and falls through to the final else.
            if (_args != null)
                _args = _args.ToLower();
            
            string challengeArgs = "-dc-";
            string scoreAttackArgs = "-score-";
            string picturePuzzleArgs = "-picture-";

            // The checks run in this order, so an argument containing both "-picture-" and
            // "-score-" opens the picture puzzle. Each branch loads the space background content
            // first, then adds the main menu before the target screen, and skips any screen
            // already present.
            if (_args != null && _args.Contains(picturePuzzleArgs))
            {
                BackgroundScreen.LoadSpaceContent(screenManager.Content);
                if (!screenManager.ContainsScreen(typeof(MainMenuScreen)))
                    screenManager.AddScreen(new MainMenuScreen());
                if (!screenManager.ContainsScreen(typeof(PicturePuzzleScreen)))
                    screenManager.AddScreen(new PicturePuzzleScreen());
            }
            else if (_args != null && _args.Contains(scoreAttackArgs))
            {
                BackgroundScreen.LoadSpaceContent(screenManager.Content);
                if (!screenManager.ContainsScreen(typeof(MainMenuScreen)))
                    screenManager.AddScreen(new MainMenuScreen());
                if (!screenManager.ContainsScreen(typeof(ScoreAttackMenuScreen)))
                    screenManager.AddScreen(new ScoreAttackMenuScreen(GameMode.None));
            }
            else if (_args != null && _args.Contains(challengeArgs))
            {
                BackgroundScreen.LoadSpaceContent(screenManager.Content);
                if (!screenManager.ContainsScreen(typeof(MainMenuScreen)))
                    screenManager.AddScreen(new MainMenuScreen());
                if (!screenManager.ContainsScreen(typeof(DC_DayScreen)))
                    screenManager.AddScreen(new DC_DayScreen(DateTime.Now.Day));
            }
            else
            {
                // A null or unrecognised argument opens the challenges screen alone, with no main
                // menu added.
                BackgroundScreen.LoadSpaceContent(screenManager.Content);
                if (!screenManager.ContainsScreen(typeof(ChallengesScreen)))
                    screenManager.AddScreen(new ChallengesScreen());
            }
        }

        protected override void LaunchRateMessage()
        {
        }

        // Possibly launches a new rate message
        protected override void TryAskForRating()
        {
            try
            {
                // The whole method sits inside a try with an empty catch, so a failure while
                // reading preferences or building the prompt is dropped and the game carries on.
                ISharedPreferences prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(Activity.ApplicationContext);

                // Has the user rated or agreed to rate the game already?
                if (!prefs.GetBoolean("rating_hasReviewed", false))
                {
                    // rating_hasReviewed is false try to launch the rating message

                    int launchCount = 0;
                    // Each call adds one to the stored count. For example, a stored 4 becomes 5,
                    // is saved, and shows the prompt.
                    launchCount = prefs.GetInt("rating_launchCount", 0);
                    // Increment the count
                    launchCount++;

                    // Calls one to ten save counts 1 to 10. On the next call the stored 10 becomes
                    // 11, nothing is saved, and the stored count stays at 10 from then on, so no
                    // prompt shows again.
                    if (launchCount < 11) // stop after 10 times
                    {
                        // Save the count
                        ISharedPreferencesEditor editor = prefs.Edit();
                        editor.PutInt("rating_launchCount", launchCount);

                        // Commit changes
                        editor.Commit();

                        // The prompt appears only on the fifth and tenth counted launches.
                        if (launchCount == 5 || launchCount == 10)
                        {
                            // Launch the message

                            try
                            {
                                String text;
                                // The fifth launch uses the localised text as it is, while the
                                // tenth passes it through String.Format with the game name.
                                if (launchCount == 5)
                                    text = StringsBase.Get("feedb_rate_textstars");
                                else
                                    text = String.Format(StringsBase.Get("feedb_rate_textstars"), "T-Kara Puzzles");


                                SharedClasses.MessageBox.Show(
                                    text,
                                    String.Format(StringsBase.Get("feedb_rate_title"), "T-Kara Puzzles"),
                                    delegate(object s, MessageBoxEventArgs args)
                                    {
                                        // Only OK opens the store page and marks the game as
                                        // reviewed. Cancel leaves the flag false, so the tenth
                                        // launch can still prompt.
                                        if (args.Result == MessageBoxResult.OK)
                                        {
                                            //Rate the app
                                            string storeUrl = "https://play.google.com/store/apps/details?id=" + Activity.PackageName;
                                            Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(storeUrl)));

                                            try
                                            {
                                                // We tried to show the message so mark hasReviewed as true
                                                // so that the message won't be shown again!

                                                editor = prefs.Edit();
                                                // Setting this flag makes the check at the top of
                                                // the method fail, which turns off every later
                                                // prompt no matter what the count is.
                                                editor.PutBoolean("rating_hasReviewed", true);

                                                // Commit changes
                                                editor.Commit();
                                            }
                                            catch { }
                                        }
                                    },
                                    MessageBoxButton.OKCancel
                                );
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
        }

        protected override void LoadCustomContent()
        {
            // Create new lightning bolt manager
            lightningBolts = new LightningBolts(this, Content);
            // Each manager is created, given a DrawOrder, added to Components so the game updates
            // and draws it, and then initialised. In XNA a higher DrawOrder draws later, so the
            // lightning bolts at 90 appear beneath the other effects at 150 to 175.
            lightningBolts.DrawOrder = 90;
            Components.Add(lightningBolts);
            lightningBolts.InitializeIfNeeded();

            // Register all particle effects
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.ExpOne, ParticleSystemType.ExplosionSmoke.ToString());
            // Each Particles enum value is cast to int and used as the id for the particle system
            // type named by the enum's string name.
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.ExpTwo, ParticleSystemType.GoldSpark.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.BlockExpOne, ParticleSystemType.BlockExplosionSmoke.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.BlockExpTwo, ParticleSystemType.BlockExplosionSparkle.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.BlockExpThree, ParticleSystemType.BlockExplosionStars.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.BlockIPOne, ParticleSystemType.BlockInPlaceStars.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.FireWorkOne, ParticleSystemType.FireWork.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.MeterOne, ParticleSystemType.MeterSparkle.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.ProjectileTrail, ParticleSystemType.ProjectileTrail.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.SmokeRight, ParticleSystemType.SmokeRight.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.SmokeLeft, ParticleSystemType.SmokeLeft.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.DissolveTop, ParticleSystemType.BlockDissolveTop.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.DissolveBottom, ParticleSystemType.BlockDissolveBottom.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.DissolveLeft, ParticleSystemType.BlockDissolveLeft.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.DissolveRight, ParticleSystemType.BlockDissolveRight.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.DissolveParticles, ParticleSystemType.BlockDissolveParticles.ToString());
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleSystem((int)Particles.FinalSmoke, ParticleSystemType.FinalSmoke.ToString());

            // The flag is set only after every registration above, so code that reads it finds all
            // the particle systems in place.
            screenManager.ParticlesLoaded = true;

            // Create new multiplier effect manager
            multiplierEffects = new MultiplierEffects(this, Content);
            // The multiplier effects draw above the lightning bolts and below the score and
            // message effects.
            multiplierEffects.DrawOrder = 150;
            Components.Add(multiplierEffects);
            multiplierEffects.InitializeIfNeeded();

            // Create new score effect manager
            scoreEffects = new ScoreEffects(this, Content);
            scoreEffects.DrawOrder = 155;
            Components.Add(scoreEffects);
            scoreEffects.InitializeIfNeeded();

            // Create new message effect manager
            messageEffects = new MessageEffects(this, Content);
            messageEffects.DrawOrder = 160;
            Components.Add(messageEffects);
            messageEffects.InitializeIfNeeded();

            // Create new score text manager
            scoreRecievedTexts = new ScoreRecievedTexts(this);
            // The score texts share DrawOrder 160 with messageEffects, so DrawOrder alone does not
            // decide which of the two draws first.
            scoreRecievedTexts.DrawOrder = 160;
            Components.Add(scoreRecievedTexts);
            scoreRecievedTexts.InitializeIfNeeded();

            // Create new fireworks manager
            fireWorks = new FireWorks(this);
            fireWorks.DrawOrder = 170;
            Components.Add(fireWorks);
            fireWorks.InitializeIfNeeded();

            // Create new combo multiplier texts manager
            comboMultiplierTexts = new ComboMultiplierTexts(this);
            // The combo multiplier texts have the highest DrawOrder here, 175, so they draw over
            // the fireworks and every other effect added above.
            comboMultiplierTexts.DrawOrder = 175;
            Components.Add(comboMultiplierTexts);
            comboMultiplierTexts.InitializeIfNeeded();
        }

        // Called by game settings when the scale factor changes
        protected override void UpdateCamera()
        {
            // Update the camera	
            if (screenManager != null)
            {
                // The viewport takes the current screen resolution, and the zoom uses the global
                // scale on both axes.
                screenManager.CameraMain.ViewPortSize = GameSettings.Global.screenResolution;
                screenManager.CameraMain.Zoom = new Vector2(GameSettings.Global.Scale);
                // This first update lets ScreenCenter reflect the new viewport and zoom before it
                // is used to place the camera.
                screenManager.CameraMain.Update(0);
                // The position is the screen centre divided by the scale. For example, a centre of
                // (400, 240) with a scale of 2 gives a position of (200, 120).
                screenManager.CameraMain.Position = screenManager.CameraMain.ScreenCenter / GameSettings.Global.Scale;
                // This second update applies the new position before the matrix is requested and
                // the screen manager is told about the change.
                screenManager.CameraMain.Update(0);
                screenManager.CameraMain.GetMatrix(Vector3.One);

                // Alert that the resolution has changed
                screenManager.ResolutionChanged();
            }
        }

        #endregion

        #region Content

        protected override void LoadContent()
        {
            // The method only defers to the base; the game's own effect setup lives in
            // LoadCustomContent.
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        #endregion
    }
}
