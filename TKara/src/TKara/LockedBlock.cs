/*
 * Runs the countdown of one Locker tile: a five-second real-time timer, after which the tile is
 * marked locked. Update lowers the timer and beeps each time the whole-second display changes; on
 * reaching zero it sets locked and, in DirectHit mode, asks Blocks for a pattern check. Draw
 * overlays the lock graphic on the cell, faint while counting and solid once locked, with a
 * rotating timer sprite and the seconds left. LoadContent must run first, after
 * GameSettings.ObjectMaterial and winCondition are set, because it fills the shared font and
 * rectangles.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;




using SharedClasses;
using Analytics;




namespace TKara
{
	/// <summary>
	/// This class handles the timer of the "Locker"-tile.
	/// After the timer runs out the tile becomes locked.
	/// </summary>
	public class LockedBlock
	{
		private float lockTime;
		private const float lockTimeMax = 5f;
		
		private string lockTimeString;
		private int drawnLockTime;

		public bool locked;
		public int x;
		public int y;
		private Vector2 position;
		public bool active;
		private Color color;
		private Color textColor;
		
		private float timerAlpha;
		

		private static Vector2 vectorZero;
		private static SpriteFont spriteFont;

		private static Rectangle sourceRectangle;
		private static Rectangle timerSourceRectangle;






		public LockedBlock(int xIn, int yIn) : this(xIn, yIn, false)
		{
		}
		
		public LockedBlock(int xIn, int yIn, bool lockNow)
		{
			Reset(xIn, yIn, lockNow);
		}

		public void Reset(int xIn, int yIn)
		{
			Reset(xIn, yIn, false);
		}
		
		public void Reset(int xIn, int yIn, bool lockNow)
		{
			x = xIn;
			y = yIn;

			locked = false;
			// When lockNow is set the timer starts at zero, so the first Update locks the tile at
			// once.
			lockTime = lockNow ? 0f : lockTimeMax;
			// Whole seconds are shown by truncation: 4.3 seconds left shows 4, and a fresh timer
			// shows 5.
			drawnLockTime = (int)lockTime;
			lockTimeString = drawnLockTime.ToString();

			active = true;

			timerAlpha = 0;

			color = Color.White;
			textColor = Color.White;
		}

		public void Unlock()
		{
			active = false;
			AudioManagerBase.PlayCue(SoundType.SFX, SoundName.lockedBlockDestroyed);

		}

		public static void LoadContent(ContentManager content, SpriteFont fontIn)
		{
			vectorZero = Vector2.Zero;

			spriteFont = fontIn;

			timerSourceRectangle = GameSettings.ObjectMaterial.GetTileByName("ef_twinner").SourceRectangle;

			// The Inplace win condition uses the unbreakable lock art; other conditions use the
			// plain lock.
			if(GameSettings.winCondition == WinConditions.Inplace)
			{
				sourceRectangle = GameSettings.ObjectMaterial.GetTileByName("lock_unbreak").SourceRectangle;
			}
			else
			{
				sourceRectangle = GameSettings.ObjectMaterial.GetTileByName("lock").SourceRectangle;
			}
		}

		public static void UnloadContent()
		{
			spriteFont = null;
		}

		public void Update(float elapsedTime)
		{
			// The timer fades in at 4 per second, taking about 0.25 seconds to go from 0 to 1;
			// after locking it fades back out, so the timer sprite disappears gradually.
			if(!locked)
				timerAlpha = Math.Min(1, timerAlpha + elapsedTime * 4);
			else if(timerAlpha > 0)
				timerAlpha = Math.Max(0, timerAlpha - elapsedTime * 4);

			if(!locked)
			{
				lockTime = Math.Max(0, lockTime - elapsedTime);
				
				if((int)lockTime != drawnLockTime)
				{
					drawnLockTime = (int)lockTime;
					lockTimeString = drawnLockTime.ToString();

					AudioManagerBase.PlayCue(SoundType.SFX, SoundName.time_count_beep);
				}
				
				// Math.Max clamps to exactly 0, so this test passes on the frame the time runs
				// out.
				if(lockTime == 0)
				{
					locked = true;
					AudioManagerBase.PlayCue(SoundType.SFX, SoundName.Player_Hit);
					
					if(GameSettings.gameMode == GameMode.DirectHit)	Blocks.ForcePatternCheck = true;
				}
			}
		}

		public void Draw(SpriteBatch spriteBatch, Block[][] blocks, float transitionXOffset, float transitionYOffset)
		{
			// Empty cells get no overlay.
			if(blocks[x][y].IsEmpty) return;
			
			spriteBatch.Begin();
			
			
			position.X = (blocks[x][y].Position.X + GameSettings.PuzzlePosition.X) * GameSettings.Global.Scale + transitionXOffset;
			position.Y = (blocks[x][y].Position.Y + GameSettings.PuzzlePosition.Y) * GameSettings.Global.Scale + transitionYOffset;

			// The lock is drawn at half opacity while counting and at full opacity once locked.
			float lockTransparency = 0.5f;
			if(locked) lockTransparency = 1;
			float scale = 1.0f;
			for(int i = 0; i < GameSettings.MaxSimDrags; i++)
			{
				if(GameSettings.selectedBlock[i].Y == y && GameSettings.selectedBlock[i].X == x && GameSettings.isMouseDown[i])
				{
					scale = 1.2f;
					position.X -= GameSettings.tileSize.X * 0.1f * GameSettings.Global.Scale;
					position.Y -= GameSettings.tileSize.Y * 0.1f * GameSettings.Global.Scale;
				}
			}
			spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, position, sourceRectangle, color * lockTransparency, 0, vectorZero, GameSettings.Global.Scale * scale, SpriteEffects.None, 0);
			
			// The timer sprite keeps drawing while it fades out after locking; the number is drawn
			// only while unlocked.
			if(!locked || timerAlpha > 0)
			{
				float scaleText = 0.55f * GameSettings.Global.Scale * scale;
				// The text and timer sprite are centred on the tile middle; the timer turns from 0
				// to a full turn as time runs down, reaching half a turn with 2.5 of 5 seconds
				// left.
				position.X += GameSettings.tileSize.X * GameSettings.Global.Scale * 0.5f * scale + 1;
				position.Y += GameSettings.tileSize.Y * GameSettings.Global.Scale * 0.5f * scale + 1;
				
				//Draw eye timer
				spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, position, timerSourceRectangle, color * timerAlpha, (1 - (lockTime / lockTimeMax)) * MathHelper.TwoPi, new Vector2(timerSourceRectangle.Width*0.5f, timerSourceRectangle.Height*0.5f), GameSettings.Global.Scale * scale, SpriteEffects.None, 0);
				
				if(!locked)
				{
					// Shadow pass: black text one pixel down and right, then the white text on
					// top.
					spriteBatch.DrawString(spriteFont, lockTimeString, position, Color.Black, 0f, spriteFont.MeasureString(lockTimeString) *0.5f, scaleText, SpriteEffects.None, 0f);
					position.X -= 1; position.Y -= 1;
					
					spriteBatch.DrawString(spriteFont, lockTimeString, position, textColor, 0f, spriteFont.MeasureString(lockTimeString) *0.5f, scaleText, SpriteEffects.None, 0f);
				}
			}
			
			spriteBatch.End();
		}
	}
}
