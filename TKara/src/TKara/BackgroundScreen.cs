/*
 * Draws layered backgrounds for game screens: concrete subclasses supply Draw, while this base
 * holds two drawing parts. The first is a static "space" layer of nebula, stars, separators and
 * planets, shared by every screen. It reads its source rectangles from the global menu material on
 * a background task and scrolls up as GameplayScreen.transitionOffset grows. The second is a
 * per-screen pair of bobbing pillars with small star sprites drifting around them.
 * SetResolutionBasedValues derives the static offsets and repositions the main camera; it runs on
 * construction, on LoadSpaceContent and on ResolutionChanged. LoadContent must run before
 * UpdatePilar and DrawPilar, and DrawPilar records the pillar positions that Draw_FireFlies then
 * reads.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems.TileGridClasses;
using MexondGames.Game;
using SharedClasses;


namespace TKara
{
	public abstract class BackgroundScreen
	{
		/// <summary>
		/// Set by LoadContent and cleared by UnloadContent; the constructor starts it false.
		/// </summary>
		public bool contentLoaded;
		/// <summary>
		/// Shared by all screens; LoadSpace sets it only after every space rectangle is assigned,
		/// so DrawSpace skips drawing until then.
		/// </summary>
		public static bool spaceContentLoaded = false;
		
		protected Song ambience;
		
		/// <summary>
		/// Vertical distance the back layer travels over a full transition, before
		/// backLayerSpeedScale is applied; recomputed by SetResolutionBasedValues.
		/// </summary>
		public static float TransitionYOffsetMax;
		/// <summary>
		/// Parallax factor for the back layer, and the divisor in TransitionYOffsetMax: at 0.3 the
		/// layer moves 30% as fast as the transition offset.
		/// </summary>
		protected static float backLayerSpeedScale = 0.3f;
		
		/// <summary>
		/// Source rectangles in the global menu material's texture, filled by LoadSpace and read by
		/// DrawSpace.
		/// </summary>
		private static Rectangle menuback_starsTexture;
		private static Rectangle menuback_nebulaTexture;
		private static Rectangle menuback_seperatorupTexture;
		private static Rectangle menuback_seperatordownTexture;
		private static Rectangle menuback_planetorangeTexture;
		private static Rectangle menuback_planetredTexture;
		
		protected Material backgroundMaterial;
		
		//fairydust
		private Rectangle fairydust_srcrec;
		/// <summary>
		/// Firefly arrays are indexed [pillar][firefly], 2 by 5, and are allocated by LoadContent
		/// only when the pillar tile exists.
		/// </summary>
		private Vector2[][] fireflies_startpos;
		private Vector2[][] fireflies_endpos;
		private float[][] fireflies_animtime;
		private float[][] fireflies_animspeed;
		/// <summary>
		/// Centre of each of the two pillars as last drawn by DrawPilar; Draw_FireFlies places the
		/// fireflies relative to these.
		/// </summary>
		private Vector2[] flowerpos;
		
		//gametype
		protected BackgroundEnum backgroundType;
		
		public BackgroundEnum BackgroundType
		{
			get { return backgroundType; }
		}
		
		/// <summary>
		/// Gap between screen height and back-layer travel, 216 units times the global scale.
		/// </summary>
		protected static float inbetweenSpace;
		
		public abstract void Draw(SpriteBatch spriteBatch);
		
		/// <summary>
		/// Recomputes the shared resolution values so each new screen sees offsets matching the
		/// current resolution and transition.
		/// </summary>
		public BackgroundScreen ()
		{
			contentLoaded = false;
			
			SetResolutionBasedValues();
		}
		
		/// <summary>
		/// Returns at once if the space rectangles are already loaded. Otherwise the loading runs
		/// on a task that is not awaited, so this method returns before the rectangles are set.
		/// </summary>
		public static void LoadSpaceContent(ContentManager contentManager)
		{
			if (spaceContentLoaded)
				return;
			
			SetResolutionBasedValues();
			
			Task.Factory.StartNew(() => {
				
				LoadSpace(contentManager);
			});
			
		}
		
		/// <summary>
		/// The content manager argument is not used; all rectangles come from tiles in
		/// GameSettings.Global.MenuMaterial.
		/// </summary>
		private static void LoadSpace(ContentManager _content)
		{
			menuback_starsTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuback_stars").SourceRectangle;
			menuback_nebulaTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuback_nebula").SourceRectangle;
			menuback_seperatorupTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuback_seperatorup").SourceRectangle;
			menuback_seperatordownTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuback_seperatordown").SourceRectangle;
			
			menuback_planetorangeTexture = GameSettings.Global.MenuMaterial.GetTileByName("menuback_planetorange").SourceRectangle;
			menuback_planetredTexture = GameSettings.Global.MenuMaterial.GetTileByName ("menuback_planetred").SourceRectangle;
			
			for (int i = 0; i < 3; i ++)
			{
				GC.Collect ();
			}
			
			// Setting the flag last keeps DrawSpace from drawing with rectangles that are still
			// being assigned.
			spaceContentLoaded = true;
		}
		
		/// <summary>
		/// Unloads the content.
		/// </summary>
		public static void UnloadSpaceContent()
		{
			// Only clears the flag; the static rectangles keep their values, and the next
			// LoadSpaceContent loads them again.
			spaceContentLoaded = false;
		}
		
		public virtual void LoadContent(ContentManager contentManager)
		{
            //load pilar
			MaterialTile tile = backgroundMaterial.GetTileByName("stonegrid_extra");
			// A missing tile gives Rectangle.Empty with Width 0. Each later pillar and firefly
			// step checks Width > 0, so such a background simply has no pillars.
			stonegrid_extra_srcrec = tile != null ? tile.SourceRectangle : Rectangle.Empty;

			if (stonegrid_extra_srcrec.Width > 0)
			{
				//drop shadow
				tile = backgroundMaterial.GetTileByName("stonegrid_extra_light");
				stonegrid_extra_light_srcrec = tile.SourceRectangle;
				
				//drop shadow bottom
				tile = backgroundMaterial.GetTileByName("stonegrid_extra_botlight");
				stonegrid_extra_botlight_srcrec = tile.SourceRectangle;
			}
			
			// The firefly arrays are created only here, so Update_FireFlies and Draw_FireFlies
			// rely on the same Width > 0 guard to avoid touching null arrays.
			if (stonegrid_extra_srcrec.Width > 0)
			{
				fairydust_srcrec = GameSettings.Global.MenuMaterial.GetTileByName("ico_staron").SourceRectangle;
				
				fireflies_startpos = new Vector2[2][];
				fireflies_startpos[0] = new Vector2[5];
				fireflies_startpos[1] = new Vector2[5];
				fireflies_endpos = new Vector2[2][];
				fireflies_endpos[0] = new Vector2[5];
				fireflies_endpos[1] = new Vector2[5];
				fireflies_animtime = new float[2][];
				fireflies_animtime[0] = new float[5];
				fireflies_animtime[1] = new float[5];
				fireflies_animspeed = new float[2][];
				fireflies_animspeed[0] = new float[5];
				fireflies_animspeed[1] = new float[5];
				flowerpos = new Vector2[2];
			}
			
			contentLoaded = true;
		}
		
		public virtual void UnloadContent()
		{
			// Disposing the song and nulling the field makes a second UnloadContent call a no-op
			// for the ambience.
			if (ambience != null)
			{
				ambience.Dispose();
				ambience = null;
			}
			
			contentLoaded = false;
		}
		
		/// <summary>
		/// Virtual so that subclasses can add their own resolution-dependent values.
		/// </summary>
		public virtual void ResolutionChanged()
		{
			SetResolutionBasedValues();
		}
		
		public static void SetResolutionBasedValues()
		{
			inbetweenSpace = 216 * GameSettings.Global.Scale;
			// Worked example: Scale 1 and a screen 720 high give inbetweenSpace 216 and
			// TransitionYOffsetMax (720 + 216) / 0.3 = 3120.
			TransitionYOffsetMax = (GameSettings.Global.screenResolution.Y + inbetweenSpace) / backLayerSpeedScale;
			
			// Rebuilds the absolute Y offset from the transition fraction, so a resize keeps the
			// same relative progress; at transitionOffset 0.5 with the example above it becomes
			// 1560.
			GameplayScreen.transitionYOffset = TransitionYOffsetMax * GameplayScreen.transitionOffset;
			
			// The camera sits at the screen centre minus the transition offsets, both divided by
			// the global scale, keeping the camera in line with the new offsets.
			TeakGame.screenManager.CameraMain.Position = TeakGame.screenManager.CameraMain.ScreenCenter/GameSettings.Global.Scale - new Vector2 (GameplayScreen.transitionXOffset, GameplayScreen.transitionYOffset)/GameSettings.Global.Scale;
		}


        protected Rectangle stonegrid_extra_srcrec;
        protected Rectangle stonegrid_extra_light_srcrec;
        protected Rectangle stonegrid_extra_botlight_srcrec;
		
		/// <summary>
		/// Fireflies update only in the non-portrait layout and when the pillar tile exists,
		/// matching the conditions under which DrawPilar draws them.
		/// </summary>
		protected void UpdatePilar(float _elapsedTime, float _screenScale)
		{
			//fireflies
			if (!GameSettings.UsePortraitGrid && stonegrid_extra_srcrec.Width > 0)
			{
				this.Update_FireFlies (_elapsedTime, _screenScale);
			}
		}
		
		protected void DrawPilar(SpriteBatch _spriteBatch, float screenScale)
		{
			//Draw flowerbase
			if (!GameSettings.UsePortraitGrid && stonegrid_extra_srcrec.Width > 0)
			{
				Color pilarColor = Color.White;
				// The left pillar's X is the larger of grid X minus 100 and half of grid X, then
				// zoomed. A grid X of 300 gives max(200, 150) = 200, while 150 gives max(50, 75) =
				// 75.
				float x1 = Math.Max(
					GameSettings.PuzzleGridPosition.X - 100, 
					GameSettings.PuzzleGridPosition.X * 0.5f) * GameSettings.Global.Zoom + 
					GameplayScreen.transitionXOffset;
				
				// The pillar centre sits 700 units below the grid's top in unzoomed units, plus
				// the current vertical transition offset.
				Vector2 PilarPos = new Vector2 (x1,
					(GameSettings.PuzzleGridPosition.Y + 700) * GameSettings.Global.Zoom + 
					GameplayScreen.transitionYOffset);
				// Visibility is tested only on the left pillar: once its right half has slid off
				// the left edge, neither pillar nor any firefly is drawn.
				if (PilarPos.X + stonegrid_extra_srcrec.Width * 0.5f * screenScale > 0)
				{
					for (int m = 0; m < 2; m ++)
					{
						Vector2 grid_PilarPos = PilarPos;
						
						if (m == 1)
						{
							// The second pillar mirrors the first about the screen width, using
							// the same inset measured from the right edge.
							float x2 = GameSettings.Global.screenResolution.X - Math.Max(
								GameSettings.PuzzleGridPosition.X - 100, 
								GameSettings.PuzzleGridPosition.X * 0.5f) * GameSettings.Global.Zoom + 
								GameplayScreen.transitionXOffset;
							
							grid_PilarPos.X = x2;						
						}
						
						// Each pillar bobs by a GraphicsHelper.MoveInCircle offset scaled 5 across
						// and 20 down. The second runs time at -0.8 with a 0.5 phase shift so the
						// two do not move in step.
						if (m == 0)
						{
							grid_PilarPos += GraphicsHelper.MoveInCircle(GameSettings.Global.TotalElapsedTime*1f, 0.5f) * new Vector2(5, 20) * GameSettings.Global.Zoom;
						}
						else
						{
							grid_PilarPos += GraphicsHelper.MoveInCircle(GameSettings.Global.TotalElapsedTime*-0.8f + 0.5f, 0.5f) * new Vector2(5, 20) * GameSettings.Global.Zoom;
						}
						
						_spriteBatch.Draw (this.backgroundMaterial.Texture, 
						                   grid_PilarPos, 
										   stonegrid_extra_srcrec, 
										   pilarColor, 
										   0, new Vector2(stonegrid_extra_srcrec.Width*0.5f, stonegrid_extra_srcrec.Height*0.5f), 
										   screenScale, 
										   SpriteEffects.None, 
										   0);
						
						// Stored before the glow adjustment below, so the fireflies follow the
						// pillar centre rather than the glow position.
						this.flowerpos [m] = grid_PilarPos;
						
						//draw overglow
						Color effectColor = GameSettings.Global.EventEffect_color;
						// The glow is drawn only while the global event effect colour has non-zero
						// alpha.
						if (effectColor.A > 0)
						{
							grid_PilarPos.Y -= stonegrid_extra_srcrec.Height*0.5f * screenScale - 59 * GameSettings.Global.Zoom;
							grid_PilarPos.X -= 2 * GameSettings.Global.Zoom;
							
							// Strength runs from 0 to 2, so the alpha factor 1 - strength * 0.25
							// pulses between 0.5 and 1. For example, sin = 1 gives 2 and a factor
							// of 0.5.
							float strenght = (float)Math.Sin(GameSettings.Global.TotalElapsedTime*6)+1f;
							
							_spriteBatch.Draw (this.backgroundMaterial.Texture, 
							                   grid_PilarPos, 
											   this.stonegrid_extra_light_srcrec, 
											   effectColor * Math.Min(1, (1-strenght*0.25f*1)), 
											   0, new Vector2(stonegrid_extra_light_srcrec.Width*0.5f, stonegrid_extra_light_srcrec.Height*0.5f), 
											   screenScale, 
											   SpriteEffects.None, 
											   0);
						}
					}
					
					Draw_FireFlies (_spriteBatch, screenScale);
				}
			}
		}
		
		#region firefly
		
		/// <summary>
		/// Each firefly counts animtime down from 1 at a random 0.4 to 0.8 per second, so one hop
		/// lasts 1.25 to 2.5 seconds. When a hop ends, the next hop starts where the last one ended
		/// and gets a new random end point.
		/// </summary>
		protected void Update_FireFlies(float _elapsedTime, float _screenScale)
		{
			int k = 2;
			// Fireflies wander within ±25 horizontally and ±13 vertically, scaled by the screen
			// scale, around their pillar anchor.
			float j = 13 * _screenScale;
			float i = 25 * _screenScale;
			
			//update fireflies
			for (int m = 0; m < k; m ++)
			{
				for (int n = 0; n < this.fireflies_animspeed [m].Length; n++)
				{
					// Clamped at 0 so that a long frame cannot push the timer negative before it
					// is reset.
					fireflies_animtime [m][n] = Math.Max (0, fireflies_animtime [m][n] - _elapsedTime * fireflies_animspeed [m][n]);
					
					if (fireflies_animtime [m][n] <= 0)
					{
						fireflies_animtime [m][n] = 1;
						
						fireflies_animspeed [m][n] = RandomMath.RandomBetween (0.4f, 0.8f);
						
						// A zero start is taken to mean "never set": on the first hop, start and
						// end are both random instead of starting from the origin.
						if (fireflies_startpos [m][n] == Vector2.Zero)
						{
							//first check
							fireflies_startpos [m][n] = new Vector2 (RandomMath.RandomBetween (-i, i), RandomMath.RandomBetween (-j, j));
						}
						else
						{
							fireflies_startpos [m][n] = fireflies_endpos [m][n];
						}
						
						//random position
						fireflies_endpos [m][n] = new Vector2 (RandomMath.RandomBetween (-i, i), RandomMath.RandomBetween (-j, j));
					}
				}
			}
		}
		
		protected void Draw_FireFlies(SpriteBatch _spriteBatch, float screenScale)
		{
			// p is the current vertical transition offset, rebuilt from the fraction rather than
			// read from GameplayScreen.transitionYOffset.
			float p = TransitionYOffsetMax * GameplayScreen.transitionOffset;
			
			int k = 2;
			// j is the pillar's drawn height; the fireflies hover 48% of it below the pillar
			// centre.
			float j = this.stonegrid_extra_srcrec.Height * screenScale;
			
			for (int m = 0; m < k; m ++)
			{
				for (int n = 0; n < this.fireflies_animspeed [m].Length; n++)
				{
					Vector2 firefliespos;
					// Interpolates between end and start using the timer, which falls from 1 to 0,
					// with MathHelperPlus.SmoothStep and its 50.5 factor. The Y position also
					// subtracts the back-layer parallax share of the transition offset.
					firefliespos = new Vector2( flowerpos[m].X + MathHelperPlus.SmoothStep (this.fireflies_endpos [m][n].X,
																			 this.fireflies_startpos [m][n].X, 
				                                                             this.fireflies_animtime [m][n],
																			 50.5f),
				                            flowerpos[m].Y + j * 0.48f + MathHelperPlus.SmoothStep (this.fireflies_endpos [m][n].Y,
																			 this.fireflies_startpos [m][n].Y, 
				                                                             this.fireflies_animtime [m][n],
																			 50.5f) - p * backLayerSpeedScale);
					
					// Each firefly index gets a fixed 0.1-radian rotation step and is drawn at a
					// quarter of the screen scale, centred on its sprite.
					_spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, 
					                  firefliespos, 
					                  this.fairydust_srcrec, 
					                  Color.White, 
					                  0.1f*n, 
					                  new Vector2(this.fairydust_srcrec.Width*0.5f, this.fairydust_srcrec.Height*0.5f), 
					                  screenScale * 0.25f,
					                  SpriteEffects.None, 
					                  0);
				}
			}
		}
		
		#endregion
		
		#region Space
		public static void UpdateSpace(float elapsedTime)
		{
			if (!spaceContentLoaded)
				return;
		}
		
		public static void DrawSpace(SpriteBatch spriteBatch)
		{
			if (!spaceContentLoaded)
				return;
			
            // At transitionOffset 0 the whole space layer is left undrawn.
            if (GameplayScreen.transitionOffset == 0)
                return;
			
			float screenScale = GameSettings.Global.Scale;
			// On low-memory devices everything is drawn at twice the global scale.
			screenScale = (GameSettings.Global.IsLowMemoryDevice) ? screenScale *= 2 : screenScale;
			
			Color nebulaColor = Color.White;
			
			// backlayerYOffset shrinks as the transition completes. With TransitionYOffsetMax 3120
			// and offset 0.5 it is 1560, and after the 0.3 parallax factor every layer is drawn
			// 468 pixels higher.
			float backlayerYOffset = TransitionYOffsetMax * (1-GameplayScreen.transitionOffset);
			
			float tileScale = 2f;
			float planetScale = 1f;
			
			//scrolling nebula
			float x_pos = -(GameSettings.Global.TotalElapsedTime * 2f) % menuback_nebulaTexture.Width * tileScale * screenScale;
			while (x_pos < GameSettings.Global.screenResolution.X)
			{
				Rectangle nebulaSourceRec = menuback_nebulaTexture;
				if (tileScale != 1)
				{
					// Trims the last column's source width to what still fits on screen. For
					// example, x_pos 1200 on a 1280-wide screen at scale 1 gives min(512, 81) / 2
					// = 40 texels, drawn 80 pixels wide.
					nebulaSourceRec.Width = (int)(Math.Min(menuback_nebulaTexture.Width * tileScale, (float)((int)((GameSettings.Global.screenResolution.X - x_pos) / screenScale) + 1)) / tileScale);
				}
				else
				{
					nebulaSourceRec.Width = Math.Min(menuback_nebulaTexture.Width, (int)((GameSettings.Global.screenResolution.X - x_pos) / screenScale) + 1);
				}
				
				float y_pos = 0;
				while (y_pos < GameSettings.Global.screenResolution.Y)
				{
					if (tileScale != 1)
					{
						// The same trimming applies to the bottom row's height.
						nebulaSourceRec.Height = (int)(Math.Min(menuback_nebulaTexture.Height * tileScale, (float)((int)((GameSettings.Global.screenResolution.Y - y_pos) / screenScale) + 1)) / tileScale);
					}
					else
					{
						nebulaSourceRec.Height = Math.Min(menuback_nebulaTexture.Height, (int)((GameSettings.Global.screenResolution.Y - y_pos) / screenScale) + 1);
					}
					
					spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, 
					                 new Vector2(x_pos, y_pos - backlayerYOffset * backLayerSpeedScale), 
					                 nebulaSourceRec, 
					                 nebulaColor, 
					                 0, Vector2.Zero, 
					                 screenScale * tileScale, 
					                 SpriteEffects.None, 
					                 0);
					
					y_pos += menuback_nebulaTexture.Height * screenScale * tileScale;
				}
				
				x_pos += menuback_nebulaTexture.Width * screenScale * tileScale;
			}
			
			//stars
			x_pos = 0;
			while (x_pos < GameSettings.Global.screenResolution.X)
			{
				Rectangle starsSourceRec = menuback_starsTexture;
				if (tileScale != 1)
				{
					starsSourceRec.Width = (int)(Math.Min(menuback_starsTexture.Width * tileScale, (float)((int)((GameSettings.Global.screenResolution.X - x_pos) / screenScale) + 1)) / tileScale);
				}
				else
				{
					starsSourceRec.Width = Math.Min(menuback_starsTexture.Width, (int)((GameSettings.Global.screenResolution.X - x_pos) / screenScale) + 1);
				}
				
				float y_pos = 0;
				while (y_pos < GameSettings.Global.screenResolution.Y)
				{
					if (tileScale != 1)
					{
						starsSourceRec.Height = (int)(Math.Min(menuback_starsTexture.Height * tileScale, (float)((int)((GameSettings.Global.screenResolution.Y - y_pos) / screenScale) + 1)) / tileScale);
					}
					else
					{
						starsSourceRec.Height = Math.Min(menuback_starsTexture.Height, (int)((GameSettings.Global.screenResolution.Y - y_pos) / screenScale) + 1);
					}
					
					spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, 
					                 new Vector2(x_pos, y_pos - backlayerYOffset * backLayerSpeedScale), 
					                 starsSourceRec, 
					                 nebulaColor, 
					                 0, Vector2.Zero, 
					                 screenScale * tileScale, 
					                 SpriteEffects.None, 
					                 0);
					
					y_pos += (int)(menuback_starsTexture.Height * screenScale * tileScale);
				}
				
				x_pos += (int)(menuback_starsTexture.Width * screenScale * tileScale);
			}
			
			//upper seperator
			spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, 
			                 new Vector2(0, GameSettings.Global.screenResolution.Y - backlayerYOffset * backLayerSpeedScale), 
			                 menuback_seperatorupTexture, 
			                 nebulaColor, 
			                 0, new Vector2(0, menuback_seperatorupTexture.Height), 
			                 new Vector2(GameSettings.Global.screenResolution.X, screenScale), 
			                 SpriteEffects.None, 
			                 0);
			
			//planets
			spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, 
			                 new Vector2(GameSettings.Global.screenResolution.X - (menuback_planetorangeTexture.Width * 0.5f + menuback_planetredTexture.Width * 0.6f) * screenScale * planetScale, 
			                             130 * screenScale - backlayerYOffset * backLayerSpeedScale * 1.3f), 
			                 menuback_planetorangeTexture, 
			                 nebulaColor, 
			                 0, Vector2.Zero, 
			                 screenScale * planetScale, 
			                 SpriteEffects.None, 
			                 0);
			
			spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, 
			                 new Vector2(GameSettings.Global.screenResolution.X - menuback_planetredTexture.Width * 0.6f * screenScale * planetScale, 
			                             50 * screenScale - backlayerYOffset * backLayerSpeedScale * 2.5f), 
			                 menuback_planetredTexture, 
			                 nebulaColor, 
			                 0, Vector2.Zero, 
			                 screenScale * planetScale, 
			                 SpriteEffects.None, 
			                 0);
			
			//lower seperator
			if (GameplayScreen.transitionOffset != 1)
			{
				x_pos = 0;
				float seperatorScale = 2f;
				while (x_pos < GameSettings.Global.screenResolution.X)
				{
					Rectangle seperatorSourceRec = menuback_seperatordownTexture;
					if (seperatorScale != 1)
					{
						// Tiles across the screen width with the same last-tile trimming used for
						// the nebula, at double scale.
						seperatorSourceRec.Width = (int)(Math.Min(menuback_seperatordownTexture.Width * seperatorScale, (float)((int)((GameSettings.Global.screenResolution.X - x_pos) / screenScale) + 1)) / seperatorScale);
					}
					else
					{
						seperatorSourceRec.Width = Math.Min(menuback_seperatordownTexture.Width, (int)((GameSettings.Global.screenResolution.X - x_pos) / screenScale) + 1);
					}
					
					spriteBatch.Draw(GameSettings.Global.MenuMaterial.Texture, 
					                 new Vector2(x_pos, GameSettings.Global.screenResolution.Y - backlayerYOffset * backLayerSpeedScale), 
					                 seperatorSourceRec, 
					                 nebulaColor, 
					                 0, Vector2.Zero, 
					                 screenScale * seperatorScale, 
					                 SpriteEffects.None, 
					                 0);
					
					x_pos += (int)(menuback_seperatordownTexture.Width * screenScale * seperatorScale);
				}
			}
        }
        #endregion
		
		/// <summary>
		/// Empty hook for subclasses that draw over the puzzle grid; the base draws nothing.
		/// </summary>
		public virtual void DrawOverGrid(SpriteBatch spriteBatch, Point gridTextureSize, float transitionXOffset, float transitionYOffset, float transitionAlpha)
		{
		}
		
		/// <summary>
		/// Empty per-frame hook; subclasses override it to animate, for example by calling
		/// UpdatePilar.
		/// </summary>
		public virtual void Update(float elapsedTime)
		{
		}
	}
}
