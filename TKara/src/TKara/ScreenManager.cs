/*
 * A game-specific screen manager that sets up the render engine's camera and scene, loads shared
 * fonts, the menu material and particle templates, and owns static achievement and notification
 * managers. Each update passes input to ads and notifications before the screens, then advances
 * the background, achievements, notifications and the profile button while the game has focus. On
 * the first Draw, screens render into a background render target that is then copied to the back
 * buffer. Every Update(float) turns that route off again. A profile button slides in while
 * DisplayProfileInfo is called each frame, and it opens the user screen when clicked. Adding or
 * removing screens refreshes which ads are visible.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses;
using SharedClasses.Helpers.Ads;
using SharedClasses.PivotMenuSystem;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Helpers;
using TKara.Core;

namespace TKara
{
	public class ScreenManager : ScreenManagerBase
	{


		#region Properties

		public SpriteFont FontBold
		{
			get
			{
				return fontBold;
			}
		}

		public InputState Input
		{
			get
			{
				return input;
			}
		}
		#endregion

		#region Fields
		private SpriteFont fontBold;
		/// <summary>
		/// DrawContent draws the particle manager only while this is true and ParticlesHasBeenDrawn
		/// is false.
		/// </summary>
		public bool ParticlesLoaded;
		public Rectangle Blank_srcRec;

		/// <summary>
		/// Created in LoadContent. Screens such as the achievement list reach it through the class
		/// name.
		/// </summary>
		public static AchievementManager AchievementManager;
		public static NotificationManager NotificationManager;

		private string logonString = StringsBase.Get("user_signin");

		public FloodedRenderEngine.SceneItems.Camera CameraMain;
		/// <summary>
		/// Reset at the start of every Draw.
		/// </summary>
		public bool ParticlesHasBeenDrawn = false;

		/// <summary>
		/// Cleared by every Update(float) and forced on by firstDraw, so on its own the
		/// render-target route is used only for the first frame.
		/// </summary>
		public bool DrawOnRenderTarget = true;
		private bool firstDraw = true;
		/// <summary>
		/// Records the choice made at the top of Draw, so the copy to the back buffer matches the
		/// target that was switched to, even if DrawOnRenderTarget changes during base.Draw.
		/// </summary>
		public bool IsDrawingOnRenderTarget = false;

		#endregion


		/// <summary>
		/// Constructs a new screen manager component.
		/// </summary>
		public ScreenManager(Game game)
			: base(game)
		{
			FloodedRenderEngine.FloodedScene scene = new FloodedRenderEngine.FloodedScene();
			this.CameraMain = new FloodedRenderEngine.SceneItems.Camera();
			CameraMain.Enabled = true;
			CameraMain.ViewPortSize = GameSettings.Global.screenResolution;
			CameraMain.Zoom = new Vector2(GameSettings.Global.Scale);
			// Update(0) runs before ScreenCenter is read and again after Position changes, so the
			// position and GetMatrix both use the current viewport, zoom and position.
			CameraMain.Update(0);
			CameraMain.Position = CameraMain.ScreenCenter / GameSettings.Global.Scale;
			CameraMain.Update(0);
			CameraMain.GetMatrix(Vector3.One);
			FloodedRenderEngine.Drawing.DrawingManager.ActiveDrawingCamera = 0;
			FloodedRenderEngine.Drawing.DrawingManager.ActiveRenderCamera = CameraMain;

			// Fills camera slot 0, which ActiveDrawingCamera points to, before
			// DrawingManager.Intialize runs.
			FloodedRenderEngine.Drawing.DrawingManager.Cameras[0] = CameraMain;
			FloodedRenderEngine.Drawing.DrawingManager.Intialize();

			// An empty scene becomes active here. LoadContent later deserializes the particle
			// templates into it, so this must come first.
			FloodedRenderEngine.SceneManager.ActiveScene = scene;
			ParticlesLoaded = false;

		}

		/// <summary>
		/// Initializes all of the screens in the game.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
		}

		/// <summary>
		/// Load graphics content for the game.
		/// </summary>
		protected override void LoadContent()
		{
			spriteBatch = new SpriteBatch(GraphicsDevice);

			// This content manager is shared with the achievement and notification managers
			// created below.
			content = new ThreadSafeContentManager(Game.Services, "Content");

			DrawingManager.LoadContent(spriteBatch.GraphicsDevice, false, false, false, true, false, true, false);

			// The particle manager is created only once and kept across later LoadContent calls.
			if (FloodedRenderEngine.SceneManager.ParticleEffectManager == null)
			{
				FloodedRenderEngine.SceneManager.ParticleEffectManager = new FloodedRenderEngine.ParticleEffectManager(content, spriteBatch.GraphicsDevice, "Effects");
			}

			// The particle definitions are read into the active scene. The "ExplosionEnergy"
			// template must be a ParticleEffect for the cast, and it loads its own materials.
			FloodedRenderEngine.Serialization.SceneSerializer.DeSerializeScene("Content/ParticleEffects.xml", FloodedRenderEngine.SceneManager.ActiveScene);
			((FloodedRenderEngine.SceneItems.ParticleEffect)FloodedRenderEngine.SceneManager.ActiveScene.GetTemplateItem("ExplosionEnergy")).LoadMaterials(content);

			// The menu material is reloaded only when it is missing or its texture has been
			// disposed. Low-memory devices use the "_low" tile sheet.
			if (GameSettings.Global.MenuMaterial == null || GameSettings.Global.MenuMaterial.Texture.IsDisposed)
			{
				if (GameSettings.Global.MenuMaterial != null)
				{
					// Drops the disposed texture from the old material before a new material
					// replaces it.
					GameSettings.Global.MenuMaterial.Texture = null;
				}
				string texture = "MenuTiles";
				if (GameSettings.Global.IsLowMemoryDevice)
				{
					texture = "MenuTiles_low";
				}
				FloodedRenderEngine.Material menuMaterial = FloodedRenderEngine.Material.LoadMaterial(content, System.IO.Path.Combine("Textures\\Tiles", texture));
				GameSettings.Global.MenuMaterial = menuMaterial;
			}

			FloodedRenderEngine.SceneManager.LoadEmbedded(content, "Effects/");

			// A default font shared by all the screens. This saves 
			// each screen having to bother loading their own local copy.
			font = content.Load<SpriteFont>(GameSettings.Global.fontsFolder + "/calibri18");
			fontBold = content.Load<SpriteFont>(GameSettings.Global.fontsFolder + "/TwCenMTCondensed50_FF");

			// Regular text has no extra gap between characters, while the bold font gets 5 extra
			// pixels.
			font.Spacing = 0;
			fontBold.Spacing = 5;

			// Both managers receive the bold font, so they must be created after it is loaded.
			AchievementManager = new AchievementManager(content, fontBold);
			NotificationManager = new NotificationManager(content, fontBold);

			// Tile lookups are safe to run here because the block above guarantees a menu
			// material.
			Blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;

			ico_offlineSrcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_offline").SourceRectangle;
			btn_signinSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("btn_signin").SourceRectangle;
			btn_signedinSourceRectangle = GameSettings.Global.MenuMaterial.GetTileByName("btn_signedin").SourceRectangle;
			ico_newSrcRec = GameSettings.Global.MenuMaterial.GetTileByName("ico_new").SourceRectangle;
			// Gets an initial avatar. DrawProfileInfo later fetches or drops it as the sign-in
			// state changes.
			avatar_texture = GameSettings.Global.ServiceManager.GetProfilePicture(GraphicsDevice);

			base.LoadContent();
		}

		/// <summary>
		/// Unload graphics content used by the game.
		/// </summary>
		protected override void UnloadContent()
		{
			fontBold = null;
			BackgroundScreen.UnloadSpaceContent();
			base.UnloadContent();
		}

		/// <summary>
		/// Allows each screen to run logic.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}

		public override void Update(float elapsedTime)
		{
			// The render-target route is turned off on every update. Only firstDraw, or a caller
			// setting the flag after this point, turns it back on.
			DrawOnRenderTarget = false;
			AudioManagerBase.Update(elapsedTime);
			base.Update(elapsedTime);
		}

		protected override void UpdateContent(float elapsedTime)
		{
			// Cleared before the screens update, so it stays true only if something sets it again
			// during this update.
			GameplayScreen.OnScreen = false;
			if (AdHelperBase.Current.DisplayAds)
			{
				AdHelperBase.Current.HandleInput(input);
			}
			// A tap on the notice is taken before the screens see it.
			NotificationManager.HandleInput(input);

			base.UpdateContent(elapsedTime);

			// Without focus the background, achievements, notifications and profile clicks stay
			// frozen, while screens still get base.UpdateContent.
			if (GameSettings.Global.HasFocus)
			{
				if (GameSettings.backgroundScreen != null)
				{
					GameSettings.backgroundScreen.Update(elapsedTime);
				}
				BackgroundScreen.UpdateSpace(elapsedTime);
				AchievementManager.Update(elapsedTime);
				NotificationManager.Update(elapsedTime);
				ClickedOnProfile();
			}


		}

		public override void Draw(float elapsedTime)
		{
			ParticlesHasBeenDrawn = false;
			// The first frame always goes through the background render target.
			if (firstDraw)
			{
				firstDraw = false;
				DrawOnRenderTarget = true;
			}

			if (DrawOnRenderTarget)
			{
				DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.Background);
				IsDrawingOnRenderTarget = true;
			}
			else
			{
				IsDrawingOnRenderTarget = false;
			}

			base.Draw(elapsedTime);

			if (IsDrawingOnRenderTarget)
			{
				DrawingManager.RenderTargetManager.SwitchTo(RenderTargetInstance.BackBuffer);
				// Opaque blending makes the copied background replace the back buffer's contents
				// instead of mixing with them.
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, null);
				DrawingManager.RenderTargetManager.ResolveToTexture(RenderTargetInstance.Background);
				spriteBatch.Draw(DrawingManager.RenderTargetManager.GetTexture(RenderTargetInstance.Background), Vector2.Zero, Color.White);
				spriteBatch.End();
			}
		}

		public override void RemoveScreen(GameScreenBase screen)
		{
			base.RemoveScreen(screen);
			if (AdHelperBase.Current != null)
			{
				// Ad visibility depends on the screen stack, so it is recomputed after each
				// change.
				AdHelperBase.Current.UpdateVisibleAds();
			}
		}

		public override void AddScreen(GameScreenBase screen, bool now_otherwisenextupdate)
		{
			base.AddScreen(screen, now_otherwisenextupdate);
			// Ads are refreshed only when the flag is true. Otherwise no refresh happens here.
			if (now_otherwisenextupdate && AdHelperBase.Current != null)
			{
				AdHelperBase.Current.UpdateVisibleAds();
			}
		}

		public override void AddScreenBelowTop(GameScreenBase screen)
		{
			base.AddScreenBelowTop(screen);
			if (AdHelperBase.Current != null)
			{
				AdHelperBase.Current.UpdateVisibleAds();
			}
		}

		#region Profile

		private bool profileTouchDown = false;

		private Rectangle ico_newSrcRec;
		private Rectangle ico_offlineSrcRec;
		private Rectangle btn_signinSourceRectangle;
		private Rectangle btn_signedinSourceRectangle;
		Texture2D avatar_texture;

		private Rectangle profilePicSize = new Rectangle();
		private int profileBtnWidth = 0;
		private void ClickedOnProfile()
		{
			// Cleared every frame, so the pressed look lasts only while the pointer is held over
			// the button.
			profileTouchDown = false;
			// Clicks count only when the button has fully slid in, with profileInfoAnimTime at 0.
			if (profileInfoAnimTime == 0)
			{
				bool isDown = false;
				bool click = false;
				if (input.NewClick || input.IsMouseDown())
				{
					// The hit area reaches left over the news badge (profileBtnWidth - picture
					// width), adds a quarter of the width as margin, and is 1.5 times as wide and
					// tall. With X = 700, width 80 and no badge, it spans 680 to 800. With a
					// 130-wide button, it starts at 617.
					Rectangle reversedBtnArea = new Rectangle((int)(profilePicSize.X - ((profileBtnWidth - profilePicSize.Width) + (profileBtnWidth * 0.25f))), (int)(profilePicSize.Y - (profilePicSize.Height * 0.25f)), (int)(profileBtnWidth * 1.5f), (int)(profilePicSize.Height * 1.5f));
					// A new click is tested at its click position. A held press is tested at the
					// current mouse position.
					if (
							((input.NewClick && InputHelper.ClickedOnObject(input.ClickPosition, reversedBtnArea))) ||
							(!input.NewClick && InputHelper.ClickedOnObject(input.GetMousePosition(), reversedBtnArea))
					)
					{
						if (input.NewClick)
						{
							click = true;
						}
						else
						{
							isDown = true;
						}
					}
				}
				if (isDown || click)
				{
					if (click)
					{
						// A completed click opens the user screen, while a press that is still
						// held only darkens the button.
						GameSettings.Global.ServiceManager.TryOpenUserScreen();
					}
					else
					{
						profileTouchDown = true;
					}
				}
			}

		}

		private void DrawProfileInfo()
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);

			if (GameSettings.Global.IsPhone || GameSettings.Global.TinyTablet)
			{
				// The button is right-aligned with the small-screen margin. Its Y is (offset -
				// 100*animTime) * MenuScale, so it sits 100 units higher when animTime is 1 and at
				// the margin when animTime is 0.
				profilePicSize = new Rectangle((int)(GameSettings.Global.screenResolution.X - (btn_signinSourceRectangle.Width * GameSettings.Global.MenuScale) * PivotCategory.btn_draw_scale - PivotCategory.btn_offset_smallscreen * GameSettings.Global.MenuScale), (int)((PivotCategory.btn_offset_smallscreen - (int)(100 * profileInfoAnimTime)) * GameSettings.Global.MenuScale), (int)((btn_signinSourceRectangle.Width * GameSettings.Global.MenuScale) * PivotCategory.btn_draw_scale), (int)((btn_signinSourceRectangle.Height * GameSettings.Global.MenuScale) * PivotCategory.btn_draw_scale));
			}
			else
			{
				profilePicSize = new Rectangle((int)(GameSettings.Global.screenResolution.X - (btn_signinSourceRectangle.Width * GameSettings.Global.MenuScale) * PivotCategory.btn_draw_scale - PivotCategory.btn_offset_largescreen * GameSettings.Global.MenuScale), (int)((PivotCategory.btn_offset_largescreen - (int)(100 * profileInfoAnimTime)) * GameSettings.Global.MenuScale), (int)((btn_signinSourceRectangle.Width * GameSettings.Global.MenuScale) * PivotCategory.btn_draw_scale), (int)((btn_signinSourceRectangle.Height * GameSettings.Global.MenuScale) * PivotCategory.btn_draw_scale));
			}

			Color drawColor = profileTouchDown ? new Color(0, 0, 0) : Color.White;

			Texture2D drawTexture;
			Rectangle drawSourceRectangle;
			// The avatar is picked up once the user is signed in and it has downloaded, and it is
			// dropped after sign-out.
			if (avatar_texture == null)
			{
				if (GameSettings.Global.ServiceManager.IsSignedIn())
				{
					if (GameSettings.Global.ServiceManager.HasDownloadedAvatar)
						avatar_texture = GameSettings.Global.ServiceManager.GetProfilePicture(null);
				}
			}
			else
			{
				if (!GameSettings.Global.ServiceManager.IsSignedIn())
				{
					avatar_texture = null;
				}
			}


			if (avatar_texture == null)
			{
				drawTexture = GameSettings.Global.MenuMaterial.Texture;
				// With no avatar, a non-empty LastServiceID selects the signed-in button and
				// anything else selects the sign-in button.
				if (!String.IsNullOrEmpty(GameSettings.Global.ServiceManager.LastServiceID))
				{
					drawSourceRectangle = btn_signedinSourceRectangle;
				}
				else
				{
					drawSourceRectangle = btn_signinSourceRectangle;
				}
			}
			else
			{
				drawTexture = avatar_texture;
				// The whole avatar is stretched into profilePicSize.
				drawSourceRectangle = new Rectangle(0, 0, drawTexture.Width, drawTexture.Height);

			}

			spriteBatch.Draw(drawTexture, profilePicSize, drawSourceRectangle, drawColor);
			if (GameSettings.Global.ServiceManager.OnlineUser == null)
			{
				// The offline icon is centred on the button's bottom-left corner.
				spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(profilePicSize.X, profilePicSize.Bottom), ico_offlineSrcRec, drawColor, 0, new Vector2(ico_offlineSrcRec.Width * 0.5f, ico_offlineSrcRec.Height * 0.5f), GameSettings.Global.MenuScale * PivotCategory.btn_draw_scale, SpriteEffects.None, 0);
			}

			string txt = "";
			if (GameSettings.Global.ServiceManager.OnlineUser != null && !GameSettings.Global.ServiceManager.OnlineUser.IsAutoCreated)
			{
				txt = GameSettings.Global.ServiceManager.OnlineUser.DisplayName;
			}
			else
			{
				txt = logonString;
			}

			Color pressedFontColor = new Color(237, 233, 173);
			float font_scale = 0.5f * GameSettings.Global.MenuScale;
			Color drawFontColor = profileTouchDown ? pressedFontColor : new Color(229, 221, 209);
			int nrOfNewMessages = GameSettings.Global.GlobalServicesManager.Turn_HasNews + GameSettings.Global.GlobalServicesManager.Challenges_HasNews;
			// The width starts as the picture width and grows below when the news badge is drawn.
			// ClickedOnProfile uses it on the next frame.
			profileBtnWidth = profilePicSize.Width;
			Vector2 fontPosition = new Vector2(profilePicSize.X - 10 * GameSettings.Global.MenuScale, profilePicSize.Y + profilePicSize.Height * 0.5f);
			if (nrOfNewMessages > 0)
			{
				fontPosition.Y = profilePicSize.Y + profilePicSize.Height * 0.75f;
				font_scale = 1 * GameSettings.Global.MenuScale;
				string number = nrOfNewMessages.ToString();
				Vector2 fontorigin = font.MeasureString(number) * 0.5f;
				// A grey copy is offset by one unit as a shadow. Using an origin X of the full
				// text width right-aligns the number just left of the icon.
				spriteBatch.DrawString(font, number, new Vector2(fontPosition.X - (ico_newSrcRec.Width + 1) * GameSettings.Global.MenuScale, fontPosition.Y + (1 * GameSettings.Global.MenuScale)), new Color(100, 100, 100), 0, new Vector2(fontorigin.X * 2, fontorigin.Y), font_scale, SpriteEffects.None, 0);
				spriteBatch.DrawString(font, number, new Vector2(fontPosition.X - ico_newSrcRec.Width * GameSettings.Global.MenuScale, fontPosition.Y), drawFontColor, 0, new Vector2(fontorigin.X * 2, fontorigin.Y), font_scale, SpriteEffects.None, 0);
				Vector2 newIconOffsetPosition = Vector2.Zero;
				// For the first second of each 7-second cycle the icon jitters by up to
				// ±2*MenuScale. X repeats 10 times in that second and Y 9 times. At 0.25, X is 0
				// and Y is -1 at MenuScale 1.
				float iconAnim = GameSettings.Global.TotalElapsedTime % 7;
				if (iconAnim < 1)
				{
					float offsetSize = (2 * GameSettings.Global.MenuScale);
					newIconOffsetPosition.X += MathHelper.Lerp(-offsetSize, offsetSize, (((iconAnim * 10) % 1f)));
					newIconOffsetPosition.Y += MathHelper.Lerp(-offsetSize, offsetSize, (((iconAnim * 9) % 1f)));
				}


				// The origin at the icon's right edge and mid-height puts the icon to the left of
				// fontPosition.
				spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, new Vector2(fontPosition.X + newIconOffsetPosition.X, fontPosition.Y + newIconOffsetPosition.Y - (4 * GameSettings.Global.MenuScale)), ico_newSrcRec, Color.White, 0, new Vector2(ico_newSrcRec.Width * 1, ico_newSrcRec.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0);
				// Widens the hit area by the scaled number width plus the icon width.
				profileBtnWidth += (int)(fontorigin.X * 2 * font_scale + ico_newSrcRec.Width * GameSettings.Global.MenuScale);
				fontPosition.Y = profilePicSize.Y + profilePicSize.Height * 0.3f;

			}



			spriteBatch.End();
		}

		private bool displayProfileInfo = false;
		private float profileInfoAnimTime = 1;
		/// <summary>
		/// Must be called every frame to keep the button shown, because DrawContent clears the flag
		/// after each use.
		/// </summary>
		public void DisplayProfileInfo()
		{
			displayProfileInfo = true;
		}
		#endregion
		#region Draw

		/// <summary>
		/// Tells each screen to draw itself.
		/// </summary>
		protected override void DrawContent(float elapsedTime)
		{
			// The background screen is drawn unless it is absent or
			// GameplayScreen.transitionOffset is exactly 1, in which case the space background is
			// drawn.
			if (GameSettings.backgroundScreen != null && GameplayScreen.transitionOffset != 1)
			{
				GameSettings.backgroundScreen.Draw(spriteBatch);
			}
			else
			{
				spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);

				BackgroundScreen.DrawSpace(spriteBatch);

				spriteBatch.End();
			}

			base.DrawContent(elapsedTime);

			// Particles are drawn after the screens.
			if (!ParticlesHasBeenDrawn && ParticlesLoaded)
			{
				FloodedRenderEngine.SceneManager.ParticleEffectManager.Draw(spriteBatch, BlendState.AlphaBlend, CameraMain);
			}

			if (profileInfoAnimTime < 1)
			{
				DrawProfileInfo();
			}

			if (displayProfileInfo)
			{
				// A profileInfoAnimTime of 1 means hidden and 0 means fully shown. It moves
				// 2*elapsed per frame, so sliding takes half a second, or 30 frames at 1/60 s.
				profileInfoAnimTime = Math.Max(0, profileInfoAnimTime - elapsedTime * 2);
				displayProfileInfo = false;
			}
			else
			{
				if (profileInfoAnimTime < 1)
					profileInfoAnimTime = Math.Min(1, profileInfoAnimTime + elapsedTime * 2);
			}


		}

		protected override void DrawEnd()
		{
			base.DrawEnd();
			// Achievement and notification pop-ups are drawn after base.DrawEnd, so they come
			// after everything it draws.
			AchievementManager.Draw(spriteBatch);
			NotificationManager.Draw(spriteBatch);

		}




		#endregion

		public void DisplayTrialMessage()
		{
			var scr = new TrialScreen();
			// The manager is assigned before AddScreen so the new screen already has it when
			// added.
			scr.ScreenManager = this;
			this.AddScreen(scr);
		}

	}
}
