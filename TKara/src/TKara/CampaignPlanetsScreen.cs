/*
 * Shows the campaign's planet menu as one pivot category, with a dark bar under the back button
 * holding one slot per planet. Each slot shows an empty diamond, or the planet's medal once the
 * artifact on that planet's last map has stars. On a first load, Load waits until Draw has faded a
 * loading image fully in, and Update then runs it; later loads run directly from LoadContent.
 * Input is ignored, and the menu is held at the start of its transition, until content is ready
 * and the loading image has faded out. A newly earned medal is found while drawing, by comparing
 * saved stars with lastArtifacts, and is then shown as a reveal animation that Update times and
 * DrawBetweenBackAndPivots renders.
 */
namespace TKara
{
	internal class CampaignPlanetsScreen : PivotMenuScreen, System.IDisposable
	{
		/// <summary>
		/// Shared by every instance: while true, the next LoadContent leaves Load to Update behind
		/// the loading image. Load clears it and UnloadContent sets it again.
		/// </summary>
		private static bool firstTimeLoad = true;
		private FloodedRenderEngine.Helpers.ThreadSafeContentManager content;
		private bool isLoading;
		private bool isLoadDrawn;
		private bool myContentLoaded;
		private float loadingAlpha;
		private Microsoft.Xna.Framework.Rectangle[] medals_sourceRectangle;
		private Microsoft.Xna.Framework.Rectangle medalback_sourceRectangle;
		private Microsoft.Xna.Framework.Color[] medals_tint;
		private Microsoft.Xna.Framework.Vector2 medalPosition;
		private float medalScale;
		private Microsoft.Xna.Framework.Vector2 medalOrigin;
		/// <summary>
		/// Per planet, whether its medal is already treated as shown. Drawing compares it with the
		/// saved stars so each medal's reveal animation starts once.
		/// </summary>
		private bool[] lastArtifacts;
		/// <summary>
		/// Animation clock from 0 to 1. It rises at half the elapsed seconds while artifactAnimOn
		/// (two seconds to full) and falls at the full elapsed rate afterward (one second back to
		/// 0).
		/// </summary>
		private float artifactAnimTime;
		/// <summary>
		/// Planet whose medal is animating, or -1 when none is.
		/// </summary>
		private int artifactAnimIndex;
		private bool artifactAnimOn;
		/// <summary>
		/// Seconds the revealed medal stays at full progress before it starts back to its slot;
		/// counted down in Update.
		/// </summary>
		private float artifactWaitTime = 1.5f;
		/// <summary>
		/// Cached from CampaignTilesMaterial the first time Load finds Width zero. UnloadContent
		/// does not reset these.
		/// </summary>
		public static Microsoft.Xna.Framework.Rectangle effect_starburst1SourceRectangle;
		public static Microsoft.Xna.Framework.Rectangle effect_starburst2SourceRectangle;
		private Microsoft.Xna.Framework.Rectangle menuline_srcRec;
		/// <summary>
		/// Static, and loaded through the content manager of whichever instance first finds it
		/// null. UnloadContent sets it to null so the next Load loads it again.
		/// </summary>
		public static FloodedRenderEngine.Material CampaignTilesMaterial;
		
		public CampaignPlanetsScreen() : 
				base()
		{
			this.categories.Add(new TKara.PivotMenuSystem.CampaignPlanetsPivot(this));
			this.DisplayBackBtn = true;
			this.myContentLoaded = false;
			this.isLoading = false;
			this.isLoadDrawn = false;
			this.loadingAlpha = 0f;
			this.artifactAnimOn = false;
			// Draw compares each planetIndex against this, so -1 means no planet is drawn as
			// animating.
			this.artifactAnimIndex = -1;
			this.artifactAnimTime = 0f;
			this.TransitionOnTime = 0.5f;
			this.TransitionOffTime = 0.5f;
			// Runs at construction, before Load and Draw read bestStars from CampaignMapList.
			TKara.GameSettings.Global.SaveManager.RefreshPlanetStars();
			this.EnabledGestures = Microsoft.Xna.Framework.Input.Touch.GestureType.Tap | Microsoft.Xna.Framework.Input.Touch.GestureType.Flick;
		}
		
