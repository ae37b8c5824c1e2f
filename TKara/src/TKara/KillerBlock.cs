/*
 * Runs the move countdown of one Killer tile on the board grid. The count is kept as a target move
 * number, killAtMoves, which each Update compares with the global GameSettings.moves, so it
 * follows moves made rather than time. Update refreshes the shown number, beeps on each change and
 * shakes the tile when fewer than 5 moves remain. Draw forces the cell to block type 16 and draws
 * the number; when the count hits zero it ends the round by zeroing timer and points and setting
 * GameSettings.deathByBlock. LoadContent must supply the shared font before any Draw.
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
	/// This class handles the move counter of the "Killer"-tile.
	/// When the counter reaches zero the round is lost.
	/// </summary>
	public class KillerBlock
	{
		public int killInMoves;
		private string killInMovesString;
		private int drawnKillInMoves;

		public int x;
		public int y;
		private Vector2 position;

		private int killAtMoves;
		public bool active;
		private Color color;
		private Color textColor;
		
		float shakeRndTime;
		Vector2 shakeOffset;
		

		private static Vector2 vectorZero;
		private static SpriteFont spriteFont;




		

		public KillerBlock(int xIn, int yIn) 	{ Reset(xIn, yIn); }
		
		/// <summary>
		/// This replaces the default count of 10 set by Reset; a tile created at move 20 with a
		/// count of 6 reaches zero at move 26.
		/// </summary>
		public KillerBlock(int xIn, int yIn,int killInMovesIn, int moves)
		{
			Reset(xIn, yIn);
			killInMoves = killInMovesIn;
			killInMovesString = killInMoves.ToString();
			killAtMoves = moves + killInMoves;
		}
		
		public void Reset(int xIn, int yIn)
		{
			x = xIn;
			y = yIn;
			
			shakeRndTime = 0f;
			shakeOffset = vectorZero;
	
	
			// Default countdown: a tile reset at move 20 reaches zero at move 30.
			killInMoves = 10;
			killInMovesString = "10";
			killAtMoves = GameSettings.moves + killInMoves;
	
			active = true;
			
			color = Color.White;
			textColor = new Color(255, 255, 255);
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
		}

		public static void UnloadContent()
		{
			spriteFont = null;
		}

		public void Update(float elapsedTime)
		{
			// The clamp at 0 makes moves past the target still read 0, so the zero case in Draw
			// stays reachable.
			killInMoves = Math.Max(0, killAtMoves - GameSettings.moves);

			// Comparing with the last drawn value rebuilds the string and beeps only when the
			// count changes, not on every frame.
			if(killInMoves != drawnKillInMoves)
			{
				drawnKillInMoves = killInMoves;
				killInMovesString = drawnKillInMoves.ToString();

				AudioManagerBase.PlayCue(SoundType.SFX, SoundName.time_count_beep);
			}
			
			if(killInMoves < 5)
			{
				textColor = new Color(204, 0, 0, 255);
				
				shakeRndTime -= elapsedTime;
				// Every 0.15 seconds the tile gets a new random offset of up to 5 pixels on each
				// axis, which makes it shake.
				if(shakeRndTime < 0)
				{
					shakeRndTime = 0.15f;
					shakeOffset.X = RandomMath.RandomBetween(-5, 5);
					shakeOffset.Y = RandomMath.RandomBetween(-5, 5);
				}
			}
			else
			{
				shakeOffset = vectorZero;
			}

			// Once Draw has triggered the death, these values are forced back on every frame so
			// the round stays lost.
			if(GameSettings.deathByBlock)
			{
				GameSettings.timer = 0;
				GameSettings.levelPoints = 0;

				if(GameSettings.gameMode == GameMode.DirectHit)	GameSettings.movesLeft = -1;
				else GameSettings.movesLeft = 0;
			}
		}

		public void Draw(SpriteBatch spriteBatch, Block[][] blocks,float transitionXOffset, float transitionYOffset)
		{
			spriteBatch.Begin();
			
			if(blocks[x][y].BlockType != 16)
				blocks[x][y].ChangeBlockType(16);
			position.X = (blocks[x][y].Position.X + GameSettings.PuzzlePosition.X + shakeOffset.X) * GameSettings.Global.Scale + transitionXOffset;
			position.Y = (blocks[x][y].Position.Y + GameSettings.PuzzlePosition.Y + shakeOffset.Y) * GameSettings.Global.Scale + transitionYOffset;

			float scale = 1.0f;
			for(int i = 0; i < GameSettings.MaxSimDrags; i++)
			{
				if(GameSettings.selectedBlock[i].Y == y && GameSettings.selectedBlock[i].X == x && GameSettings.isMouseDown[i])
				{
					scale = 1.2f;
					// The tile shifts back by a tenth of a tile on each axis, which is half of the
					// 20% growth, so the enlarged tile stays centred.
					position.X -= GameSettings.tileSize.X * 0.1f * GameSettings.Global.Scale;
					position.Y -= GameSettings.tileSize.Y * 0.1f * GameSettings.Global.Scale;
				}
			}
			// The tile art is drawn here only in the last moves; when type 16 is animated, the
			// previous frame is drawn under the current one, which is faded in by AnimAlpha.
			if(killInMoves < 5)
			{
				BlockType bt = GameSettings.CurrentPuzzle.BlockTypeData[16];
				if(bt.isAnimated && bt.useAnimFade && bt.AnimAlpha < 1)
				{
					spriteBatch.Draw(GameSettings.CurrentPuzzle.Texture, position, bt.SourceRectangle_fade, color, 0, Vector2.Zero, GameSettings.Global.Scale * scale, SpriteEffects.None, 0);
					spriteBatch.Draw(GameSettings.CurrentPuzzle.Texture, position, bt.SourceRectangle, color * bt.AnimAlpha, 0, Vector2.Zero, GameSettings.Global.Scale * scale, SpriteEffects.None, 0);
				}
				else
				{
					spriteBatch.Draw(GameSettings.CurrentPuzzle.Texture, position, bt.SourceRectangle, color, 0, Vector2.Zero, GameSettings.Global.Scale * scale, SpriteEffects.None, 0);
				}

			}
			
			float scaleText = 0.55f * GameSettings.Global.Scale;
			position.X += GameSettings.tileSize.X * GameSettings.Global.Scale * 0.5f * scale + 1;
			position.Y += GameSettings.tileSize.Y * GameSettings.Global.Scale * 0.5f * scale + 1;
			
			// Shadow pass: black text one pixel down and right, then the coloured text on top.
			spriteBatch.DrawString(spriteFont, killInMovesString, position, Color.Black, 0f, spriteFont.MeasureString(killInMovesString) *0.5f, scaleText, SpriteEffects.None, 0f);
			position.X -= 1; position.Y -= 1;
			
		
			spriteBatch.DrawString(spriteFont, killInMovesString, position, textColor, 0f, spriteFont.MeasureString(killInMovesString) *0.5f, scaleText, SpriteEffects.None, 0f);

			// Because deathByBlock is set to true below, this branch runs only once.
			if(killInMoves == 0 && !GameSettings.deathByBlock)
			{
				//Fire!!!
				TeakGame.lightningBolts.AddLightningBolt(new Vector2(position.X / GameSettings.Global.Scale - 10, position.Y / GameSettings.Global.Scale - 10), new Vector2(position.X / GameSettings.Global.Scale + 10, position.Y / GameSettings.Global.Scale + 10), 1);

				AudioManagerBase.PlayCue(SoundType.SFX, SoundName.Player_Hit);

				GameSettings.timer = 0;
				GameSettings.levelPoints = 0;
                
				if(GameSettings.gameMode == GameMode.DirectHit)	GameSettings.movesLeft = -1;
				else GameSettings.movesLeft = 0;
				
				GameplayScreen.ShakeTime = 2;

				GameSettings.deathByBlock = true;
			}
			
			spriteBatch.End();
		}
	}
}
