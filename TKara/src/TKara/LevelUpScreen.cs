/*
 * Shows the popup between levels. It counts the score up through the moves or time bonus and the
 * level-completed bonus, fills a fuel tank, shows any blocks unlocked for the next level, then
 * adds the bonuses to GameSettings. The constructor works out the bonuses from GameSettings, and
 * LoadContent loads textures on a background thread. Update then runs a chain of 0-to-1 timers,
 * where each timer starts only once the one before it reaches 1. HandleInput jumps ahead along
 * that chain, and Draw renders everything from the same timers. On a major level-up, continuing
 * plays a screen shake and a white flash before AddScores resets the board. Closing runs the
 * timers back to zero and then calls ExitScreen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine;
using FloodedRenderEngine.GameScreens;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Helpers;
using FloodedRenderEngine.Drawing;
using static FloodedRenderEngine.SceneManager;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;

namespace TKara
{
	/// <summary>
	/// A popup screen that releases its own ThreadSafeContentManager through Dispose or
	/// UnloadContent.
	/// </summary>
	class LevelUpScreen : GameScreen, IDisposable
	{
		/// <summary>
		/// Created in BackgroundLoad, so it stays null until the background load has run.
		/// </summary>
		private ThreadSafeContentManager content;
	
		private Color colorWhite = Color.White;
		
		/// <summary>
		/// whiteWait ramps the screen shake before the flash; whiteAnim is the opacity of the
		/// full-screen additive white flash.
		/// </summary>
		private float whiteWait;
		private float whiteAnim;
		
	
		private String currentLevel;
		/// <summary>
		/// Each of these arrays holds a pair: index 0 is the dotted label and index 1 is the value
		/// drawn right-aligned at a fixed column.
		/// </summary>
		private String[] scoreString = new String[] {"",""};
		private String[] timeBonusString = new String[] {"",""};
		private String[] levelBonusString = new String[] {"",""};
		private String[] timeString = new String[] {"",""};
		private String[] bestComboString = new String[] {"",""};
		
		/// <summary>
		/// Filled by LevelHelper.UnlockedBlocksForLevel and drawn under the tank.
		/// </summary>
		private String infoMessage;
		private String headerMessage;
		
		/// <summary>
		/// borderBackAnim1 widens the top and bottom border bars; borderBackAnim2 then grows the
		/// dark panel and the side borders.
		/// </summary>
		private float borderBackAnim1;
		private float borderBackAnim2;
		private float tankFillAnim;
		
		private float btnAlpha;

		/// <summary>
		/// Each of these runs from 0 to 1 and scales how much of its value is counted into the
		/// displayed strings.
		/// </summary>
		private float drawnScoreTransition;
		private float drawnBonusTransition;
		private float drawnLevelCompletedBonusTransition;
		private float drawnWaitTransition;

		private int baseScore;
		private int bonusScore;
		private int levelCompletedBonus;
		private int movesLeft;


		/// <summary>
		/// The number of lock icons to draw over the new pattern's blocks, set by
		/// UnlockedBlocksForLevel.
		/// </summary>
		private int nrofLocks;

		/// <summary>
		/// Keeps the bonuses from being added to GameSettings more than once through the input,
		/// update and lifecycle paths.
		/// </summary>
		private bool scoresAdded;

		private Vector2 messagePosition;

		Texture2D ico_PlayTexture;
		Texture2D btnTexture;
		Texture2D border_leftrightTexture;
		Texture2D border_topbotTexture;

		float backAnimTime;
		Texture2D backanimTexture;
		Texture2D tank_l1Texture;
		Texture2D tank_l2Texture;
		Texture2D tank_l3Texture;

		PersonalParticleEmittor tankSmokeRightEmitter;
		PersonalParticleEmittor tankSmokeLeftEmitter;

		Rectangle lockTexture;
		Texture2D blockTexture;

		/// <summary>
		/// True while the popup is opening and counting; false once it is closing, which makes
		/// Update run the timers back down.
		/// </summary>
		bool transitioningOn;
		float contentAlphaTime;

		/// <summary>
		/// Set only on a major level-up, when the player presses after the tank is full; it starts
		/// the shake and flash.
		/// </summary>
		bool hasPressedContinue;
		
		Pattern newPattern;
		BlockTypeData blockTypes;
	
		/// <summary>
		/// Cleared once the level bonus has finished counting, which freezes the text strings at
		/// their final values.
		/// </summary>
		bool updateText;

		/// <summary>
		/// Static flag other code can read; set true in the constructor and cleared in ExitScreen.
		/// </summary>
		public static bool IsActive;
		/// <summary>
		/// Reads the finished level's results from GameSettings. With LimitedMoves the bonus is 2 ×
		/// majorLevel × movesLeft, so level 3 with 10 moves left gives 60. Otherwise it is
		/// majorLevel × timer, so level 3 with 12.5 left gives 37 after truncation. The
		/// level-completed bonus is 100 + 100 × majorLevel, which is 400 at level 3.
		/// </summary>
		public LevelUpScreen(List<Pattern> patterns)
		{
			blockTypes = GameSettings.CurrentPuzzle.BlockTypeData;
			IsPopup = true;
			
			baseScore = GameSettings.score;
	
			movesLeft = GameSettings.movesLeft;
			
			if (GameSettings.gameMode == GameMode.LimitedMoves)
			{
				float mMod = 2 * GameSettings.majorLevel;
				bonusScore = (int)((mMod * GameSettings.movesLeft));
			}
			else
			{
				float tMod = GameSettings.majorLevel;
				bonusScore = (int)((tMod * GameSettings.timer));
			}
			
			levelCompletedBonus = 100 + 100 * GameSettings.majorLevel;
			nrofLocks = 0;
			scoresAdded = false;
	
			// Saved before the unlock lookup below, which can change headerMessage, infoMessage,
			// newPattern and nrofLocks through its ref parameters.
			GameSettings.numCombosLastLevel = GameSettings.numCombos;
			LevelHelper.SetBlockChanceFactors();

			headerMessage = "";
			infoMessage = "";
			LevelHelper.UnlockedBlocksForLevel(GameSettings.currentLevel, ref GameSettings.unlockedBlocks, ref headerMessage, ref infoMessage, ref newPattern, ref nrofLocks);

			// Both emitters start at the origin; Update moves them beside the tank each frame
			// while it fills.
			tankSmokeRightEmitter = new PersonalParticleEmittor(15f, SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.SmokeRight), Vector2.Zero, Vector2.Zero, false);
			tankSmokeLeftEmitter = new PersonalParticleEmittor(15f, SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.SmokeLeft), Vector2.Zero, Vector2.Zero, false);

			
			IsActive = true;

			updateText = true;
			currentLevel = GameSettings.majorLevel.ToString();

			btnAlpha = 0f;
			
			// The screen opens over half a second and gives up its focus with no closing
			// transition; the closing animation is driven by its own timers in Update.
			TransitionOffTime = .0f;
			TransitionOnTime = .5f;

			hasPressedContinue = false;

			// Only taps are enabled as gestures; HandleInput reads mouse presses and gamepad
			// buttons.
			EnabledGestures = GestureType.Tap;
		}
		
		public override void LoadContent()
		{ 
			// Hands the loading to BackgroundLoad on another thread.
			Run_BackgroundLoad();
		}
		
		protected override void BackgroundLoad()
		{
			// A dedicated content manager rooted at "Content", so this screen's textures can be
			// unloaded apart from the shared one.
			content = new ThreadSafeContentManager(ScreenManager.Game.Services,
																  "Content");

			Load(content);
			base.BackgroundLoad();
		}
		
		/// <summary>
		/// Loads every texture Draw needs, then resets all animation timers so that a reload starts
		/// the sequence from the beginning.
		/// </summary>
		private void Load(ContentManager _content)
		{

			tank_l1Texture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_leveltank_L1");
			tank_l2Texture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_leveltank_L2");
			tank_l3Texture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_leveltank_L3");

			border_leftrightTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_border_leftright");
			border_topbotTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_border_topbot");

			backanimTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_backanim");
			backAnimTime = 0;
			
			ico_PlayTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/gridscreen_icoplay");
			btnTexture = _content.Load<Texture2D>(GameSettings.Global.texturesFolder + "/Menu/menuMode_NormBtn");
			
			// Only the source rectangle is kept; Draw takes the lock from the ObjectMaterial
			// texture.
			lockTexture = GameSettings.ObjectMaterial.GetTileByName("lock").SourceRectangle;

			// Shared with the current puzzle rather than loaded here, so UnloadContent only drops
			// the reference.
			blockTexture = GameSettings.CurrentPuzzle.Texture;
			
			
			borderBackAnim1 = 0f;
			borderBackAnim2 = 0f;
			contentAlphaTime = 0f;
			tankFillAnim = 0f;
			transitioningOn = true;
			hasPressedContinue = false;
			scoresAdded = false;

			// Starts at 1, so the base score and the other figures it scales appear in full at
			// once instead of counting up.
			drawnScoreTransition = 1f;
			drawnBonusTransition = 0f;
			drawnWaitTransition = 0f;
			drawnLevelCompletedBonusTransition = 0f;
			whiteWait = 0f;
			whiteAnim = 0f;
			btnAlpha = 0f;
			
			base.LoadContent();
		}

		
		/// <summary>
		/// Unloads and disposes the private content manager if it exists, then drops the reference.
		/// </summary>
		public void Dispose()
		{
			if (content != null)
			{
				content.Unload();
				content.Dispose();
			}
			content = null;

		}

		public override void UnloadContent()
		{
			base.UnloadContent();
			
			// Drops references to the loaded textures and several strings; after this, Draw must
			// not run again.
			ico_PlayTexture = null;
			btnTexture = null;
			border_leftrightTexture = null;
			border_topbotTexture = null;
			backanimTexture = null;
			tank_l1Texture = null;
			tank_l2Texture = null;
			tank_l3Texture = null;
			blockTexture = null;
			levelBonusString = null;
			timeBonusString = null;
			currentLevel = null;
			timeString = null;
			bestComboString = null;

			// Unloads but does not dispose; Dispose is the path that also disposes the manager.
			if(content != null)
			{
				content.Unload();
				content = null;
			}
			
			// Asks the garbage collector to run three times in a row after the references are
			// dropped.
			for (int j = 0; j < 3; j++)
			{
				GC.Collect();
			}

		}
		
		/// <summary>
		/// Each press skips one stage. It completes the score count, then the bonus count, then the
		/// level bonus. Once the tank is full, it either commits scores and starts closing, or, on
		/// a major level-up, arms the shake and flash sequence.
		/// </summary>
		public override void HandleInput(InputState input)
		{
			base.HandleInput(input);
	
			// Input is ignored once closing has begun or once the major level-up sequence is
			// armed.
			if (transitioningOn && !hasPressedContinue)
			{
				if (input.IsNewMousePress() || input.IsNewButtonPress(Buttons.A, GameSettings.Global.Host) || input.IsNewButtonPress(Buttons.Start, GameSettings.Global.Host) || input.IsNewButtonPress(Buttons.Back, GameSettings.Global.Host))
				{
					if (drawnScoreTransition >= 1f)
					{
						if (drawnBonusTransition >= 1f)
						{
							if (tankFillAnim >= 1f)
							{
								// On a normal level, continuing commits the scores right away and
								// starts closing. The content alpha is set to 1 so the fade-out
								// starts from fully visible.
								if (!GameSettings.IsMajorLevelUp(GameSettings.currentLevel))
								{
									if (!scoresAdded)
									{
										AddScores();
									}

									transitioningOn = false;
									contentAlphaTime = 1f;
									return;
								}
								else
								{
									// On a major level-up, the closing is left to Update, which
									// commits scores only after the flash completes.
									hasPressedContinue = true;
									return;
								}
							}
							else
							{
								// While the tank is still filling, a press jumps the level bonus
								// count to its end, which lets Update start the tank fill.
								drawnLevelCompletedBonusTransition = 1f;
								return;
							}
						}
						else
						{
							drawnBonusTransition = 1f;
							return;
						}
					}
					else
					{
						drawnScoreTransition = 1f;
					}
				}
			}
		}
		
		/// <summary>
		/// Clears the static IsActive flag before the base class runs the exit.
		/// </summary>
		public override void ExitScreen()
		{
			IsActive = false;
			base.ExitScreen();
		}
		
		/// <summary>
		/// Adds both bonuses to the global score and sets up the next level's moves or timer when
		/// the win condition is score. On a major level-up it also clears fuel, locked and killer
		/// blocks, regenerates the board and loads that level's background. Otherwise it only asks
		/// for a pattern check.
		/// </summary>
		private void AddScores()
		{
			scoresAdded = true;
			
			GameSettings.score += bonusScore + levelCompletedBonus;
			
			if (GameSettings.winCondition == WinCondition.Score)
			{
				// In LimitedMoves mode the level's moves are added and the timer is zeroed; in
				// other modes the timer is replaced with the level's time.
				if (GameSettings.gameMode == GameMode.LimitedMoves)
				{
					LevelHelper.AddMoves(LevelHelper.GetMovesForLevel(GameSettings.currentLevel));
					GameSettings.timer = 0;
				}
				else
				{
					GameSettings.timer = LevelHelper.GetTimeForLevel(GameSettings.currentLevel);
				}
			}
		
			GameSettings.levelPoints = LevelHelper.GetPointsForLevel(GameSettings.currentLevel);
			
			if (GameSettings.IsMajorLevelUp(GameSettings.currentLevel))
			{
				GameSettings.FuelAmount = 0;		
				GameSettings.lockedBlocks.Clear();
				GameSettings.killerBlocks.Clear();
	
				GameSettings.majorLevelString = GameSettings.majorLevel.ToString();
			
				Blocks.GenerateRandomBlocks(false, false);
					
				// Backgrounds are chosen only for major levels 2 to 7; any other level keeps the
				// current background.
				if (GameSettings.majorLevel == 2)
				{
					PatternLoader.LoadBackground(BackgroundEnum.Background_RedPlanet, ScreenManager.Content);
				}
				else if (GameSettings.majorLevel == 3)
				{
					PatternLoader.LoadBackground(BackgroundEnum.Background_YellowFlowers, ScreenManager.Content);
				}
				else if (GameSettings.majorLevel == 4)
				{
					PatternLoader.LoadBackground(BackgroundEnum.Background_RedSand, ScreenManager.Content);
				}
				else if (GameSettings.majorLevel == 5)
				{
					PatternLoader.LoadBackground(BackgroundEnum.Background_PurpHedge, ScreenManager.Content);
				}
				else if (GameSettings.majorLevel == 6)
				{
					PatternLoader.LoadBackground(BackgroundEnum.Background_Turkoz, ScreenManager.Content);
				}
				else if (GameSettings.majorLevel == 7)
				{
					PatternLoader.LoadBackground(BackgroundEnum.Background_GreenSwamp, ScreenManager.Content);
				}
			}
			else
			{
				Blocks.ForcePatternCheck = true;
			}
		}
		
		/// <summary>
		/// If the app closes mid-popup, the bonuses are committed first, so they are not lost.
		/// </summary>
		public override void applicationWillTerminate()
		{
			if(transitioningOn)
			{
				if(!scoresAdded)
				{
					AddScores();
				}
				
				transitioningOn = false;
			}
			
			base.applicationWillTerminate();
		}

		/// <summary>
		/// Commits the bonuses and ends the opening phase before the app is suspended.
		/// </summary>
		public override void applicationIsTombstoning()
		{
			if (transitioningOn)
			{
				AddScores();
				transitioningOn = false;
			}
			
			base.applicationIsTombstoning();
		}
		
		/// <summary>
		/// Advances the animation chain and rebuilds the text.
		/// </summary>
		public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

			GameSettings.CurrentPuzzle.BlockTypeData.Update(elapsedTime);
			
			// Opening phase: each timer starts only after the previous one reaches exactly 1,
			// which Math.Min guarantees. DirectHit mode runs most stages faster. For example,
			// borderBackAnim1 takes 1 second normally and 0.5 seconds in DirectHit.
			if (transitioningOn)
			{
				if (borderBackAnim1 < 1f)
				{
					borderBackAnim1 = Math.Min(1f, borderBackAnim1 + elapsedTime * (GameSettings.gameMode == GameMode.DirectHit ? 2 : 1));
				}
				else
				{
					borderBackAnim2 = Math.Min(1f, borderBackAnim2 + elapsedTime * (GameSettings.gameMode == GameMode.DirectHit ? 2 : 1));
					
					if (borderBackAnim2 == 1f)
					{
						contentAlphaTime = Math.Min(1f, contentAlphaTime + elapsedTime * (GameSettings.gameMode == GameMode.DirectHit ? 3 : 2));
						if (contentAlphaTime == 1f)
						{
							drawnScoreTransition = Math.Min(1f, drawnScoreTransition + elapsedTime * (GameSettings.gameMode == GameMode.DirectHit ? 2 : 1));
							if (drawnScoreTransition == 1f)
							{
								drawnWaitTransition = Math.Min(1f, drawnWaitTransition + elapsedTime * (GameSettings.gameMode == GameMode.DirectHit ? 2 : 1));
								if (drawnWaitTransition == 1f)
								{
									// The bonus and level-bonus counts always take one second
									// each, whatever the mode.
									drawnBonusTransition = Math.Min(1f, drawnBonusTransition + elapsedTime);
									if (drawnBonusTransition == 1f)
									{
										drawnLevelCompletedBonusTransition = Math.Min(1f, drawnLevelCompletedBonusTransition + elapsedTime);
										if (drawnLevelCompletedBonusTransition == 1f)
										{
											// Refreshed every frame while the tank fills.
											GameSettings.levelPoints = LevelHelper.GetPointsForLevel(GameSettings.currentLevel);

											// The tank fills in 2 seconds normally, or about 0.67
											// seconds in DirectHit.
											tankFillAnim = Math.Min(1f, tankFillAnim + elapsedTime * (GameSettings.gameMode == GameMode.DirectHit ? 1.5f : 0.5f));
											// Smoke keeps playing while the tank fills. On a major
											// level-up it goes on after the tank is full, during
											// the shake and flash.
											if(tankFillAnim < 1f || GameSettings.IsMajorLevelUp(GameSettings.currentLevel))
											{
												// blackX, blackY and blackWidth are computed in
												// Draw, so the emitters use the panel position from
												// the previous frame.
												Vector2 effectPos = new Vector2(blackX + (blackWidth - tank_l1Texture.Width) * 0.5f, blackY + 420 + tank_l1Texture.Height * 0.5f + 0);
												
												tankSmokeLeftEmitter.Position = effectPos;
												tankSmokeLeftEmitter.Update(elapsedTime);
												
												effectPos = new Vector2(blackX + (blackWidth + tank_l1Texture.Width) * 0.5f,blackY + 420 + tank_l1Texture.Height * 0.5f + 0);
												tankSmokeRightEmitter.Position = effectPos;
												tankSmokeRightEmitter.Update(elapsedTime);
											}
											
											if (tankFillAnim == 1)
											{
												if(hasPressedContinue && GameSettings.IsMajorLevelUp(GameSettings.currentLevel))
												{
													// The shake strength follows whiteWait from 0 to 1
													// over two seconds. It then rises from 1 to 4 while
													// the white flash fades in over one second. Scores
													// are committed once the flash reaches full white.
													GameplayScreen.ShakeTime = whiteWait;
													whiteWait = Math.Min(1f, whiteWait + elapsedTime * 0.5f);
													if(whiteWait == 1f)
													{
														GameplayScreen.ShakeTime = 1f + whiteAnim * 3;
														whiteAnim = Math.Min(1f, whiteAnim + elapsedTime * 1f);
														if(whiteAnim == 1f)
														{
															if(!scoresAdded)
															{
																AddScores();
															}
															GameplayScreen.ShakeTime = 4;
															transitioningOn = false;
														}
													}
													// While the major level-up sequence runs, the
													// continue button fades out; otherwise it fades in
													// once the tank is full.
													btnAlpha = Math.Min(1f, btnAlpha - elapsedTime * 2f);
												}
												else
												{
													btnAlpha = Math.Min(1f, btnAlpha + elapsedTime * 2f);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// Closing runs the stages in reverse. The content fades in 0.25 seconds, then the
				// panel collapses, then the border bars shrink, then the white flash fades.
				contentAlphaTime = Math.Max(0f, contentAlphaTime - elapsedTime * 4f);
				
				if(contentAlphaTime == 0f)
				{
					borderBackAnim2 = Math.Max(0f, borderBackAnim2 - elapsedTime * 2f);
				}

				if (borderBackAnim2 == 0f)
				{
					borderBackAnim1 = Math.Max(0f, borderBackAnim1 - elapsedTime * 2f);
				}
				
				if(borderBackAnim1 == 0f && whiteAnim > 0f)
				{
					whiteAnim = Math.Max(0f, whiteAnim - elapsedTime * 1f);
				}
			}
			
			backAnimTime += elapsedTime;

			// Rebuilds the strings every frame until the level bonus finishes counting.
			if (updateText)
			{
				String scoreTXT = StringsBase.Get("stat_score");
				String bonusTXT = StringsBase.Get("stat_levelbonus");
				String movesBonusTXT = StringsBase.Get("stat_movesbonus");
				String timeBonusTXT = StringsBase.Get("stat_timebonus");
				String timeTXT = StringsBase.Get("stat_time");
				String bestComboTXT = StringsBase.Get("stat_bestcombo");

				scoreString[0] = String.Format("{0} .......................................................................", scoreTXT);
				// The running total counts each part in as its timer advances. For example, with a
				// base of 1000, a bonus of 60 at half and a level bonus of 400 at zero, the total
				// reads 1030.
				scoreString[1] = ((int)(baseScore * drawnScoreTransition + bonusScore * drawnBonusTransition + levelCompletedBonus * drawnLevelCompletedBonusTransition)).ToString();

				levelBonusString[0] = String.Format("{0} .............................................................", bonusTXT);
				// The level bonus counts down as the total counts up.
				levelBonusString[1] = ((int)(levelCompletedBonus * (1f - drawnLevelCompletedBonusTransition))).ToString();
				
				if (GameSettings.gameMode == GameMode.LimitedMoves)
				{
					timeBonusString[0] = String.Format("{0} ...........................................................", movesBonusTXT);
				}
				else
				{
					timeBonusString[0] = String.Format("{0} ...........................................................", timeBonusTXT);
				}
				// Counts movesLeft down to zero with one decimal as the bonus transfers; with 10
				// moves left at a quarter of the way, it shows "7.5".
				timeBonusString[1] = (movesLeft * (1f - drawnBonusTransition) * drawnScoreTransition).ToString("0.0");
				
				// TimeSpan.ToString gives hh:mm:ss followed by any fraction; keeping the first 8
				// characters drops the fraction, so 125.5 seconds shows "00:02:05".
				String elapsedPlayTimeString = TimeSpan.FromSeconds(GameSettings.elapsedPlayTime * drawnScoreTransition).ToString().Substring(0,8);

				timeString[0] = String.Format("{0} .........................................................................", timeTXT);
				timeString[1] = elapsedPlayTimeString;

				bestComboString[0] = String.Format("{0} ............................................................", bestComboTXT);
				bestComboString[1] = ((int)(GameSettings.bestCombo * drawnScoreTransition)).ToString();
				
				if(drawnLevelCompletedBonusTransition == 1f)
				{
					updateText = false;
				}
			}
			
			// The screen exits only once everything has faded, including any white flash, and only
			// once, because of the IsExiting check.
			if(!transitioningOn && borderBackAnim1 == 0f && whiteAnim == 0f && !IsExiting)
			{
				ExitScreen();
			}
		}

		/// <summary>
		/// The panel rectangle in unzoomed units, recomputed on every Draw and also read by Update
		/// to place the smoke.
		/// </summary>
		float blackX;
		float blackY;
		float blackWidth;
		float blackHeight;
		/// <summary>
		/// Draws the panel and borders, the score lines, the header, the tank, the unlock message
		/// and pattern, the continue button, and the drifting background sprites. It then draws
		/// particles and, if active, the white flash.
		/// </summary>
		public override void Draw(float elapsedTime)
		{
			base.Draw(elapsedTime);
			
			SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
			 
			float fontScale = 0.45f * GameSettings.Global.Scale;
			Color btnWriteColor = new Color(142, 127, 92) * contentAlphaTime * btnAlpha;
			
			Color headerColor = new Color(232, 210, 86) * contentAlphaTime;
			
			Color celebrateNumberColor = Color.White * contentAlphaTime;

			spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, null);

			// Centres the border frame over the puzzle grid and follows the gameplay screen's
			// transition offset; blackY is moved up by one top border height.
			blackX = GameSettings.PuzzlePosition.X + (GameSettings.nrOfBlocks.X * GameSettings.tileSize.X - border_topbotTexture.Width)* 0.5f + GameplayScreen.transitionXOffset;
			blackY = GameSettings.PuzzlePosition.Y + (GameSettings.nrOfBlocks.Y * GameSettings.tileSize.Y - border_leftrightTexture.Height)* 0.5f - border_topbotTexture.Height + GameplayScreen.transitionYOffset;
			blackWidth = (border_topbotTexture.Width);
			blackHeight = (border_leftrightTexture.Height + border_topbotTexture.Height * 2);
			
			// While opening, the dark panel grows from the top and bottom edges toward the middle.
			// Each half is blackHeight/2 × borderBackAnim2, and the side borders are cropped to
			// match. At 1, the whole panel and the full side borders are drawn instead.
			if (borderBackAnim2 < 1)
			{
				DrawingManager.DrawFilledRectangle(0, new Rectangle((int)((blackX) * GameSettings.Global.Zoom), (int)((blackY) * GameSettings.Global.Zoom), (int)((blackWidth) * GameSettings.Global.Zoom), (int)((blackHeight * 0.5f * borderBackAnim2) * GameSettings.Global.Zoom)), Color.Black * borderBackAnim2 * 0.85f, true, spriteBatch);
				DrawingManager.DrawFilledRectangle(0,new Rectangle((int)((blackX) * GameSettings.Global.Zoom), (int)((blackY + blackHeight * 0.5f + blackHeight * 0.5f * (1f - borderBackAnim2)) * GameSettings.Global.Zoom), (int)((blackWidth) * GameSettings.Global.Zoom), (int)((blackHeight * 0.5f * borderBackAnim2) * GameSettings.Global.Zoom)), Color.Black * borderBackAnim2 * 0.85f, true, spriteBatch);
				
				Vector2 pos = new Vector2((blackX + (0)) * GameSettings.Global.Zoom, (blackY + border_topbotTexture.Height) * GameSettings.Global.Zoom);
				Rectangle sourceRect = new Rectangle(0, 0, border_leftrightTexture.Width, (int)(border_leftrightTexture.Height * 0.5f * borderBackAnim2));
				spriteBatch.Draw(border_leftrightTexture, pos, sourceRect, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
				
				pos.X += (blackWidth - border_leftrightTexture.Width) * GameSettings.Global.Zoom;
				spriteBatch.Draw(border_leftrightTexture, pos, sourceRect, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipHorizontally, 0);

				// The lower half takes the bottom part of the side-border texture, starting its
				// source at the matching offset so the halves meet in the middle.
				pos = new Vector2((blackX + (0)) * GameSettings.Global.Zoom, (blackY + border_topbotTexture.Height + border_leftrightTexture.Height * 0.5f + border_leftrightTexture.Height * 0.5f * (1f - borderBackAnim2)) * GameSettings.Global.Zoom);
				sourceRect = new Rectangle(0, (int)(border_leftrightTexture.Height * 0.5f + border_leftrightTexture.Height * 0.5f * (1f - borderBackAnim2)), border_leftrightTexture.Width, (int)(border_leftrightTexture.Height * 0.5f * borderBackAnim2));
				spriteBatch.Draw(border_leftrightTexture, pos, sourceRect, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
				pos.X += (blackWidth - border_leftrightTexture.Width) * GameSettings.Global.Zoom;
				spriteBatch.Draw(border_leftrightTexture, pos, sourceRect, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipHorizontally, 0);
			}
			else
			{
				DrawingManager.DrawFilledRectangle(0, new Rectangle((int)((blackX) * GameSettings.Global.Zoom), (int)((blackY) * GameSettings.Global.Zoom), (int)((blackWidth) * GameSettings.Global.Zoom), (int)((blackHeight) * GameSettings.Global.Zoom)), Color.Black * 0.85f, true, spriteBatch);
				
				Vector2 pos = new Vector2((blackX + (0)) * GameSettings.Global.Zoom, (blackY + border_topbotTexture.Height) * GameSettings.Global.Zoom);
				spriteBatch.Draw(border_leftrightTexture, pos, null, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
				
				pos.X += (blackWidth - border_leftrightTexture.Width) * GameSettings.Global.Zoom;
				spriteBatch.Draw(border_leftrightTexture, pos, null, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipHorizontally, 0);
			}
			
			// The top and bottom bars spread outward from the centre. At borderBackAnim1 = 0.5,
			// the source starts a quarter of the way in and is half the texture wide. The bottom
			// bar is the same strip flipped vertically.
			Vector2 pos2 = new Vector2((blackX + blackWidth * 0.5f * (1f - borderBackAnim1)) * GameSettings.Global.Zoom, (blackY + 0) * GameSettings.Global.Zoom);
			Rectangle sourceRect2 = new Rectangle((int)(border_topbotTexture.Width * 0.5f * (1f - borderBackAnim1)), 0, (int)(border_topbotTexture.Width * borderBackAnim1), border_topbotTexture.Height);
			spriteBatch.Draw(border_topbotTexture, pos2, sourceRect2, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
			pos2.Y += (blackHeight - border_topbotTexture.Height) * GameSettings.Global.Zoom;
			spriteBatch.Draw(border_topbotTexture, pos2, sourceRect2, Color.White, 0f, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.FlipVertically, 0);

			
			messagePosition.X = ((blackX + 50) * GameSettings.Global.Zoom);
			messagePosition.Y = ((blackY + 210) * GameSettings.Global.Zoom);

			float messageYOffset = 30 * GameSettings.Global.Zoom;

			float mainFontScale = 2.3f * fontScale;
			Color drawnColor = Color.Wheat * contentAlphaTime;
			
			// The right-hand column where the value half of each line pair is drawn.
			float drawnAtX = ((blackX + 572) * GameSettings.Global.ZoomFullHD);
			
			
			spriteBatch.DrawString(ScreenManager.Font, scoreString[0], messagePosition, drawnColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			spriteBatch.DrawString(ScreenManager.Font, scoreString[1], new Vector2(drawnAtX, messagePosition.Y), drawnColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			messagePosition.Y += messageYOffset;
			
			// A line is drawn in the header colour only while its count is in progress, and in
			// white before and after.
			drawnColor = drawnBonusTransition < 1f && drawnBonusTransition > 0f? headerColor : celebrateNumberColor;
			spriteBatch.DrawString(ScreenManager.Font, timeBonusString[0], messagePosition, drawnColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			spriteBatch.DrawString(ScreenManager.Font, timeBonusString[1], new Vector2(drawnAtX, messagePosition.Y), drawnColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			messagePosition.Y += messageYOffset;
			
			drawnColor = drawnLevelCompletedBonusTransition < 1f && drawnLevelCompletedBonusTransition > 0f? headerColor : celebrateNumberColor;
			spriteBatch.DrawString(ScreenManager.Font, levelBonusString[0], messagePosition, drawnColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			spriteBatch.DrawString(ScreenManager.Font, levelBonusString[1], new Vector2(drawnAtX, messagePosition.Y), drawnColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			messagePosition.Y += messageYOffset * 1.5f;

			spriteBatch.DrawString(ScreenManager.Font, timeString[0], messagePosition, celebrateNumberColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			spriteBatch.DrawString(ScreenManager.Font, timeString[1], new Vector2(drawnAtX, messagePosition.Y), celebrateNumberColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			messagePosition.Y += messageYOffset;
			
			spriteBatch.DrawString(ScreenManager.Font, bestComboString[0], messagePosition, celebrateNumberColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			spriteBatch.DrawString(ScreenManager.Font, bestComboString[1], new Vector2(drawnAtX, messagePosition.Y), celebrateNumberColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);

			float halfWidth = (blackX + blackWidth * 0.5f);

			// A major level-up shows the level-up title and the new major level number centred;
			// any other level shows the energy transfer title.
			if (GameSettings.IsMajorLevelUp(GameSettings.currentLevel))
			{
				messagePosition.X = halfWidth * GameSettings.Global.Scale;
				messagePosition.Y = (blackY + 80) * GameSettings.Global.Zoom;

				string header = StringsBase.Get("menu_levelup1");
				spriteBatch.DrawString(ScreenManager.FontBold, header, messagePosition, headerColor, 0, new Vector2(ScreenManager.FontBold.MeasureString(header) .X * 0.5f, 0), GameSettings.Global.Scale * 1.1f, SpriteEffects.None, 0);
				messagePosition.Y += 80 * GameSettings.Global.Zoom;
				spriteBatch.DrawString(ScreenManager.FontBold, currentLevel, messagePosition, headerColor, 0, new Vector2(ScreenManager.FontBold.MeasureString(currentLevel).X * 0.5f, 0), GameSettings.Global.Scale * 1.1f, SpriteEffects.None, 0);
			}
			else
			{
				String header = StringsBase.Get("menu_energytransfer");
				
				messagePosition.X = halfWidth * GameSettings.Global.Scale;
				messagePosition.Y = (blackY + 80) * GameSettings.Global.Zoom;
				
				spriteBatch.DrawString(ScreenManager.FontBold, header, messagePosition, headerColor, 0, new Vector2(ScreenManager.FontBold.MeasureString(header).X * 0.5f, 0), GameSettings.Global.Scale * 1f, SpriteEffects.None, 0);
			}

			// The tank is drawn in three layers: the back, the fuel cropped to the fill level, and
			// the front. They are skipped once the content has fully faded.
			if (contentAlphaTime > 0f)
			{
				Vector2 tankPosition = new Vector2((blackX + (blackWidth - tank_l1Texture.Width) * 0.5f) * GameSettings.Global.Zoom, (blackY + 420) * GameSettings.Global.Zoom);
				spriteBatch.Draw(tank_l3Texture, tankPosition, null, Color.White * contentAlphaTime, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
				
				// This writes the global FuelAmount from the fill timer every frame the tank is
				// visible.
				GameSettings.FuelAmount = GameSettings.GetFuelAmount(GameSettings.currentLevel, tankFillAnim);
				float height = tank_l2Texture.Height * GameSettings.FuelAmount;
				// Draws the top `height` rows of the fuel texture, shifted down by the unfilled
				// amount so the level rises from the bottom.
				spriteBatch.Draw(tank_l2Texture, tankPosition + (new Vector2(88, 31 + (tank_l2Texture.Height - height)) * GameSettings.Global.Scale), new Rectangle(0, 0, tank_l2Texture.Width, (int)height), Color.White * contentAlphaTime, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
				spriteBatch.Draw(tank_l1Texture, tankPosition, null, Color.White * contentAlphaTime, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
			}
			else if(whiteAnim > 0f)
			{
				// While the flash is still showing after the content has faded, the fuel amount is
				// held at zero.
				GameSettings.FuelAmount = 0f;
			}

			mainFontScale = 2.55f * fontScale;
			messagePosition.X = ((blackX + 50) * GameSettings.Global.Zoom);
			messagePosition.Y = ((blackY + 604) * GameSettings.Global.Zoom);
			spriteBatch.DrawString(ScreenManager.Font, headerMessage, messagePosition, headerColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			messagePosition.Y += ScreenManager.Font.MeasureString(headerMessage).Y * mainFontScale;
			
			mainFontScale = 2.2f * fontScale;
			spriteBatch.DrawString(ScreenManager.Font, infoMessage, messagePosition, celebrateNumberColor, 0, Vector2.Zero, mainFontScale, SpriteEffects.None, 0);
			
			int locksDrawn = 0;
			if (newPattern != null)
			{
				float patternScale = 1.0f;
				Vector2 patternStartPos = new Vector2(420, 540);
			
				// If any of the first three cells of pattern[0] are filled, the pattern is drawn
				// smaller and lower. This expects pattern[0] to have at least three entries.
				if (newPattern.pattern[0][1] != -1 || newPattern.pattern[0][0] != -1 || newPattern.pattern[0][2] != -1)
				{
					patternScale = 0.58f;
					patternStartPos = new Vector2(500, 598);
				}
				
				// The outer index i steps across in X and the inner index j steps down in Y, each
				// by one scaled tile.
				for(int i = 0; i < newPattern.pattern.Length; i++)
				{
					float blockScale = patternScale * GameSettings.Global.Scale;
					messagePosition.X = ((blackX + patternStartPos.X) * GameSettings.Global.Zoom) + (i * (GameSettings.CurrentPuzzle.TileSize.X * patternScale * GameSettings.Global.Scale));
					
					for(int j = 0; j < newPattern.pattern[i].Length; j++)
					{
						messagePosition.Y = ((blackY + patternStartPos.Y) * GameSettings.Global.Zoom) + (j * (GameSettings.CurrentPuzzle.TileSize.Y * patternScale * GameSettings.Global.Scale));
						int blockInfo = newPattern.pattern[i][j];
						
						// This pattern-points block is drawn as block type 0.
						if (blockInfo == (int)BlockIndex.PatternPoints21)
						{
							blockInfo = 0;
						}			
						
						if (blockInfo > -1)
						{
							BlockType bType = blockTypes[blockInfo];

							// Animated blocks with fade draw the fade frame first, then the main
							// frame on top at the current animation alpha.
							if (bType.isAnimated && bType.useAnimFade && bType.AnimAlpha < 1f)
							{
								spriteBatch.Draw(blockTexture, messagePosition, bType.SourceRectangle_fade, colorWhite * contentAlphaTime, 0.0f, Vector2.Zero, blockScale, SpriteEffects.None, 0);
								spriteBatch.Draw(blockTexture, messagePosition, bType.SourceRectangle, colorWhite * contentAlphaTime * bType.AnimAlpha, 0.0f, Vector2.Zero, blockScale, SpriteEffects.None, 0);
							}
							else
							{
								spriteBatch.Draw(blockTexture, messagePosition, bType.SourceRectangle, colorWhite * contentAlphaTime, 0.0f, Vector2.Zero, blockScale, SpriteEffects.None, 0);
							}
							
							// Locks go on the first filled cells in scan order. The top row is
							// skipped unless there are 4 or more locks. The first column is
							// skipped when there is exactly one lock, so a single lock lands on
							// the first filled cell outside both.
							if(locksDrawn < nrofLocks)
							{
								if ((j != 0 || nrofLocks >= 4) && (i != 0 || nrofLocks != 1))
								{
									spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, messagePosition, lockTexture, colorWhite * contentAlphaTime, 0.0f, Vector2.Zero, blockScale, SpriteEffects.None, 0);
									locksDrawn++;
								}
							}
						}
					}
				}
			}
			
			// Anchors the continue button 6 units inside the panel's bottom-right corner; its text
			// and icon fade with btnAlpha.
			Vector2 screenEndPos = new Vector2((((blackX + blackWidth - btnTexture.Width - 6) * GameSettings.Global.Scale)), ((blackY + blackHeight - btnTexture.Height - 6) * GameSettings.Global.Scale));

			ScreenManager.SpriteBatch.Draw(btnTexture, screenEndPos, null, Color.White * contentAlphaTime * btnAlpha, 0, Vector2.Zero, GameSettings.Global.Scale, SpriteEffects.None, 0);
			
			screenEndPos.X += (btnTexture.Width * 0.5f) * GameSettings.Global.Scale;
			screenEndPos.Y += (btnTexture.Height * 0.5f) * GameSettings.Global.Scale;

			String txt = StringsBase.Get("com_continue").ToUpper();

			ScreenManager.SpriteBatch.DrawString(ScreenManager.FontBold, txt, screenEndPos, btnWriteColor, 0, ScreenManager.FontBold.MeasureString(txt) * 0.5f, 0.55f * GameSettings.Global.Scale, SpriteEffects.None, 0);
			// Moves to the button's right edge, less 14 pixels, for the play icon, which is
			// anchored by its right middle.
			screenEndPos.X += (btnTexture.Width * 0.5f) * GameSettings.Global.Scale - 14;
			
			ScreenManager.SpriteBatch.Draw(ico_PlayTexture, screenEndPos, null, Color.White * contentAlphaTime * btnAlpha, 0f, new Vector2(ico_PlayTexture.Width, ico_PlayTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0);



			// Two copies of the background sprite drift down the panel from 5% to 95% of its
			// height. One loops every 5 seconds and the other about every 6.7. Each fades in over
			// the first 10% of its cycle and out over the last 10%, so at tValue 0.95 the fade is
			// 0.5.
			float tValue = (backAnimTime * 0.2f) % 1f;
			float fade = 1f;

			if (tValue < 0.1f)
			{
				fade = tValue * 10f;
			}

			if (tValue > 0.9f)
			{
				fade = 1f - (tValue - 0.9f) * 10f;
			}
			float moveIn = 1f;

			Vector2 backPos = new Vector2((blackX + blackWidth * 0.5f) * GameSettings.Global.Scale, (blackY +
				blackHeight * 0.05f + blackHeight * tValue * 0.9f) * GameSettings.Global.Scale);

			spriteBatch.Draw(backanimTexture, backPos, null, Color.White * fade * contentAlphaTime, 0,
				new Vector2(backanimTexture.Width * 0.5f, backanimTexture.Height * 0.5f),
				moveIn * GameSettings.Global.Scale,
				SpriteEffects.None, 0);

			tValue = (backAnimTime * 0.15f) % 1f;
			fade = 1f;

			if (tValue < 0.1f)
			{
				fade = tValue * 10f;
			}

			if (tValue > 0.9f)
			{
				fade = 1f - (tValue - 0.9f) * 10f;
			}
			moveIn = 1f;

			backPos = new Vector2((blackX + blackWidth * 0.5f) * GameSettings.Global.Scale, (blackY +
				blackHeight * 0.05f + blackHeight * tValue * 0.9f) * GameSettings.Global.Scale);


			spriteBatch.Draw(backanimTexture, backPos, null, Color.White * fade * contentAlphaTime, 0,
				new Vector2(backanimTexture.Width * 0.5f, backanimTexture.Height * 0.5f),
				moveIn * GameSettings.Global.Scale,
				SpriteEffects.None, 0);

			spriteBatch.End();

			// Particles are drawn after the sprite batch ends, and the flag tells the screen
			// manager they have already been drawn this frame.
			SceneManager.ParticleEffectManager.Draw(spriteBatch, BlendState.AlphaBlend, ScreenManager.CameraMain);
			ScreenManager.ParticlesHasBeenDrawn = true;
			
			// The white flash is drawn last with additive blending over the whole screen, so it
			// brightens everything beneath it.
			if (whiteAnim > 0f)
			{
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, null, null, null, null, null);
				DrawingManager.DrawFilledRectangle(0, new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y), Color.White * whiteAnim, true, spriteBatch);
				spriteBatch.End();
			}
		}
	}
}