		public override void LoadContent()
		{
			// On the first load the work is deferred: Draw fades the loading image in and sets
			// isLoadDrawn, and Update then calls Load. On later loads Load runs here at once.
			if (!CampaignPlanetsScreen.firstTimeLoad)
			{
				this.isLoading = true;
				this.Load();
			}
			// Marks the base load as done even while Load is still pending, so the loading checks
			// in Update and Draw then depend on myContentLoaded.
			this.loadComplete = true;
		}
		
		private void Load()
		{
			// Each call creates a new content manager; Dispose and UnloadContent release it.
			this.content = new FloodedRenderEngine.Helpers.ThreadSafeContentManager(((Microsoft.Xna.Framework.GameComponent)this.screenManager).Game.Services, "Content");
			if (TKara.CampaignPlanetsScreen.CampaignTilesMaterial == null)
			{
				TKara.CampaignPlanetsScreen.CampaignTilesMaterial = FloodedRenderEngine.Material.LoadMaterial(this.content, System.IO.Path.Combine("Textures\\Tiles", "menu_campaign_tiles"));
			}
			// An unset Rectangle has Width 0, which marks the starburst tiles as not yet cached.
			if (TKara.CampaignPlanetsScreen.effect_starburst1SourceRectangle.Width == 0)
			{
				TKara.CampaignPlanetsScreen.effect_starburst1SourceRectangle = TKara.CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("effect_starburst1").SourceRectangle;
				TKara.CampaignPlanetsScreen.effect_starburst2SourceRectangle = TKara.CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("effect_starburst2").SourceRectangle;
			}
			this.menuline_srcRec = TKara.GameSettings.Global.MenuMaterial.GetTileByName("menuline").SourceRectangle;
			this.medalback_sourceRectangle = TKara.CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName("diamond_back").SourceRectangle;
			this.medals_sourceRectangle = new Microsoft.Xna.Framework.Rectangle[TKara.GameSettings.Global.CampaignMapList.Length];
			this.medals_tint = new Microsoft.Xna.Framework.Color[TKara.GameSettings.Global.CampaignMapList.Length];
			this.lastArtifacts = new bool[TKara.GameSettings.Global.CampaignMapList.Length];
			// For each planet, every map with an artifact piece sets that planet's medal tile and
			// tint. lastArtifacts starts true if any such map already has stars, so medals earned
			// before this load appear without animation.
			for (int planetIndex = 0; planetIndex < TKara.GameSettings.Global.CampaignMapList.Length; planetIndex++)
			{
				for (int mapIndex = 0; mapIndex < TKara.GameSettings.Global.CampaignMapList[planetIndex].Length; mapIndex++)
				{
					if (TKara.GameSettings.Global.CampaignMapList[planetIndex][mapIndex].artifactPiece >= 0)
					{
						if (TKara.GameSettings.Global.CampaignMapList[planetIndex][mapIndex].bestStars > 0)
						{
							this.lastArtifacts[planetIndex] = true;
						}
						this.medals_sourceRectangle[planetIndex] = TKara.CampaignPlanetsScreen.CampaignTilesMaterial.GetTileByName(TKara.GameSettings.Global.CampaignPlanets[planetIndex].medaltilename).SourceRectangle;
						this.medals_tint[planetIndex] = TKara.GameSettings.Global.CampaignPlanets[planetIndex].medaltint;
					}
				}
			}
			// Runs after the medal rectangles exist, so medalOrigin can be taken from the first
			// one.
			this.ResolutionChanged();
			// These flags change only after every tile is resolved; until myContentLoaded is true,
			// Update and Draw keep showing the loading image.
			CampaignPlanetsScreen.firstTimeLoad = false;
			this.myContentLoaded = true;
			this.isLoading = false;
			base.LoadContent();
		}
		
