/*
 * Shows one campaign planet as a vertically scrolling map of mission dots joined by dotted lines,
 * under a header with the planet image, a game-mode icon and the planet's star count. Loading can
 * be deferred: when the static firstTimeLoad flag is set, Draw first fades in a loading texture
 * and sets isLoadDrawn, and the next focused Update calls Load. Load reads the map file into
 * missionDots, RefreshMaps derives each dot's stars and lock state, and ResolutionChanged derives
 * the scale, scroll and dotted-line geometry. Update eases scrollPosition toward
 * wantedScrollPosition, where -1 means no target, and eases currentDotZoom toward wantedDotZoom.
 * Draw resets the zoom target every frame and, while the new-map animation runs, sets the scroll
 * and zoom targets again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;
using FloodedRenderEngine.Helpers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses; // for PivotMenuScreen
using SharedClasses.PivotMenuSystem;
using Android.Content.Res;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace TKara
{
    /// <summary>
    /// Screen for a single planet. It keeps scroll, zoom, animation and loading state per instance,
    /// and implements IDisposable so its content manager can be released outside UnloadContent.
    /// </summary>
    class CampaignPlanetScreen : PivotMenuScreen, IDisposable
    {
        /// <summary>
        /// Shared by every instance. While it is true, LoadContent leaves the work to the deferred
        /// path in Update. Load sets it to false and UnloadContent sets it back to true.
        /// </summary>
        private static bool firstTimeLoad = true;
        /// <summary>
        /// Per instance. The first RefreshMaps uses it to scroll to the current dot without playing
        /// the new-map animation, and Draw uses it to pick the start scroll position once the
        /// loading fade ends. ExitScreen also clears it.
        /// </summary>
        private bool firstTime = true;

        /// <summary>
        /// Source rectangle of the header line, taken from the menu material rather than the
        /// campaign tile atlas.
        /// </summary>
        private Rectangle menuline_srcRec;

        /// <summary>
        /// Map space in the units that dot positions are stored in. The width of 600 is fitted to
        /// the screen width, and the height of 1400 bounds vertical scrolling.
        /// </summary>
        private Point mapSize = new Point(600, 1400);
        /// <summary>
        /// Number of completed dots seen by the previous RefreshMaps. When the count changes, the
        /// new-map animation restarts.
        /// </summary>
        private int lastNrOfMapsCompleted = 0;

        // Graphics.
        private Rectangle background_square_SrcRec;
        /// <summary>
        /// This rectangle and the ones below are looked up by tile name in Load, all from the
        /// campaign tile atlas except menuline_srcRec.
        /// </summary>
        private Rectangle line_srcRec;
        private Rectangle play_srcRec;
        private Rectangle doton_srcRec;
        private Rectangle dotoff_srcRec;
        private Rectangle star_srcRec;
        private Rectangle starfill_srcRec;
        private Rectangle effect_starburst1_srcRec;
        private Rectangle effect_starburst2_srcRec;
        private Rectangle planet_srcRec;
        private Rectangle gameMode_srcRec;
        private Rectangle ico_done_srcRec;
        private Rectangle blank_srcRec;

        /// <summary>
        /// Created anew on every Load. UnloadContent and Dispose unload it and set it to null, so
        /// calling either twice does nothing more.
        /// </summary>
        ThreadSafeContentManager content = null;
        
        /// <summary>
        /// The index of the pressed mission dot
        /// </summary>
        int missionPressedIndex = -1;

        /// <summary>
        /// Reference to all mission dots on this planet from a file
        /// </summary>
        List<MissionDot> missionDots;

        /// <summary>
        /// An array for each dot, containing a list of positions, starting at the dot and ending at the next dot.
        /// </summary>
        Vector2[][] linePositions;

        /// <summary>
        /// The array of rotations for each line
        /// </summary>
        float[][] lineRotations;

        /// <summary>
        /// The radius of the dots
        /// </summary>
        float dotradius;

        /// <summary>
        /// The animation to zoom to next dot
        /// </summary>
        float nextMapAnimTime = 0f;

        /// <summary>
        /// Sound effect
        /// </summary>
        bool[] playedStarAnimSFX = new bool[3];
        /// <summary>
        /// Makes sure the pop-in sound of the newly unlocked dot plays only once per animation run.
        /// Update clears it when nextMapAnimTime restarts at 0.
        /// </summary>
        bool playedNewMapAnimSFX = false;

        /// <summary>
        /// Controls the pulse animation of the selected dot
        /// </summary>
        float selectedDotPulseTime = 0f;
        /// <summary>
        /// Format string that takes the planet index. LoadMapFile prefixes it with the
        /// Content/Maps/ folder.
        /// </summary>
        const string fileName = "p{0}_map.data";

        // Scaling
        float mapScale;
        /// <summary>
        /// Map scale at zoom 1. It is the smaller of the DPI scale and 1.2 times the fit of the map
        /// width to the screen width; mapScale is this value times currentDotZoom.
        /// </summary>
        float basemapScale;
        /// <summary>
        /// Zoom target that Draw resets to 1 every frame. The new-map animation raises it to 1.3
        /// only while it keeps asking for it.
        /// </summary>
        float wantedDotZoom = 0;
        /// <summary>
        /// Current zoom, eased toward wantedDotZoom in Update: upward at 1 per second and downward
        /// at 0.5 per second.
        /// </summary>
        float currentDotZoom = 0;
        /// <summary>
        /// Map-space X of the dot being zoomed on. Update moves mapXOffset toward centering this X
        /// on screen.
        /// </summary>
        float zoomToDotXPos = 0;

        // Stars
        int lastnrOfStars = -1;
        /// <summary>
        /// Scratch buffer filled anew for each dot in Draw. Each of the three entries is the
        /// current scale of one star, where 1 is fully earned and values of 0 or below are hidden.
        /// </summary>
        float[] starscale = new float[3];

        // Loading
        bool isLoading;
        /// <summary>
        /// Set by Draw once the loading texture has fully faded in. The deferred Load in Update
        /// waits for it, so the indicator is on screen before the loading work blocks the frame.
        /// </summary>
        bool isLoadDrawn;
        /// <summary>
        /// False until Load completes. While it is false, HandleInput ignores input, and Update and
        /// Draw take their loading paths.
        /// </summary>
        bool myContentLoaded;
        /// <summary>
        /// Opacity of the loading texture. It rises at 2 per second while loading and falls at the
        /// same rate afterwards; the map is drawn only once it reaches 0.
        /// </summary>
        float loadingAlpha;
        /// <summary>
        /// True when the purchase for this planet, or for the story bundle on planets up to type 4,
        /// is owned. It decides whether Load shows the buy prompt.
        /// </summary>
        bool hasPurchasedThisPlanet;

        // Scrolling
        float mapXOffset;
        /// <summary>
        /// Horizontal scroll that centers the map at zoom 1. Update lerps mapXOffset away from it
        /// while zoomed and back to it afterwards.
        /// </summary>
        float basemapXOffset;
        // Scrolling related
        float lastScrollPositionY = -1;
        /// <summary>
        /// True while the map slides in from below after loading. During that time ScrollStop does
        /// not clamp the real scroll, and touches far from the target do not cancel the automatic
        /// scroll.
        /// </summary>
        bool initialScroll = true;

        /// <summary>
        /// Follows the map's scroll and zoom. In this file it is used only to draw particle effects
        /// in map space.
        /// </summary>
        Camera camera;

        /// <summary>
        /// Campaign planet shown by this screen. Its index selects both the map file and the
        /// planet's list of campaign maps.
        /// </summary>
        GameSettings.CampaignPlanet planet;

        // our nr of stars string
        string nrOfStarsString;
        /// <summary>
        /// Left-middle pivot of the star count text, so the text grows rightward from the star
        /// icon.
        /// </summary>
        Vector2 nrOfStarsStringPivot;
        /// <summary>
        /// Measured size of the star count text. Draw uses it to shrink the text when it would run
        /// past the screen edge.
        /// </summary>
        Vector2 nrOfStarsStringSize;

        /// <summary>
        /// Extra opacity for dots and lines. It drops to 0 when returning from a mission and rises
        /// back to 1 over half a second, so the refreshed map fades in.
        /// </summary>
        float transitionInMapAlpha = 1f;

        /// <summary>
        /// Whether the screen was covered or unfocused on the previous Update. Update refreshes the
        /// star count on the first frame after focus comes back.
        /// </summary>
        bool lastFocus = false;

        /// <summary>
        /// The constructor only sets up transitions, gestures and flags; nothing is loaded until
        /// LoadContent or the deferred Load runs.
        /// </summary>
        public CampaignPlanetScreen(GameSettings.CampaignPlanet _planet)
            : base()
        {
            // Transitions on and off take half a second each.
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            this.planet = _planet;

            DisplayBackBtn = true;
            // Tap and hold gestures are enabled so a held finger can highlight a dot before it is
            // released.
            EnabledGestures = GestureType.Tap | GestureType.Hold;

            // All loading flags start cleared; the deferred path in Update and Draw advances them.
            myContentLoaded = false;
            isLoading = false;
            isLoadDrawn = false;
            loadingAlpha = 0f;

            hasPurchasedThisPlanet = false;
        }

        /// <summary>
        /// Updates this planets nr of stars
        /// </summary>
        private void RefreshNrOfStars()
        {
            // lastnrOfStars starts at -1, so the first call always builds the text. Later calls
            // rebuild it only when the planet's star count changes.
            if (planet != null && lastnrOfStars != planet.nrOfStars)
            {
                // For example, 7 stars out of a maximum of 30 produce the text 7/30.
                nrOfStarsString = string.Format("{0}/{1}", planet.nrOfStars, planet.nrOfStarsMax);
                // The result is cached only when the planet has a title. Otherwise lastnrOfStars
                // is left unchanged and the next call tries again.
                if (nrOfStarsString != null && planet.title != null)
                {
                    nrOfStarsStringSize = TeakGame.screenManager.FontBold.MeasureString(nrOfStarsString);
                    // Multiplying the size by (0, 0.5) keeps X at 0 and takes half the height,
                    // giving a left-aligned, vertically centered pivot.
                    nrOfStarsStringPivot = nrOfStarsStringSize * new Vector2(0f, 0.5f);

                    lastnrOfStars = planet.nrOfStars;
                }
            }
        }

        #region Load and Unload Content, Resolution Changed
		/// <summary>
		/// Resolution Changed
		/// </summary>
        public override void ResolutionChanged()
        {
            // The map scrolls only vertically. Horizontal position comes from mapXOffset, which
            // ScrollStop forces onto the scroll.
            scrollDirection = PivotMenuScreenBase.ScrollDirection.Vertical;

            basePosition_tl = Vector2.Zero;

            // The star text is measured before the base class recomputes its layout.
            RefreshNrOfStars();

            base.ResolutionChanged();

            // A resolution change cancels any dot zoom, so the scale below starts from zoom 1.
            wantedDotZoom = 1f;
            currentDotZoom = wantedDotZoom;
            // Example: a 720-pixel-wide screen gives 720 / 600 × 1.2 = 1.44. With a DPI scale of
            // 1.5, basemapScale becomes 1.44.
            basemapScale = Math.Min(GameSettings.Global.DPIScale, ((float)GameSettings.Global.screenResolution.X / (float)mapSize.X) * 1.2f);
            mapScale = basemapScale * currentDotZoom;

            // The camera exists only after Load has run, so an earlier call skips this step.
            if (camera != null)
            {
                camera.Zoom = new Vector2(mapScale);
                camera.ViewPortSize = GameSettings.Global.screenResolution;
            }

            // Continuing the example, the map is 600 × 1.44 = 864 pixels wide on a 720-pixel
            // screen. That gives -(720 - 864) / 2 = 72, so 72 pixels are cut from each side and
            // the map stays centered.
            basemapXOffset = -(GameSettings.Global.screenResolution.X - (mapSize.X * mapScale)) / 2f;
            mapXOffset = basemapXOffset;
            this.scrollPosition.X = mapXOffset;

            // Reset scroll position if we're not loading anything
            if (missionDots != null && missionDots.Count > 0)
                ScrollToLastDot();

            // Line positions depend only on map-space dot positions and the dash width, so they
            // are rebuilt whenever dots exist.
            if (missionDots != null)
            {
                GenerateLinePositions();
            }
        }

        /// <summary>
        /// Load Content
        /// </summary>
        public override void LoadContent()
        {
            // When firstTimeLoad is true, nothing is loaded here; Draw and Update then run Load
            // after the loading indicator has appeared.
            if (!firstTimeLoad)
            {
                isLoading = true;
                Load();
            }

            // The base class's load flag is set at once, even when the real loading is still
            // deferred.
            loadComplete = true;
        }

        /// <summary>
        /// Load
        /// </summary>
        private void Load()
        {
            content = new ThreadSafeContentManager(screenManager.Game.Services, "Content");

            
            // Every source rectangle comes from the campaign tile atlas, which
            // CampaignPlanetsScreen owns, so this screen depends on that atlas being loaded.
            background_square_SrcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("background_square").SourceRectangle;
            line_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("dottedline").SourceRectangle;
            play_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("planetitem_play").SourceRectangle;
            doton_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("planetitem_doton").SourceRectangle;
            dotoff_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("planetitem_dotoff").SourceRectangle;
            star_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("levelbtn_star").SourceRectangle;
            starfill_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("levelbtn_starfill").SourceRectangle;
            blank_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("blank").SourceRectangle;
            effect_starburst1_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("effect_starburst1").SourceRectangle;
            effect_starburst2_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("effect_starburst2").SourceRectangle;
            // The planet image tile is named by the planet data itself.
            planet_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName(planet.tilename).SourceRectangle;
            // The game-mode icon tile is named after the integer value of the planet's win
            // conditions.
            gameMode_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName(string.Format("gm_{0}", (int)planet.winConditions)).SourceRectangle;
            ico_done_srcRec = CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("ico_done").SourceRectangle;

            menuline_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuline").SourceRectangle;

            // Hit radius in atlas pixels. HandleInput multiplies it by mapScale before comparing
            // it with touch distances.
            dotradius = doton_srcRec.Width * 0.5f;
            // A value of 1 means the new-map animation is finished, so nothing animates until
            // RefreshMaps resets it.
            nextMapAnimTime = 1f;

            // Load map
            LoadMapFile();

            // Cleared once the map has loaded. Later instances then load directly in LoadContent
            // until UnloadContent sets the flag again.
            firstTimeLoad = false;

            // Make a camera
            camera = new Camera();
            camera.Enabled = true;
            // The camera starts at the screen center plus the current scroll. Update later
            // recomputes its position in map space.
            camera.Position = camera.ScreenCenter / GameSettings.Global.Scale + scrollPosition;
            camera.Update(0);
            camera.GetMatrix(Vector3.One);

            // Without a purchase manager, the planet is never marked as purchased.
            if (GameSettings.Global.InAppPurchaseManager != null)
            {
                // The planet counts as owned when its own purchase type is recorded as owned. A
                // planet with type 4 or below also counts when purchase entry 1 is owned.
                if (GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey(planet.inAppPurchaseType) &&
                                    GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned[planet.inAppPurchaseType] ||
                                    planet.inAppPurchaseType <= 4 && // Planet is a story planet that is from 1 to 4, also check if the user has bought the story bundle
                                    GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey(1) &&
                                    GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned[1])
                {
                    this.hasPurchasedThisPlanet = true;
                }
            }
            
            // Check if we have shown the social points warning message
            if (planet.socialPointsRequired > GameSettings.Global.SocialPoints)
            {
                // Shown when the player has fewer social points than the planet needs.
                SocialPlanetMsg mess = new SocialPlanetMsg(planet.socialPointsRequired, true);

                // Any button on this message closes the planet screen. The button with ID social
                // also opens the social screen if it is not already open.
                mess.Selected += new EventHandler<CommonMsgBtnEventArgs>(
                    delegate(object o, CommonMsgBtnEventArgs e)
                    {
                        if (e.ID_string == "social")
                        {
                            if (!this.ScreenManager.ContainsScreen(typeof(SocialScreen)))
                            {
                                this.ScreenManager.AddScreen(new SocialScreen());
                            }
                        }
                        this.ExitScreen();
                    }
                );

                this.ScreenManager.AddScreen(mess);
            }

            // Check if we have bought this planet
            if (planet.inAppPurchaseType >= 0 && !hasPurchasedThisPlanet)
            {
                // Shown for a paid planet (purchase type 0 or above) that is not owned. It can
                // appear together with the social points message.
                CommonMsgScreenBase mess = new CommonMsgScreenBase(StringsBase.Get("buy_info_planettitle"), TeakGame.screenManager.FontBold, 0f,
                                                       string.Format(StringsBase.Get("buy_info_planet"),
                                                       planet.title, GameSettings.Global.CampaignPlanets[planet.index]),null,0f,
                                                       CampaignPlanetsScreen.CampaignTilesMaterial,
                                                       planet_srcRec, Color.White * 0.3f, 1f);
                                
                // The cancel button and the green store button are both handled by the Selected
                // handler below.
                mess.AddButton(true, null, 175, StringsBase.Get("com_btn_cancel"));
                mess.AddButton(false, "store", 1, 300, StringsBase.Get("buy_btn_gotostore"), null, 0f, new Color(110, 134, 48), Color.White, Color.White);
                // Every button closes the planet screen; the store button also opens the purchase
                // screen for this planet's type.
                mess.Selected += new EventHandler<CommonMsgBtnEventArgs>(
                    delegate(object o, CommonMsgBtnEventArgs e)
                    {
                        if (e.ID_string == "store")
                        {
                            // The purchase screen is added only if it is not already open and the
                            // item is still not owned. This is checked again when the button is
                            // pressed, not only when the message was created.
                            if (!this.ScreenManager.ContainsScreen(typeof(InAppPurchaseScreen)) && GameSettings.Global.InAppPurchaseManager != null)
                            {
                                if ((!GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned.ContainsKey(planet.inAppPurchaseType)) ||
                                    (!GameSettings.Global.InAppPurchaseManager.InAppPurchasesOwned[planet.inAppPurchaseType]))
                                {                            
                                    this.ScreenManager.AddScreen(new InAppPurchaseScreen((InAppPurchaseType)planet.inAppPurchaseType, true));
                                }
                            }
                        }
                        this.ExitScreen();
                    }
                );

                this.ScreenManager.AddScreen(mess);
            }
            // These flags are set before ResolutionChanged runs, so the layout and scroll code
            // there sees the screen as loaded.
            myContentLoaded = true;
            isLoading = false;

            base.LoadContent();
            // This call computes the scale, centers the map horizontally, scrolls to the current
            // dot and builds the dotted lines.
            ResolutionChanged();

            // The map then starts 1.2 times its own pixel height down, far below its content. With
            // initialScroll set, ScrollStop leaves that position alone, and Update slides it up
            // toward the target chosen by ScrollToLastDot.
            initialScroll = true;
            scrollPosition.Y = ((float)mapSize.Y * mapScale) * 1.2f;
        }

        public void Dispose()
        {
            // Setting content to null afterwards means a second Dispose, or an UnloadContent after
            // it, does nothing further.
            if (content != null)
            {
                content.Unload();
                content.Dispose();
            }
            content = null;
        }

        /// <summary>
        /// Unload Content
        /// </summary>
        public override void UnloadContent()
        {
            // Resetting these flags means that the next activation reloads through the same path.
            myContentLoaded = false;
            isLoading = false;
            // The camera is rebuilt by the next Load.
            camera = null; // Added to ensure camera is removed
            if (content != null)
                content.Unload();
            content = null;
            // Every instance created after this defers its loading to the loading-indicator path
            // again.
            firstTimeLoad = true;
            // Forces a garbage collection three times after the screen's content has been
            // released.
            for (int i = 0; i < 3; i++)
                GC.Collect();
            base.UnloadContent();
        }

        /// <summary>
        /// application is tombstoning
        /// </summary>
        public override void applicationIsTombstoning()
        {
            // Saves the planet index under this key, so that the screen for the same planet can be
            // recreated after tombstoning.
            ScreenManagerBase.AddTombstoneVariable("campaignplanetscreen_planetindex", planet.index);
            base.applicationIsTombstoning();
        }
        #endregion

        /// <summary>
        /// Performs a smart scroll so the player easy can get to the no-win
        /// </summary>
        private void ScrollToLastDot()
        {
            // Needs at least one dot. Callers check the count, or rely on a map that has been
            // loaded.
            Vector2 pos = missionDots[0].Position;
            // The loop stops at the first real mission dot that has no stars. If every dot has
            // stars, pos ends as the last dot's position.
            for (int i = 0; i < missionDots.Count; i++)
            {
                pos = missionDots[i].Position;
                // A MapIndex of 0 or above excludes the start dot, which is marked with -2.
                if (missionDots[i].MapIndex >= 0 && missionDots[i].Stars <= 0)
                    break;
            }
            // Centers the chosen dot vertically. Example: a dot at Y 700 with mapScale 1.44 on a
            // 1280-pixel-high screen gives 1008 - 640 = 368.
            this.wantedScrollPosition.Y = ((pos.Y * mapScale) - (GameSettings.Global.screenResolution.Y * 0.5f));
            // The target is only clamped to the scroll limits. Passing false keeps its clamping
            // from cancelling the target or ending initialScroll.
            ScrollStop( ref wantedScrollPosition, false);

            // Clamps the live scroll as well. While initialScroll is true, only its X is forced.
            ScrollStop( ref scrollPosition, true);
        }

        /// <summary>
        /// Generates the positions of the lines between each dot
        /// </summary>
        private void GenerateLinePositions()
        {
            // There is one slot per dot. A slot stays null when a dot has no line dots and no
            // following dot, and Draw skips such slots.
            linePositions = new Vector2[missionDots.Count][];
            lineRotations = new float[missionDots.Count][];

            // Dashes are placed one atlas dash width plus 5 units apart along each segment.
            float lineLength = (float)(line_srcRec.Width);
            float lineSpace = 5f;
            // Go through each dot, and add the positions from the current to the next dot
            for (int i = 0; i < missionDots.Count; i++)
            {
                List<MissionDot.LineDot> dotlist = new List<MissionDot.LineDot>();
                // Each path runs from this dot, through its own line dots, to the next mission
                // dot. The last mission dot's path has no such end point.
                dotlist.Add(new MissionDot.LineDot() { Position = missionDots[i].Position }); // Add self
                dotlist.AddRange(missionDots[i].LineDots.ToArray()); // Add line dots in between
                if (missionDots.Count - 1 > i)
                    dotlist.Add(new MissionDot.LineDot() { Position = missionDots[i + 1].Position }); // Add next
                
                // A path needs at least two points; a last dot with no line dots gets none.
                if (dotlist.Count > 1)
                {
                    List<Vector2> dotlistPos = new List<Vector2>();
                    // The path always starts exactly at the dot.
                    dotlistPos.Add(dotlist[0].Position);

                    int listLength = 1;

                    List<float> lineRot = null;

                    // Walks the segments of the path. A bezier run advances a past all the control
                    // points it uses, so each point is consumed only once.
                    for (int a = 0; a < dotlist.Count - 1; a++)
                    {
                        int dist = 0;
                        // A segment is curved when either of its ends is marked bezier.
                        if (dotlist[a].LineType == MissionDot.LineDot.LineTypes.bezier || dotlist[a + 1].LineType == MissionDot.LineDot.LineTypes.bezier)
                        {
                            List<Vector2> bezlist = new List<Vector2>();
                            bezlist.Add(dotlist[a].Position); // Add this one + the first bezier

                            // Collects consecutive bezier-marked points after a, plus the first
                            // point that is not marked bezier, which ends the curve. Example:
                            // types line, bezier, bezier, line give the four points a to a+3, and
                            // a advances by 2.
                            for (int b = a + 1; b < dotlist.Count; b++)
                            {
                                bezlist.Add(dotlist[b].Position);
                                if (dotlist[b].LineType != MissionDot.LineDot.LineTypes.bezier)
                                    break;
                                a++;
                            }

                            // The dash count comes from the straight distance between the curve's
                            // first and last control points, not from the length of the curve.
                            dist = (int)(Vector2.Distance(bezlist[0], bezlist[bezlist.Count - 1]) / (lineLength + lineSpace));


                            // Samples t = 1/dist, 2/dist, and so on up to 1, so the curve's start
                            // point is not added again and its end point is added.
                            for (int c = 0; c < dist; c++)
                            {
                                float val = (float)(c + 1) / (float)dist;
                                dotlistPos.Add(GetBezierPoint(val, bezlist, 0, bezlist.Count));
                            }
                        }
                        else
                        {
                            // Example: a dash width of 20 gives a spacing of 25, so a 100-unit
                            // segment has dist 4, and points are added at 0.25, 0.5, 0.75 and 1.0
                            // of the way.
                            dist = (int)(Vector2.Distance(dotlist[a].Position, dotlist[a + 1].Position) / (lineLength + lineSpace));

                            for (int b = 0; b < dist; b++)
                            {
                                // Only add a->b if its a line, not bezier
                                if ((dotlist.Count < 3 && a == 0) ||
                                    a < dotlist.Count - 1 &&
                                    dotlist[a].LineType == MissionDot.LineDot.LineTypes.line && dotlist[a + 1].LineType == MissionDot.LineDot.LineTypes.line)
                                {
                                    float val = (float)(b + 1) / (float)dist;
                                    dotlistPos.Add(Vector2.Lerp(dotlist[a].Position, dotlist[a + 1].Position, val));
                                }
                            }
                        }
                        listLength += dist;
                    }
                    // The path always ends at its last point. This can repeat a point already
                    // added when the last segment was straight.
                    dotlistPos.Add(dotlist[dotlist.Count - 1].Position);
                    listLength++;

                    // When the first dash would sit more than two dash widths plus the spacing
                    // from the dot, a midpoint is inserted. With a dash width of 20, the threshold
                    // is 45.
                    if (Vector2.Distance(dotlistPos[0], dotlistPos[1]) > (lineLength * 2f) + lineSpace)
                    {
                        dotlistPos.Insert(1, Vector2.Lerp(dotlistPos[0], dotlistPos[1], 0.5f));
                        listLength++;
                    }

                    // Lets get the rotations!
                    lineRot = new List<float>();
                    // Only the interior points get a rotation. Each one points along the line from
                    // its previous neighbor to its next, so entry r - 1 belongs to point r, and
                    // Draw reads it the same way.
                    for (int r = 1; r < dotlistPos.Count - 1; r++)
                    {
                        lineRot.Add((float)Math.Atan2((double)(dotlistPos[r + 1].Y - dotlistPos[r - 1].Y), (double)(dotlistPos[r + 1].X - dotlistPos[r - 1].X)));
                    }

                    linePositions[i] = dotlistPos.ToArray();
                    lineRotations[i] = lineRot.ToArray();
                }
            }
        }

        /// <summary>
        /// Calculates a bezier value betwee
        /// </summary>
        private Vector2 GetBezierPoint(float t, List<Vector2> controlPoints, int index, int count)
        {
            // This recursive evaluation works like De Casteljau's method: the curve of count
            // points is a lerp between the curves of the first count - 1 and the last count - 1
            // points.
            if (count == 1)
                return controlPoints[index];

            // Each level makes two recursive calls, so the number of calls doubles with each extra
            // control point.
            var P0 = GetBezierPoint(t, controlPoints, index, count - 1);
            var P1 = GetBezierPoint(t, controlPoints, index + 1, count - 1);
            // Example: for three points at t = 0.5, it lerps halfway between two points that are
            // themselves halfway along each pair.
            return new Vector2((1 - t) * P0.X + t * P1.X, (1 - t) * P0.Y + t * P1.Y);
        }

        /// <summary>
        /// Loads the mission dots of this planet from its map file
        /// </summary>
        private bool LoadMapFile()
        {
            // The list is replaced before reading, so a failed read leaves only the dots read so
            // far.
            missionDots = new List<MissionDot>();
            
            try
            {
                // The file name is built from the planet index and read from the Android app
                // assets.
                string file = "Content/Maps/" + string.Format(fileName, planet.index);

                using (Stream stream = Microsoft.Xna.Framework.Game.Activity.Assets.Open(file))
                {
                    // Create a reader
                    using (BinaryReader fileReader = new BinaryReader(stream))
                    {
                        // Layout: an Int32 dot count, then for each dot a length-prefixed string
                        // name, two singles for X and Y, an Int32 line-dot count, and for each
                        // line dot two singles and an Int16 line type.
                        int dotCount = fileReader.ReadInt32();
                        for (int i = 0; i < dotCount; i++)
                        {
                            MissionDot dot = new MissionDot();
                            dot.MapName = fileReader.ReadString();

                            // Names of one character or fewer skip the lookup below. The dot then
                            // keeps the MapIndex that MissionDot gives it.
                            if (dot.MapName.Length > 1)
                            {
                                // The start marker gets -2. RefreshMaps, ScrollToLastDot,
                                // mapItem_Selected and Draw all treat -2 as the start dot.
                                if (dot.MapName == "start")
                                    dot.MapIndex = -2;
                                else
                                {
                                    // Finds the campaign map with the same name in this planet's
                                    // list. If the name appears twice, the later match wins.
                                    for (int a = 0; a < GameSettings.Global.CampaignMapList[planet.index].Length; a++)
                                    {
                                        if (GameSettings.Global.CampaignMapList[planet.index][a].name == dot.MapName)
                                        {
                                            dot.MapIndex = a;
                                        }
                                    }
                                }
                            }

                            Vector2 pos = new Vector2();
                            pos.X = fileReader.ReadSingle();
                            pos.Y = fileReader.ReadSingle();

                            dot.Position = pos;

                            {
                                Int32 lineDotCount = fileReader.ReadInt32();
                                for (int a = 0; a < lineDotCount; a++)
                                {
                                    MissionDot.LineDot lineDot = new MissionDot.LineDot();

                                    pos = new Vector2();
                                    pos.X = fileReader.ReadSingle();
                                    pos.Y = fileReader.ReadSingle();

                                    lineDot.Position = pos;

                                    // The Int16 read from the file is cast directly to the
                                    // line-type enum.
                                    lineDot.LineType = (MissionDot.LineDot.LineTypes)fileReader.ReadInt16();

                                    dot.LineDots.Add(lineDot);
                                }
                            }
                            missionDots.Add(dot);
                        }
                    }
                }

                // Stars and lock states are derived only after a complete, successful read.
                RefreshMaps();
            }
            catch (Exception)
            {
                // Return false if we encountered some error
                return false;
            }

            // The result tells whether the whole file was read; Load continues either way.
            return true;
        }

        /// <summary>
        /// Unlocks dots in order. The start dot and every completed dot are open. Of the dots after
        /// them, only the first uncompleted dot on the whole map opens. For example, with start, 3
        /// stars, 0, 2 and 0, the dots at indexes 0 to 3 are open and the last one is locked.
        /// </summary>
        void RefreshMaps()
        {
            // unlockNext is true while the previous dot was the start or a completed one.
            // hasUnlockedOne makes sure that only a single unplayed dot is ever opened.
            bool unlockNext = true;
            bool hasUnlockedOne = false;

            for (int i = 0; i < missionDots.Count; i++)
            {
                MissionDot current = missionDots[i];
                // The start dot is always unlocked and opens the dot after it.
                if (current.MapIndex == -2) // Start dot
                {
                    current.Locked = false;
                    unlockNext = true;
                    continue;
                }

                // Non-start dots need a valid MapIndex in this planet's map list.
                GameSettings.CampaignMap map = GameSettings.Global.CampaignMapList[planet.index][current.MapIndex];

                // The dot shows the best star count recorded for its map.
                current.Stars = map.bestStars;
                current.Locked = true;


                if (current.Stars > 0)
                    current.Locked = false;

                // A completed dot lets the next dot be opened, but only if no unplayed dot has
                // been opened yet.
                if (current.Stars > 0)
                {
                    unlockNext = true;
                    continue;
                }

                if (unlockNext && !hasUnlockedOne)
                {
                    current.Locked = false;
                    hasUnlockedOne = true;
                }


                // After an uncompleted dot, the next dot can open only if it has stars of its own.
                unlockNext = false;
            }

            // Check if we have beat a new map
            int nrOfMapsCompleted = 0;
            foreach (MissionDot md in missionDots)
                if (md.Stars > 0)
                    nrOfMapsCompleted++;

            // A changed count, for example coming back from a mission with one more completed map,
            // restarts the new-map animation from 0.
            if (nrOfMapsCompleted != lastNrOfMapsCompleted)
            {
                lastNrOfMapsCompleted = nrOfMapsCompleted;
                nextMapAnimTime = 0f;
            }

            // Scrolls to the current dot on the first refresh, and whenever the animation has just
            // restarted.
            if (firstTime || nextMapAnimTime == 0f)
                ScrollToLastDot();

            // On the first refresh, lastNrOfMapsCompleted begins at 0, so a planet that already
            // has progress would start the animation; setting the time to 1 skips it.
            if (firstTime)
            {
                nextMapAnimTime = 1f;
                firstTime = false;
            }
        }

        #region Back button events
        /// <summary>
        /// Called when the back key has been pressed
        /// </summary>
        protected override void OnCancel()
        {
            // Repeated back presses during the exit transition are ignored.
            if (IsExiting)
                return;

            this.ExitScreen();

            base.OnCancel();
        }

        /// <summary>
        /// Called when the screen is exiting
        /// </summary>
        public override void ExitScreen()
        {
            // Clearing this makes the loading fade-out in Draw take the non-first-time path.
            firstTime = false;
            // Sets a target 600 map units above the current scroll, so the map slides up while the
            // screen transitions off.
            wantedScrollPosition.Y = this.scrollPosition.Y - 600f * mapScale;
 
            base.ExitScreen();
        }

        #endregion

        #region Handle Input
		/// <summary>
		/// Handle Input
		/// </summary>
        public override void HandleInput(InputState input)
        {
            // The dots, scale and camera are only valid after Load, so all input is ignored until
            // then.
            if (!myContentLoaded)
                return;

            // A new click can start a mission. A held press only highlights the dot under the
            // finger.
            if (input.NewClick || input.IsMouseDown())
            {
                Vector2 pos = input.ClickPosition;
                Vector2 mousePos = input.GetMousePosition();

                for (int i = 0; i < missionDots.Count; i++)
                {
                    if (!missionDots[i].Locked)
                    {
                        // Touch positions are screen-space and dots are map-space: adding scrollPosition to
                        // the touch and scaling the dot by mapScale puts both in the same space. A
                        // new tap starts the first open dot hit; a held finger only marks it as
                        // pressed.
                        if (input.NewClick && (Vector2.Distance(pos + scrollPosition, missionDots[i].Position * mapScale) < dotradius * mapScale))
                        {
                            mapItem_Selected(missionDots[i]);
                            break;
                        }
                        else
                            // Update missionpressed index to show reaction in draw
                            if (Vector2.Distance(mousePos + scrollPosition, missionDots[i].Position * mapScale) < dotradius * mapScale)
                            {
                                missionPressedIndex = i;
                                break;
                            }
                    }
                }
            }

            // The highlight disappears as soon as the finger is lifted.
            if (!input.IsMouseDown())
                missionPressedIndex = -1;

            // A press cancels the automatic scroll, giving control to the user, when a target
            // exists and either the intro slide is over or the scroll is within 300 map units of
            // the target. Early in the long intro slide, touches do not stop it.
            if (Math.Abs(wantedScrollPosition.Y + 1f) > float.Epsilon && (!initialScroll || Math.Abs(scrollPosition.Y - wantedScrollPosition.Y) < 300f * mapScale))
                if (input.IsMouseDown())
                    wantedScrollPosition.Y = -1f;

            // call the base handle input
            base.HandleInput(input);

            // After the base class has applied drag and momentum, the scroll is clamped to the map
            // limits.
            ScrollStop( ref scrollPosition, true);
        }

        /// <summary>
        /// Stops the scrolling so it doesn't go too far in either direction
        /// </summary>
        /// <param name="_scrollPos"></param>
        /// <param name="_isRealScroll"></param>
        private void ScrollStop(ref Vector2 _scrollPos, bool _isRealScroll)
        {
            // Horizontal scroll is never free; it always follows the centering or zoom offset.
            _scrollPos.X = mapXOffset;
            // During the intro slide, the live scroll may stay below the map so it can slide in
            // from there.
            if (initialScroll && _isRealScroll)
                return;

            // The top limit is negative: the map may scroll above its top by 1.2 times the back
            // button's bottom edge, scaled by the menu scale, so the first dots clear the header.
            float minScroll = -(float)BackBtn_Rectangle.Bottom * 1.2f * GameSettings.Global.MenuScale;
            // The bottom limit puts the map's bottom edge at the bottom of the screen. The Min and
            // Max below keep the limits in order even when the map is shorter than the screen.
            float maxScroll = mapSize.Y * mapScale - GameSettings.Global.screenResolution.Y;
            if (_scrollPos.Y < Math.Min(minScroll, maxScroll)) // Top position
            {
                _scrollPos.Y = Math.Min(minScroll, maxScroll);
                // When the live scroll hits the top while the automatic target lies further up,
                // the target is dropped and the intro ends, so Update does not keep pushing
                // against the limit.
                if (_isRealScroll && Math.Abs(wantedScrollPosition.Y + 1f) > float.Epsilon && wantedScrollPosition.Y < scrollPosition.Y)
                {
                    initialScroll = false;
                    wantedScrollPosition.Y = -1f;
                }
            }
            else if (_scrollPos.Y > Math.Max(minScroll, maxScroll)) // Bottom position
            {
                _scrollPos.Y = Math.Max(minScroll, maxScroll);
                // The same rule applies at the bottom, for a target that lies below the limit.
                if (_isRealScroll && Math.Abs(wantedScrollPosition.Y + 1f) > float.Epsilon && wantedScrollPosition.Y > scrollPosition.Y)
                {
                    initialScroll = false;
                    wantedScrollPosition.Y = -1f;
                }
            }
        }

        /// <summary>
        /// Mission item selected
        /// </summary>
        private void mapItem_Selected(MissionDot md)
        {
            // Tapping the start dot opens the first mission, which needs a dot at index 1.
            if( md.MapIndex == -2 )
            {
                md = missionDots[1];
            }

            // Show the not bought message depending on which game mode we're in
            if (GameSettings.Global.IsTrial)
            {
                // In the trial, every paid planet shows the trial message instead of a mission.
                if (planet.inAppPurchaseType >= 0)
                {
                    this.ScreenManager.DisplayTrialMessage();
                    return;
                }
            }

            
                // Locked dots are not selectable in HandleInput, so this check matters only for
                // the redirect from the start dot.
                if (!md.Locked)
                {
                    // Map unlocked: play the map
                    GameMode mode = GameMode.DirectHit;
                    // Starts the chosen map through the loading screen, passing the planet index
                    // and the map index as a pair.
                    TeakGame.screenManager.AddScreen(new LoadingScreen(mode, new int[] { planet.index, md.MapIndex }, null, -1, false));

                    // Remembering the scroll marks that a mission was launched. Update uses it to
                    // refresh the map and return to this position once the screen is fully back.
                    lastScrollPositionY = this.scrollPosition.Y;
                    // Scrolls 800 map units down while the mission loads.
                    this.wantedScrollPosition.Y = this.scrollPosition.Y + 800f * mapScale;
                }
        }
        #endregion

        #region Update
		/// <summary>
		/// Update
		/// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // After a mission, the map is hidden as soon as this screen starts transitioning back
            // on, so stale dots are not seen before the refresh.
            if (lastScrollPositionY != -1f)
                if (transitionInMapAlpha > 0f && TransitionPosition > 0f &&
                    ScreenState == SharedClasses.ScreenState.TransitionOn)
                    transitionInMapAlpha = 0f;

            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                // The refresh waits until the screen is fully on and focused.
                if (lastScrollPositionY != -1f && !IsExiting &&
                    TransitionPosition == 0f)
                {
                    transitionInMapAlpha = 0f;

                    // Picks up stars earned in the mission; a newly completed map restarts the
                    // animation.
                    RefreshMaps();

                    wantedScrollPosition.Y = lastScrollPositionY;
                    // Setting this to -1 means no mission is pending, so the refresh happens only
                    // once per return.
                    lastScrollPositionY = -1f;
                }

                if (TransitionPosition == 0f)
                {
                    // The map fades back in over half a second after the refresh.
                    if (transitionInMapAlpha < 1f)
                        transitionInMapAlpha = MathHelper.Min(1f, transitionInMapAlpha + elapsedTime * 2f);
                }

                // The star count is refreshed only on the first focused frame after being covered.
                if (!lastFocus)
                {
                    RefreshNrOfStars();
                }

                // Plz load
                if (!myContentLoaded)
                {
                    // Load runs only after Draw has fully shown the loading texture. The early
                    // return keeps the camera and map code below from running before they exist.
                    if (!isLoading && isLoadDrawn)
                    {
                        isLoading = true;
                        Load();
                    }
                    return;
                }

                // update the nextmap anim
                if (myContentLoaded && TransitionAlpha == 1f)
                {
                    // The animation runs from 0 to 1 over five seconds, and only while the screen
                    // is fully visible.
                    if (nextMapAnimTime < 1f)
                    {
                        // make sure to reset sound effect
                        if (nextMapAnimTime == 0f && playedStarAnimSFX != null && playedStarAnimSFX.Length == 3)
                        {
                            // The star sound flags are cleared only on the frame the animation
                            // starts.
                            for (int i = 0; i < playedStarAnimSFX.Length; i++)
                            {
                                playedStarAnimSFX[i] = false;
                            }
                            playedNewMapAnimSFX = false;
                        }
                        nextMapAnimTime = MathHelper.Min(1f, nextMapAnimTime + elapsedTime * 0.2f);
                    }

                    // Drives the pulse of the play icon on the current dot.
                    selectedDotPulseTime += elapsedTime;
                }

                // Update camera
                camera.Position = camera.ScreenCenter / mapScale + scrollPosition / mapScale;
                // The camera position above is the screen center plus the scroll, both divided by
                // mapScale into map units, so the camera matches the map's zoom.
                camera.Update(elapsedTime);
                camera.GetMatrix(Vector3.One);
            }

            // An automatic scroll runs when the target is not -1 and has not yet been reached.
            if (Math.Abs(wantedScrollPosition.Y + 1f) > float.Epsilon && Math.Abs(wantedScrollPosition.Y - scrollPosition.Y) > float.Epsilon)
            {
                // Momentum from the base class is cleared so it does not fight the automatic
                // scroll.
                scrollSpeed.X = scrollSpeed.Y = 0f;

                // Speed is three times the remaining distance, clamped to between 100 and 1000 per
                // second, then multiplied by mapScale. Example: 500 pixels left gives 1500,
                // clamped to 1000, which is about 16.7 × mapScale pixels per frame at 60 frames
                // per second.
                if (wantedScrollPosition.Y > scrollPosition.Y)
                    scrollPosition.Y = MathHelper.Min(wantedScrollPosition.Y, scrollPosition.Y + elapsedTime * Math.Max(100f, Math.Min(1000f, (wantedScrollPosition.Y - scrollPosition.Y) * 3f)) * mapScale);
                else
                    scrollPosition.Y = MathHelper.Max(wantedScrollPosition.Y, scrollPosition.Y - elapsedTime * Math.Max(100f, Math.Min(1000f, (scrollPosition.Y - wantedScrollPosition.Y) * 3f)) * mapScale);

                // Stop if we have reached our position
                if (Math.Abs(wantedScrollPosition.Y - scrollPosition.Y) <= float.Epsilon)
                {
                    // Reaching the target ends the intro slide and clears the target.
                    initialScroll = false;
                    wantedScrollPosition.Y = -1f;
                }
            }
            else
            {
                // With no target, or the target already reached, the sentinel is restored and the
                // intro flag cleared.
                wantedScrollPosition.Y = -1f;
                if (initialScroll)
                    initialScroll = false;
            }

            // Zoom 
            if (wantedDotZoom != currentDotZoom || currentDotZoom != 1f)
            {
                // Zooming in runs twice as fast as zooming out.
                if (wantedDotZoom > currentDotZoom)
                {
                    currentDotZoom = MathHelper.Min(wantedDotZoom, currentDotZoom + elapsedTime);
                }
                else if (wantedDotZoom < currentDotZoom)
                {
                    currentDotZoom = MathHelper.Max(wantedDotZoom, currentDotZoom - (elapsedTime * 0.5f));
                }

                // Reduce the offset between the mapscreen center and the focused dot center (only when zooming down)
                if (wantedDotZoom == 1f)
                {
                    // When zooming back out, the progress of the horizontal shift is measured
                    // against the full 0.3 zoom-in range. Example: a zoom of 1.15 gives 0.5, which
                    // SmoothStep keeps at 0.5, so the offset is halfway back to centered.
                    mapXOffset = MathHelper.Lerp(basemapXOffset, (zoomToDotXPos * mapScale) - GameSettings.Global.screenResolution.X * 0.5f,
                                                                            MathHelper.SmoothStep(0f, 1f, (currentDotZoom - 1f) / (0.3f)) );
                }
                else
                {
                    // While zooming in, the progress runs from 1 up to the requested zoom, so the
                    // dot is centered when the zoom arrives.
                    mapXOffset = MathHelper.Lerp(basemapXOffset, (zoomToDotXPos * mapScale) - GameSettings.Global.screenResolution.X * 0.5f,
                                                                            MathHelper.SmoothStep(0f, 1f, (currentDotZoom - 1f) / (wantedDotZoom - 1f)) );
                    }

                // The scale changes continuously with the zoom, and both the dots and the camera
                // use it.
                mapScale = basemapScale * currentDotZoom;
                camera.Zoom = new Vector2(this.mapScale);
            }
            else
            {
                // With no zoom active, the map stays centered.
                mapXOffset = basemapXOffset;
            }
            scrollPosition.X = mapXOffset;

            // Stored for the next frame's focus check.
            lastFocus = otherScreenHasFocus || coveredByOtherScreen;
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        #endregion

        #region Draw
		/// <summary>
		/// Draw
		/// </summary>
        public override void Draw(float elapsedTime)
        {
            // The zoom target falls back to 1 every frame, unless the animation below asks for 1.3
            // again.
            wantedDotZoom = 1f;

            // The loading texture fades in over half a second, and Update waits for isLoadDrawn
            // before it calls Load.
            if ( !myContentLoaded || !LoadComplete)
            {
                loadingAlpha = MathHelper.Min(1f, loadingAlpha + elapsedTime * 2f);
                if (!myContentLoaded && !isLoadDrawn && loadingAlpha == 1f)
                    isLoadDrawn = true;
            }
            else
                if (loadingAlpha > 0f)
                {
                    // After loading, the texture fades out at the same rate.
                    loadingAlpha = MathHelper.Max(0f, loadingAlpha - elapsedTime * 2f);
                    if (loadingAlpha == 0f)
                    {
                        // On the first load, the map starts far below and slides up. Otherwise it
                        // starts 100 map units below the target.
                        if (firstTime)
                        {
                            this.scrollPosition.Y = ((float)mapSize.Y * mapScale) * 1.2f;
                            initialScroll = true;
                        }
                        else
                        {
                            scrollPosition.Y = this.wantedScrollPosition.Y + 100f * mapScale;
                        }
                    }
                }

            // While the loading texture is visible, only it is drawn. The transition is held at
            // 0.99 so the base transition does not finish before the map appears.
            if (loadingAlpha > 0f)
            {
                screenManager.SpriteBatch.Begin();
                screenManager.SpriteBatch.Draw(GameSettings.Global.LoadingTexture, 
                                               new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f),
                                               null, Color.White * loadingAlpha, 0f,
                                               new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), 
                                               GameSettings.Global.Scale, 
                                               SpriteEffects.None, 0f);
                screenManager.SpriteBatch.End();
                TransitionPosition = 0.99f;
                ScreenState = SharedClasses.ScreenState.TransitionOn;
                return;
            }

            // Every map sprite comes from this one atlas texture.
            Material campaignTilesMaterial = CampaignPlanetsScreen.CampaignTilesMaterial;

            // First draw scrollable stuff
            screenManager.SpriteBatch.Begin();

            // Draw background
            
            float xValue = -((float)background_square_SrcRec.Height*mapScale);
            // Tiles are laid in columns across the screen width; xValue is the column's x.
            while( xValue < GameSettings.Global.screenResolution.X)
            {
                // Columns start one tile left of the screen. Tiles that lie entirely off screen to
                // the left are skipped.
                if( xValue + background_square_SrcRec.Height*mapScale > 0f )
                {
                    // The first row starts one tile above the point that moves with the scroll.
                    float yValue = -(scrollPosition.Y + background_square_SrcRec.Height * mapScale);
                    // When the scroll is above the top, this start is below the screen top, so it
                    // moves up by whole tiles. Example: a 100-pixel tile and a scroll of -250 give
                    // 150, minus 300, which is -150; the -50 row then covers the top.
                    if (yValue > 0f)
                    {
                        yValue -= background_square_SrcRec.Height * mapScale * (float)Math.Ceiling((float)Math.Abs(scrollPosition.Y) / (float)(background_square_SrcRec.Height*mapScale));
                    }
                    while (yValue < GameSettings.Global.screenResolution.Y)
                    {
                        // Rows that end above the screen are skipped.
                        if (yValue + background_square_SrcRec.Height * mapScale > 0f)
                        {
                            screenManager.SpriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture,
                                                           new Vector2(xValue, yValue),
                                                           background_square_SrcRec, Color.White * TransitionAlpha, 0f,
                                                           Vector2.Zero, mapScale, SpriteEffects.None, 0f);

                        }
                        yValue += background_square_SrcRec.Height*mapScale;
                    }
                }
                xValue += background_square_SrcRec.Width * mapScale;
            }
            


            // Lines fade in as the cube of TransitionAlpha, so they appear later than the
            // background. Lines leading to locked dots are grey.
            Color lineColorLocked = new Color(100,100,100) * TransitionAlpha * TransitionAlpha * TransitionAlpha * transitionInMapAlpha;
            Color lineColorUnlocked = new Color(255,255,255) * TransitionAlpha * TransitionAlpha * TransitionAlpha * transitionInMapAlpha;
            // Becomes true at the first line that leads into a locked dot. From then on, no line
            // takes part in the growth animation.
            bool hasDrawnFirstLocked = false;
            // Draw dotted lines between dots
            for (int i = 0; i < linePositions.Length; i++)
            {
                if (linePositions[i] != null)
                {
                    if (i < missionDots.Count - 1)
                        if (missionDots[i + 1].Locked)
                            hasDrawnFirstLocked = true;

                    // Only the interior dashes are drawn; the end points sit under the dots.
                    for (int j = 1; j < linePositions[i].Length - 1; j++)
                    {
                        // Entry j - 1 holds the rotation of dash j, as laid out in
                        // GenerateLinePositions.
                        float rotation = lineRotations[i][j - 1];
                        float alpha = 1f;
                        float scale = mapScale;
                        // The line growth uses the second half of the animation: 0 until time 0.5,
                        // reaching 1 at about 0.95.
                        float animAlpha = MathHelper.Clamp((nextMapAnimTime - 0.5f) * 2.2f, 0f, 1f);

                        Color lineColor = i < missionDots.Count - 1 && missionDots[i + 1].Locked ? lineColorLocked : lineColorUnlocked;

                        if (!hasDrawnFirstLocked && nextMapAnimTime < 1f)
                        {
                            // The growing line runs from an open dot into the newly opened dot (i
                            // + 1 open, i + 2 locked), or it is the last line on the map.
                            if (i < missionDots.Count - 2 && !missionDots[i + 1].Locked && missionDots[i + 2].Locked || i == missionDots.Count - 2)
                            {
                                // Dashes appear one after another. Example: with 4 dashes and
                                // animAlpha 0.5, the value is 2, so dashes 1 and 2 are fully drawn
                                // and dash 3 is not yet drawn.
                                alpha = MathHelper.Clamp(animAlpha * (linePositions[i].Length - 2) - (j - 1), 0f, 1f);
                                scale = alpha * mapScale;
                                Vector2 vec = Vector2.Lerp(linePositions[i][j - 1], linePositions[i][j], alpha);
                                // The scroll target follows the tip of the growing line.
                                this.wantedScrollPosition.Y = vec.Y * mapScale - GameSettings.Global.screenResolution.Y * 0.5f;
                            }

                            // A fully revealed dash gets the unlocked color; a partly revealed one
                            // blends between the two colors.
                            lineColor = Color.Lerp(lineColorLocked, lineColorUnlocked, alpha);

                            // Draw locked one always
                            if (alpha < 1f)
                                screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, linePositions[i][j] * mapScale - scrollPosition,
                                    line_srcRec, lineColorLocked,
                                    rotation,
                                    new Vector2((float)line_srcRec.Width * 0.5f, (float)line_srcRec.Height * 0.5f), mapScale,
                                    SpriteEffects.None, 0f);
                        }

                        // Dashes with zero alpha are skipped; the grey dash drawn underneath them
                        // shows instead.
                        if (alpha > 0f)
                            // Draw unlocked one only if alpha is greater than 0
                            screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, linePositions[i][j] * mapScale - scrollPosition,
                             line_srcRec, lineColor,
                             rotation,
                             new Vector2((float)line_srcRec.Width * 0.5f, (float)(line_srcRec.Height) * 0.5f), scale,
                             SpriteEffects.None, 0f);
                    }
                }
            }

            bool hasDrawnFirstUnlocked = false;
            // Draw dots
            for (int i = 0; i < missionDots.Count; i++)
            {
                // alpha is always 1 here. It is kept so it can be multiplied into every draw
                // below.
                float alpha = 1f;
                Color drawColor = Color.White * TransitionAlpha * TransitionAlpha * transitionInMapAlpha;
                float scale = mapScale;
                float scaleStars = scale;


                // By default each earned star is drawn fully and each missing one is hidden.
                this.starscale[0] = (missionDots[i].Stars > 0) ? 1f : 0f;
                this.starscale[1] = (missionDots[i].Stars > 1) ? 1f : 0f;
                this.starscale[2] = (missionDots[i].Stars > 2) ? 1f : 0f;
                bool zoomed = false;
                bool animated = false;
                // Before the first locked dot, the star animation plays on the dot that comes just
                // before the newly opened one.
                if (nextMapAnimTime < 1f && !hasDrawnFirstUnlocked)
                {
                    if (zoomed ||
                        i < missionDots.Count - 2 && !missionDots[i + 1].Locked && missionDots[i + 2].Locked || i == missionDots.Count - 2)
                    {
                        // Stars use the first half of the animation, with contA going from 0 to 1
                        // as the time goes from 0 to 0.5.
                        float contA = Math.Min(1f, nextMapAnimTime * 2f);

                        // Stars start after contA passes 0.25, and star s starts when animAlpha1
                        // reaches 0.33 × s. Example: contA 0.75 gives about 0.665, so stars 0 and
                        // 1 are full and star 2 is at about 0.015.
                        float animAlpha1 = MathHelper.Clamp((contA - 0.25f) * 1.33f, 0f, 1f);

                        for (int s = 0; s < 3; s++)
                        {
                            if (missionDots[i].Stars > s)
                            {
                                starscale[s] = Math.Min(1f, (animAlpha1 - s * 0.33f) * 3f);
                                // Marks each star's flag once, while that star is partway through
                                // growing.
                                if (playedStarAnimSFX != null && playedStarAnimSFX.Length > s && !playedStarAnimSFX[s] && starscale[s] > 0f && starscale[s] < 1f)
                                {
                                    playedStarAnimSFX[s] = true;
                                }
                            }
                        }

                        // During the star animation, the view centers on this dot and zooms to
                        // 1.3.
                        if (contA < 1f)
                        {
                            this.wantedScrollPosition.Y = missionDots[i].Position.Y * mapScale - GameSettings.Global.screenResolution.Y * 0.5f;
                            wantedDotZoom = 1.3f;
                            zoomToDotXPos = missionDots[i].Position.X;
                        }
                        animated = true;
                    }
                }
                // The newly opened dot, the last open one before a locked dot, or the last dot on
                // the map pops in over the final tenth of the animation.
                if (!animated && nextMapAnimTime < 1f)
                {
                    if (i < missionDots.Count - 1 && !missionDots[i].Locked && missionDots[i + 1].Locked || i == missionDots.Count - 1)
                    {
                        // The scale is 0 until time 0.9, then grows linearly to full mapScale at
                        // time 1.0.
                        scale = MathHelper.Clamp((nextMapAnimTime - 0.9f) * 10f, 0f, 1f) * mapScale;
                        scaleStars = scale;
                        // The explosion sound plays once, on the first frame the pop-in scale is
                        // between 0 and 1.
                        if (playedNewMapAnimSFX == false && scale > 0f && scale < 1f)
                        {
                            playedNewMapAnimSFX = true;
                            AudioManagerBase.PlayCue(SoundType.SFX, SoundName.rocket_explode);
                        }
                        animated = true;
                    }
                }
                // The current unplayed dot pulses when it is not animating.
                if (!animated && missionDots[i].Stars <= 0 && !missionDots[i].Locked)
                {
                    // Make dot itself pulse
                    float sin = ((float)Math.Sin(selectedDotPulseTime * 6f) + 1f);
                    // sin + 1 lies between 0 and 2, so the play icon's scale swings between 1 and
                    // 1.1 times, at 6 radians per second.
                    scaleStars *= (1f + sin * 0.05f * 1f);
                }

                // Draw start dot
                if (missionDots[i].MapIndex == -2 && missionDots[i + 1].Stars > 0)
                {
                    // dont draw
                }
                else
                {
                    // Completed or unlocked dots get the colored dot. Dots that are still
                    // uncompleted get the grey dot, with its number, while the animation runs.
                    bool drawMapNr = missionDots[i].Stars > 0 || !missionDots[i].Locked;
                    bool drawLockedAnim = nextMapAnimTime < 1f && !(missionDots[i].Stars > 0);

                    // Locked dots, and any uncompleted dot during the animation, draw the grey dot
                    // with its number.
                    if (!drawMapNr || drawLockedAnim)
                    {
                        // While a dot pops in, the grey dot grows to 1.4 times the pop-in scale.
                        // Otherwise it stays at least at mapScale while animating.
                        float maxScale = (drawLockedAnim && drawMapNr) ? Math.Max(mapScale, scale * 1.4f) :
                            drawLockedAnim ? Math.Max(mapScale, scale) : scale;

                        // The grey dot fades out as the colored one grows, so they cross-fade: at
                        // half scale, each has alpha 0.5.
                        float offAlpha = (drawLockedAnim && drawMapNr && scale > 0f) ? 1 - (scale / mapScale) : alpha;

                        // Draw dotoff
                        Vector2 pos = missionDots[i].Position * mapScale - scrollPosition;
                        screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, pos,
                                                       dotoff_srcRec, 
                                                       (i == missionPressedIndex) ? Color.DarkGray * TransitionAlpha * transitionInMapAlpha * offAlpha : drawColor * offAlpha,
                                                       0f, new Vector2((float)dotoff_srcRec.Width * 0.5f, (float)dotoff_srcRec.Height * 0.5f), maxScale,
                                                       SpriteEffects.None, 0f);
                        // Draw map nr on top of dotoff
                        string mapNrString = (i + 1).ToString();
                        // Mission numbers are the dot index plus 1, so the start dot takes number
                        // 1.
                        Vector2 stringSize = this.ScreenManager.Font.MeasureString(mapNrString);
                        Vector2 stringPivot = new Vector2(stringSize.X * 0.5f, stringSize.Y * 0.5f);
                        // The number is moved 4 map units down to sit on the dot graphic.
                        pos.Y += 4 * mapScale;
                        screenManager.SpriteBatch.DrawString(this.ScreenManager.Font, mapNrString, pos, Color.White * TransitionAlpha * transitionInMapAlpha * alpha, 
                                                             0f, stringPivot, maxScale, SpriteEffects.None, 0f);
                    }

                    // Draw unlocked one over
                    if (drawMapNr)
                    {
                        // Draw effect
                        if (missionDots[i].Stars <= 0)
                        {
                            // A rotating starburst, turning 0.3 radians per second, marks an
                            // uncompleted open dot.
                            screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, missionDots[i].Position * mapScale - scrollPosition,
                                                           effect_starburst1_srcRec, drawColor * alpha * TransitionAlpha * TransitionAlpha * transitionInMapAlpha, 
                                                           GameSettings.Global.TotalElapsedTime * 0.3f,
                                                           new Vector2((float)effect_starburst1_srcRec.Width * 0.5f, (float)effect_starburst1_srcRec.Height * 0.5f),
                                                           scale,
                                                           SpriteEffects.None, 0f);
                        }

                        // Draw background
                        float backgroundScale = (drawLockedAnim && drawMapNr) ? Math.Max(mapScale * 0.6f, scale) : scale;
                        // During the animation, the colored background fades in with the pop-in
                        // fraction and never drops below 0.6 of mapScale.
                        float backgroundAlpha = (drawLockedAnim && drawMapNr) ? scale > 0f ? scale / mapScale : 0f : alpha;
                        // A pressed dot turns dark grey; otherwise the planet's medal color tints
                        // the background.
                        screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, missionDots[i].Position * mapScale - scrollPosition,
                                                       doton_srcRec, (i == missionPressedIndex) ? Color.DarkGray * TransitionAlpha * transitionInMapAlpha * backgroundAlpha : planet.medaltint * TransitionAlpha * TransitionAlpha * transitionInMapAlpha * backgroundAlpha,
                                                       0f,
                                                       new Vector2((float)doton_srcRec.Width * 0.5f, (float)doton_srcRec.Height * 0.5f), backgroundScale,
                                                       SpriteEffects.None, 0f);

                        // Draw Dot itself
                        if (missionDots[i].Stars > 0)
                        {
                            // Completed dots show the done icon. Uncompleted ones show the play
                            // icon, at the pulsing scale.
                            screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, missionDots[i].Position * mapScale - scrollPosition,
                                                           ico_done_srcRec, (i == missionPressedIndex)? Color.DarkGray * TransitionAlpha * transitionInMapAlpha * alpha: drawColor * alpha, 0f,
                                                           new Vector2((float)ico_done_srcRec.Width * 0.4f, (float)ico_done_srcRec.Height * 0.55f), scale,
                                                           SpriteEffects.None, 0f);

                        }
                        else
                        {
                            screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, missionDots[i].Position * mapScale - scrollPosition,
                                                           play_srcRec, (i == missionPressedIndex) ? Color.DarkGray * TransitionAlpha * transitionInMapAlpha * alpha : drawColor * alpha, 0f,
                                                           new Vector2((float)play_srcRec.Width * 0.46f, (float)play_srcRec.Height * 0.5f), scaleStars,
                                                           SpriteEffects.None, 0f);
                        }

                        // Draw stars above dot
                        for (int s = 0; s < 3; s++)
                        {
                            // The three stars sit 0.9 star widths apart around the dot, with the
                            // middle one higher (60 map units up instead of 45).
                            Vector2 starPos = missionDots[i].Position * mapScale - scrollPosition + new Vector2((-star_srcRec.Width + s * star_srcRec.Width) * .9f * mapScale, (s == 1) ? -60f * mapScale : -45f * mapScale);
                            //Missing stars, draw gray star for WHOLE star. A gold star will be added below it as necessary.
                            if (missionDots[i].Stars > 0 && starscale[s] < 1f)
                            {
                                // A grey star is drawn only on a completed dot, under any star
                                // that is not fully grown. It spins by (1 - scale) × 2 radians as
                                // it fills.
                                screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, starPos,
                                    star_srcRec, Color.White * TransitionAlpha * transitionInMapAlpha * alpha, (1 - starscale[s]) * 2f,
                                   new Vector2(star_srcRec.Width * .5f, star_srcRec.Height * .5f), 1f * mapScale * TransitionAlpha, SpriteEffects.None, 0f);
                            }

                            //Draw gold star if we have this star earned, or have just earned it.
                            if (starscale[s] > 0f)
                            {
                                // The gold star grows over the grey one; zero or negative scales
                                // hide it.
                                screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, starPos,
                                    starfill_srcRec, Color.White * TransitionAlpha * transitionInMapAlpha * alpha, (1 - starscale[s]) * 2f,
                                  new Vector2(starfill_srcRec.Width * .5f, starfill_srcRec.Height * .5f), starscale[s] * mapScale * TransitionAlpha, SpriteEffects.None, 0f);
                            }
                        }
                    }
                }
                // Every locked dot sets this flag, so the star animation can only apply to dots
                // before the first locked dot.
                if (missionDots[i].Locked)
                    hasDrawnFirstUnlocked = true;
            }

            // Draw top menuline
            float barHeight = 94 * GameSettings.Global.MenuScale;
            // The lower header line slides in with the transition and sits half a bar height below
            // the back button's center.
            float menuLineY = (1f - TransitionPosition) * BackBtn_Rectangle.Bottom - BackBtn_Rectangle.Height * 0.5f  + barHeight * 0.5f ;
            // The upper line sits one bar height above it, and the dark band fills the space
            // between the two.
            float menuLineY2 = menuLineY - barHeight;

            screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture,
                                           new Rectangle(0, (int)menuLineY2, GameSettings.Global.screenResolution.X, (int)barHeight),
                                           blank_srcRec, Color.Black * 0.65f * TransitionAlpha, 0f,
                                           Vector2.Zero, SpriteEffects.None, 0.4f);

            // The upper line is drawn flipped vertically, mirroring the lower one, and stretched
            // to the screen width.
            screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
                                           new Vector2(GameSettings.Global.screenResolution.X * 0.5f, menuLineY2),
                                           menuline_srcRec, Color.White * TransitionAlpha, 0f,
                                           new Vector2(menuline_srcRec.Width * 0.5f, menuline_srcRec.Height * 0.5f),
                                           new Vector2((float)GameSettings.Global.screenResolution.X / (float)menuline_srcRec.Width, GameSettings.Global.MenuScale),
                                           SpriteEffects.FlipVertically, 0.3f);

            screenManager.SpriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture,
                                           new Vector2(GameSettings.Global.screenResolution.X * 0.5f, menuLineY),
                                           menuline_srcRec, Color.White * TransitionAlpha, 0f,
                                           new Vector2(menuline_srcRec.Width * 0.5f, menuline_srcRec.Height * 0.5f),
                                           new Vector2((float)GameSettings.Global.screenResolution.X / (float)menuline_srcRec.Width, GameSettings.Global.MenuScale),
                                           SpriteEffects.None, 0.3f);

            // Draw planet specific images, stars, name and gamemode
            Vector2 planetnrScale = new Vector2(Math.Min(GameSettings.Global.MenuScale, GameSettings.Global.screenResolution.X * 0.5f / (float)planet_srcRec.Width));
            // The planet image is centered in the header band, and its height shrinks toward 0
            // during transitions.
            Vector2 pos2 = new Vector2(GameSettings.Global.screenResolution.X * 0.5f, (menuLineY2 + barHeight * 0.5f) * (1f - TransitionPosition));
            
            //Starburst effects.
            float starburstEffectAlpha = TransitionAlpha * TransitionAlpha * TransitionAlpha * TransitionAlpha * TransitionAlpha;
            // Two starbursts turn in opposite directions behind the planet, at twice its scale.
            // Their alpha is TransitionAlpha to the fifth power, so they appear last.
            screenManager.SpriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, pos2,
                effect_starburst1_srcRec, Color.White * starburstEffectAlpha, GameSettings.Global.TotalElapsedTime * 0.5f,
                            new Vector2((float)effect_starburst1_srcRec.Width * 0.5f, (float)effect_starburst1_srcRec.Height * 0.5f), new Vector2(planetnrScale.X * 2f), SpriteEffects.None, 0.31f);
            screenManager.SpriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, pos2,
                effect_starburst2_srcRec, Color.White * starburstEffectAlpha, -GameSettings.Global.TotalElapsedTime * 0.5f,
                            new Vector2((float)effect_starburst2_srcRec.Width * 0.5f, (float)effect_starburst2_srcRec.Height * 0.5f), new Vector2(planetnrScale.X * 2f), SpriteEffects.None, 0.32f);

            // Draw planet image
            screenManager.SpriteBatch.Draw(CampaignPlanetsScreen.CampaignTilesMaterial.Texture, pos2,
                                           planet_srcRec, Color.White * TransitionAlpha, 0f,
                                           new Vector2(planet_srcRec.Width * 0.5f, planet_srcRec.Height * 0.5f), planetnrScale,
                                           SpriteEffects.None, 0.33f);

            // Draw game mode drawable
            bool smallScreen = GameSettings.Global.screenResolution.X < 600f / GameSettings.Global.MenuScale;
            // The game-mode icon's pivot is its right edge, placed left of the planet, with a
            // tighter gap when the screen is narrower than 600 / MenuScale.
            pos2.X -= smallScreen ? (float)(planet_srcRec.Width) * 0.55f * planetnrScale.X : (float)(planet_srcRec.Width) * 0.7f * planetnrScale.X;
            screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, pos2,
                                           gameMode_srcRec, Color.White * TransitionAlpha, 0f,
                                           new Vector2((float)gameMode_srcRec.Width, (float)gameMode_srcRec.Height * 0.5f), planetnrScale,
                                           SpriteEffects.None, 0.4f);

            // Draw star icon
            pos2.X = smallScreen ? GameSettings.Global.screenResolution.X * 0.5f + (float)(planet_srcRec.Width) * 0.45f * planetnrScale.X : GameSettings.Global.screenResolution.X * 0.5f + (float)(planet_srcRec.Width) * 0.6f * planetnrScale.X;
            // The star icon is filled once the planet has any stars. Its left-middle pivot places
            // it just right of the planet.
            screenManager.SpriteBatch.Draw(campaignTilesMaterial.Texture, pos2,
                                           (planet.nrOfStars > 0) ? starfill_srcRec : star_srcRec, Color.White * TransitionAlpha, 0f,
                                           new Vector2(0f, (float)starfill_srcRec.Height * 0.5f), planetnrScale,
                                           SpriteEffects.None, 0.4f);

            // Draw our totalStar count
            pos2.X += starfill_srcRec.Width * 1.1f * planetnrScale.X;
            // The count text uses 0.7 of the header scale, or less if it would run past the right
            // edge of the screen.
            float starStringScale = Math.Min(planetnrScale.X * 0.7f, (GameSettings.Global.screenResolution.X - pos2.X) / nrOfStarsStringSize.X);
            screenManager.SpriteBatch.DrawString(TeakGame.screenManager.FontBold, nrOfStarsString, pos2,
                                                 Color.White * TransitionAlpha, 0f,
                                                 nrOfStarsStringPivot, starStringScale, SpriteEffects.None, 0.3f);

            // The sprite batch is ended before particles draw, because the particle draw takes the
            // sprite batch and the camera.
            screenManager.SpriteBatch.End();

            // Draw particles
            SceneManager.ParticleEffectManager.Update(elapsedTime);
            // Particles are drawn through the camera, so they follow the map's scroll and zoom.
            SceneManager.ParticleEffectManager.Draw(ScreenManager.SpriteBatch, BlendState.AlphaBlend, camera);

            // The base class draws last, on top of the map and header.
            base.Draw(elapsedTime);
        }
        #endregion
    }
}