		public void Dispose()
		{
			if (this.content != null)
			{
				this.content.Unload();
				this.content.Dispose();
			}
			this.content = null;
		}
		
		public override void UnloadContent()
		{
			TKara.CampaignPlanetsScreen.CampaignTilesMaterial = null;
			this.myContentLoaded = false;
			this.isLoading = false;
			if (this.content != null)
			{
				this.content.Unload();
				this.content = null;
			}
			// Makes the next instance defer its load behind the loading image again.
			CampaignPlanetsScreen.firstTimeLoad = true;
			for (int i = 0; i < 3; i++)
			{
				System.GC.Collect();
			}
			base.UnloadContent();
		}
		
		public override void ResolutionChanged()
		{
			Microsoft.Xna.Framework.Rectangle firstMedal;
			if (TKara.GameSettings.Global.UseVerticalMenu)
			{
				this.scrollDirection = SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical;
			}
			else
			{
				this.scrollDirection = SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Horizontal;
			}
			// Example: MenuScale 1.5 gives medalScale 0.9; DrawBetweenBackAndPivots still caps
			// this by the available spacing.
			this.medalScale = 0.6f * TKara.GameSettings.Global.MenuScale;
			if (this.medals_sourceRectangle != null && this.medals_sourceRectangle.Length > 0)
			{
				// Every medal is drawn with this origin, the centre of the first planet's medal
				// tile. Before Load the array is null and the previous origin is kept.
				firstMedal = this.medals_sourceRectangle[0];
				this.medalOrigin = new Microsoft.Xna.Framework.Vector2((firstMedal.Width * 0.5f), (firstMedal.Height * 0.5f));
			}
			base.ResolutionChanged();
		}
		
		public override void HandleInput(InputState input)
		{
			// Menu input is dropped while loading, so no item can be chosen before content exists.
			if (!this.myContentLoaded) return;
			base.HandleInput(input);
		}
		
		protected override void OnCancel()
		{
			// Exits only when fully on screen, not already exiting and not loading; the base
			// handler runs in every case.
			if ((this.TransitionPosition == 0f) && (!this.IsExiting) && (!this.isLoading))
			{
				this.ExitScreen();
			}
			base.OnCancel();
		}
		
		/// <summary>
		/// When the given planet's last map has an artifact piece with stars that lastArtifacts
		/// does not yet show, exits the first CampaignPlanetScreen in the screen manager. That
		/// uncovers this screen, whose drawing then starts the medal reveal. Otherwise nothing
		/// happens.
		/// </summary>
		public void FinalMapCompleted(int planetIndex)
		{
			int lastMapIndex = TKara.GameSettings.Global.CampaignMapList[planetIndex].Length - 1;
			if (((TKara.GameSettings.Global.CampaignMapList[planetIndex][lastMapIndex].artifactPiece >= 0) && (TKara.GameSettings.Global.CampaignMapList[planetIndex][lastMapIndex].bestStars > 0)) && (!this.lastArtifacts[planetIndex]))
			{
				SharedClasses.GameScreenBase[] screens = this.screenManager.GetScreens();
				int screenIndex = 0;
				int screenCount = screens.Length;
				while (screenIndex < screenCount)
				{
					object screen = screens[screenIndex];
					if (((screenCount > screenIndex) && (screen != null)) && (screen is TKara.CampaignPlanetScreen))
					{
						((TKara.CampaignPlanetScreen)screen).ExitScreen();
						return;
					}
					screenIndex = screenIndex + 1;
				}
			}
		}
		
		public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// A deferred Load starts only after Draw has set isLoadDrawn, so the loading image is
			// fully visible while Load blocks this frame.
			if (!this.myContentLoaded)
			{
				if ((!this.isLoading) && this.isLoadDrawn)
				{
					this.isLoading = true;
					this.Load();
				}
				return;
			}
			// The animation clock moves only when the screen is fully transitioned on.
			if ((this.TransitionPosition == 0f))
			{
				if (this.artifactAnimOn)
				{
					// Example: at 60 frames per second (elapsed 0.0167) the clock gains about
					// 0.0083 per frame and reaches 1 after two seconds; artifactWaitTime then
					// counts down before the return starts.
					this.artifactAnimTime = System.Math.Min(((this.artifactAnimTime + (elapsedTime * 0.5f))), 1f);
					if ((this.artifactAnimTime == 1f))
					{
						if ((this.artifactWaitTime > 0f))
						{
							this.artifactWaitTime = this.artifactWaitTime - elapsedTime;
						}
						else
						{
							this.artifactAnimOn = false;
						}
					}
				}
				else
				{
					// Reaching 0 frees artifactAnimIndex, so the medal is again drawn normally in
					// its slot.
					this.artifactAnimTime = System.Math.Max(((this.artifactAnimTime - (elapsedTime * 1f))), 0f);
					if ((this.artifactAnimTime == 0f))
					{
						this.artifactAnimIndex = -1;
					}
				}
			}
			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
		}
		
		public override void Draw(float elapsedTime)
		{
			if ((!this.myContentLoaded) || (!this.LoadComplete))
			{
				// The loading image fades in at 2 per second (half a second to full). isLoadDrawn
				// is set only once it is fully opaque, which lets Update start the deferred Load.
				this.loadingAlpha = System.Math.Min(1f, ((this.loadingAlpha + (elapsedTime * 2f))));
				if (((!this.myContentLoaded) && (!this.isLoadDrawn)) && (this.loadingAlpha == 1f))
				{
					this.isLoadDrawn = true;
				}
			}
			else
			{
				if ((this.loadingAlpha > 0f))
				{
					// After loading, the image fades out at the same rate.
					this.loadingAlpha = System.Math.Max(0f, ((this.loadingAlpha - (elapsedTime * 2f))));
				}
			}
			if ((this.loadingAlpha > 0f))
			{
				this.screenManager.SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, null, null, null, null, null);
				this.screenManager.SpriteBatch.Draw(TKara.GameSettings.Global.LoadingTexture, new Microsoft.Xna.Framework.Vector2((TKara.GameSettings.Global.screenResolution.X * 0.5f), (TKara.GameSettings.Global.screenResolution.Y * 0.5f)), null, (Microsoft.Xna.Framework.Color.White * this.loadingAlpha), 0f, new Microsoft.Xna.Framework.Vector2((TKara.GameSettings.Global.LoadingTexture.Width * 0.5f), (TKara.GameSettings.Global.LoadingTexture.Height * 0.5f)), TKara.GameSettings.Global.Scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
				this.screenManager.SpriteBatch.End();
				// While the loading image is visible the menu is not drawn, and the transition is
				// pinned at 0.99 in TransitionOn, so the menu slides in only after the image has
				// gone.
				this.TransitionPosition = 0.99f;
				this.ScreenState = SharedClasses.ScreenState.TransitionOn;
				return;
			}
			base.Draw(elapsedTime);
		}
		
		protected override void DrawBetweenBackAndPivots(float elapsedTime)
		{
			if ((!this.loadComplete) || (!this.myContentLoaded) || this.isLoading) return;
			// The bar's centre sits on the back button's vertical centre when TransitionPosition
			// is 0 and moves up, off the top, as the position nears 1.
			float barHeight = (94f * TKara.GameSettings.Global.MenuScale);
			float bottomLineY = ((1f - this.TransitionPosition) * this.BackBtn_Rectangle.Bottom) - (this.BackBtn_Rectangle.Height * 0.5f) + (barHeight * 0.5f);
			float topLineY = (bottomLineY - barHeight);
			// A dark translucent strip fills the bar, then the menuline tile is stretched to
			// screen width along its top edge (flipped) and its bottom edge.
			this.screenManager.SpriteBatch.Draw(TKara.GameSettings.Global.MenuMaterial.Texture, new Microsoft.Xna.Framework.Rectangle(0, ((int)(topLineY)), TKara.GameSettings.Global.screenResolution.X, ((int)(barHeight))), new System.Nullable<Microsoft.Xna.Framework.Rectangle>(this.ScreenManager.Blank_srcRec), ((Microsoft.Xna.Framework.Color.Black * 0.65f) * this.TransitionAlpha), 0f, Microsoft.Xna.Framework.Vector2.Zero, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.091f);
			this.screenManager.SpriteBatch.Draw(TKara.GameSettings.Global.MenuMaterial.Texture, new Microsoft.Xna.Framework.Vector2((TKara.GameSettings.Global.screenResolution.X * 0.5f), topLineY), new System.Nullable<Microsoft.Xna.Framework.Rectangle>(this.menuline_srcRec), (Microsoft.Xna.Framework.Color.White * this.TransitionAlpha), 0f, new Microsoft.Xna.Framework.Vector2((this.menuline_srcRec.Width * 0.5f), (this.menuline_srcRec.Height * 0.5f)), new Microsoft.Xna.Framework.Vector2((((float)(TKara.GameSettings.Global.screenResolution.X)) / ((float)(this.menuline_srcRec.Width))), TKara.GameSettings.Global.MenuScale), Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipVertically, 0.09f);
			this.screenManager.SpriteBatch.Draw(TKara.GameSettings.Global.MenuMaterial.Texture, new Microsoft.Xna.Framework.Vector2((TKara.GameSettings.Global.screenResolution.X * 0.5f), bottomLineY), new System.Nullable<Microsoft.Xna.Framework.Rectangle>(this.menuline_srcRec), (Microsoft.Xna.Framework.Color.White * this.TransitionAlpha), 0f, new Microsoft.Xna.Framework.Vector2((this.menuline_srcRec.Width * 0.5f), (this.menuline_srcRec.Height * 0.5f)), new Microsoft.Xna.Framework.Vector2((((float)(TKara.GameSettings.Global.screenResolution.X)) / ((float)(this.menuline_srcRec.Width))), TKara.GameSettings.Global.MenuScale), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.09f);
			for (int planetIndex = 0; planetIndex < TKara.GameSettings.Global.CampaignMapList.Length; planetIndex++)
			{
				int lastMapIndex = (TKara.GameSettings.Global.CampaignMapList[planetIndex].Length - 1);
				float medalRotation = 0f;
				float medalDepth = 0.05f;
				// Spacing divides the room right of the back button among the planet count plus
				// one, in unscaled units, capped at 100. Example: width 1280, back button right
				// 180, 4 planets, MenuScale 1 gives 1100/5 = 220, capped to 100, so medals sit at
				// x = 280, 380, 480, 580.
				float medalSpacing = System.Math.Min(100f, ((TKara.GameSettings.Global.screenResolution.X - this.BackBtn_Rectangle.Right) / (((float)(TKara.GameSettings.Global.CampaignMapList.Length + 1)) * TKara.GameSettings.Global.MenuScale)));
				float medalOffset = medalSpacing;
				// Limits the scale so a medal of the first tile's width fits within its spacing.
				float baseScale = System.Math.Min(this.medalScale, ((medalSpacing * TKara.GameSettings.Global.MenuScale) / ((float)(this.medals_sourceRectangle[0].Width))));
				// Y is the bar centre times (1 - TransitionPosition), so the row moves toward the
				// top during transitions.
				this.medalPosition = new Microsoft.Xna.Framework.Vector2((this.BackBtn_Rectangle.Right + ((medalOffset + (planetIndex * medalSpacing)) * TKara.GameSettings.Global.MenuScale)), ((topLineY + (barHeight * 0.5f)) * (1f - this.TransitionPosition)));
				Microsoft.Xna.Framework.Vector2 drawPosition = this.medalPosition;
				float drawScale = baseScale;
				if ((planetIndex == this.artifactAnimIndex))
				{
					float burstAlpha = 0f;
					if ((this.artifactAnimTime > 0f))
					{
						if (this.artifactAnimOn)
						{
							// While rising, the medal reaches the screen centre at full menu scale
							// when the clock is 0.5 (one second in), and the burst fades in only
							// after progress 0.5. Example: clock 0.375 gives SmoothStep of 0.75 =
							// 0.84, burst alpha 0.69.
							float progress = Microsoft.Xna.Framework.MathHelper.SmoothStep(0f, 1f, System.Math.Min(1f, ((this.artifactAnimTime * 2f))));
							burstAlpha = System.Math.Max(0f, ((progress - 0.5f) * 2f));
							drawScale = Microsoft.Xna.Framework.MathHelper.Lerp(baseScale, TKara.GameSettings.Global.MenuScale, progress);
							drawPosition = Microsoft.Xna.Framework.Vector2.Lerp(this.medalPosition, new Microsoft.Xna.Framework.Vector2((TKara.GameSettings.Global.screenResolution.X * 0.5f), (TKara.GameSettings.Global.screenResolution.Y * 0.5f)), progress);
						}
						else
						{
							// While returning, position, scale and burst alpha all follow the
							// falling clock directly, so the medal glides back to its slot as the
							// burst fades.
							float progress = Microsoft.Xna.Framework.MathHelper.SmoothStep(0f, 1f, System.Math.Min(1f, this.artifactAnimTime));
							burstAlpha = progress;
							drawScale = Microsoft.Xna.Framework.MathHelper.Lerp(baseScale, TKara.GameSettings.Global.MenuScale, progress);
							drawPosition = Microsoft.Xna.Framework.Vector2.Lerp(this.medalPosition, new Microsoft.Xna.Framework.Vector2((TKara.GameSettings.Global.screenResolution.X * 0.5f), (TKara.GameSettings.Global.screenResolution.Y * 0.5f)), progress);
						}
					}
					if ((burstAlpha > 0f))
					{
						Microsoft.Xna.Framework.Vector2 burstPosition = new Microsoft.Xna.Framework.Vector2(drawPosition.X, drawPosition.Y);
						// The two starbursts spin in opposite directions with total elapsed time
						// and are drawn at seven times the medal's scale in the same orange tint.
						this.screenManager.SpriteBatch.Draw(TKara.CampaignPlanetsScreen.CampaignTilesMaterial.Texture, burstPosition, new System.Nullable<Microsoft.Xna.Framework.Rectangle>(TKara.CampaignPlanetsScreen.effect_starburst2SourceRectangle), (new Microsoft.Xna.Framework.Color(209, 126, 19) * burstAlpha), (-TKara.GameSettings.Global.TotalElapsedTime), new Microsoft.Xna.Framework.Vector2((TKara.CampaignPlanetsScreen.effect_starburst2SourceRectangle.Width * 0.5f), (TKara.CampaignPlanetsScreen.effect_starburst2SourceRectangle.Height * 0.5f)), (drawScale * 7f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.07f);
						this.screenManager.SpriteBatch.Draw(TKara.CampaignPlanetsScreen.CampaignTilesMaterial.Texture, burstPosition, new System.Nullable<Microsoft.Xna.Framework.Rectangle>(TKara.CampaignPlanetsScreen.effect_starburst1SourceRectangle), (new Microsoft.Xna.Framework.Color(209, 126, 19) * burstAlpha), TKara.GameSettings.Global.TotalElapsedTime, new Microsoft.Xna.Framework.Vector2((TKara.CampaignPlanetsScreen.effect_starburst1SourceRectangle.Width * 0.5f), (TKara.CampaignPlanetsScreen.effect_starburst1SourceRectangle.Height * 0.5f)), (drawScale * 7f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.07f);
					}
				}
				// The empty diamond stays in the slot while its planet animates or while its last
				// map's artifact has no stars. It is drawn at the slot position, not the animated
				// one.
				if (((this.artifactAnimIndex == planetIndex) || (TKara.GameSettings.Global.CampaignMapList[planetIndex][lastMapIndex].artifactPiece < 0)) || (TKara.GameSettings.Global.CampaignMapList[planetIndex][lastMapIndex].bestStars <= 0))
				{
					this.screenManager.SpriteBatch.Draw(TKara.CampaignPlanetsScreen.CampaignTilesMaterial.Texture, new Microsoft.Xna.Framework.Vector2(this.medalPosition.X, this.medalPosition.Y), new System.Nullable<Microsoft.Xna.Framework.Rectangle>(this.medalback_sourceRectangle), (Microsoft.Xna.Framework.Color.White * this.TransitionAlpha), medalRotation, new Microsoft.Xna.Framework.Vector2((this.medalback_sourceRectangle.Width * 0.5f), (this.medalback_sourceRectangle.Height * 0.5f)), (drawScale * 1.66f), Microsoft.Xna.Framework.Graphics.SpriteEffects.None, medalDepth);
				}
				// Only a planet whose last map has an artifact piece with stars shows its medal.
				if (((TKara.GameSettings.Global.CampaignMapList[planetIndex][lastMapIndex].artifactPiece >= 0) && (TKara.GameSettings.Global.CampaignMapList[planetIndex][lastMapIndex].bestStars > 0)))
				{
					Microsoft.Xna.Framework.Vector2 medalDrawPosition = drawPosition;
					// The first frame that finds a newly earned medal marks it shown and starts
					// the reveal for this planet, replacing any animation in progress.
					if ((!this.lastArtifacts[planetIndex]))
					{
						this.lastArtifacts[planetIndex] = true;
						this.artifactAnimOn = true;
						this.artifactAnimTime = 0f;
						this.artifactAnimIndex = planetIndex;
					}
					if ((this.artifactAnimIndex == planetIndex))
					{
						if (this.artifactAnimOn)
						{
							// While rising, the medal moves from below the bottom edge to the
							// screen centre slightly ahead of the clock (factor 1.2, complete at
							// about 0.83). It also unwinds a rotation of -10 radians to 0.
							float riseProgress = Microsoft.Xna.Framework.MathHelper.SmoothStep(0f, 1f, System.Math.Min(1f, ((this.artifactAnimTime * 1.2f))));
							medalDrawPosition = Microsoft.Xna.Framework.Vector2.Lerp(new Microsoft.Xna.Framework.Vector2((TKara.GameSettings.Global.screenResolution.X * 0.5f), (TKara.GameSettings.Global.screenResolution.Y + (this.medals_sourceRectangle[0].Height * TKara.GameSettings.Global.MenuScale))), new Microsoft.Xna.Framework.Vector2((TKara.GameSettings.Global.screenResolution.X * 0.5f), (TKara.GameSettings.Global.screenResolution.Y * 0.5f)), riseProgress);
							medalRotation = Microsoft.Xna.Framework.MathHelper.Lerp(-10f, 0f, riseProgress);
							medalDepth = 0.04f;
						}
					}
					this.screenManager.SpriteBatch.Draw(TKara.CampaignPlanetsScreen.CampaignTilesMaterial.Texture, new Microsoft.Xna.Framework.Vector2(medalDrawPosition.X, medalDrawPosition.Y), new System.Nullable<Microsoft.Xna.Framework.Rectangle>(this.medals_sourceRectangle[planetIndex]), (this.medals_tint[planetIndex] * this.TransitionAlpha), medalRotation, this.medalOrigin, drawScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, medalDepth);
				}
			}
			base.DrawBetweenBackAndPivots(elapsedTime);
		}
	}
}
