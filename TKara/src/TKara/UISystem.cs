/*
 * Draws the in-game HUD over the puzzle grid: the lose-condition icon, one progress meter per
 * objective, and digit readouts for level, score and the time, move or lives counter. LoadContent
 * must run first; it sizes the meter arrays, picks tiles from GameSettings, computes positions and
 * creates the particle emitters. Draw then runs each frame, recomputing positions only when
 * transition offsets change, easing each shown meter toward its real progress with rise, smoke and
 * sparkle particles, and redrawing the text. Warnings are latched through showHurryUp, and
 * level1Position and nextMeterRiseTime are static, so other code can read or set them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using MinetixGames.TKara;
using FloodedRenderEngine;
using SharedClasses;

namespace TKara
{
	class UISystem
	{
		#region Variables
		
		/// <summary>
		/// Full source rectangle of the meter tile, kept as the reference length;
		/// level_meterSourceRectangle is the working copy whose Height Draw cuts to the filled
		/// part.
		/// </summary>
		Rectangle		level_meterl1Texture;
		int				level_meter1TileIndex;
		Rectangle		level_meterSourceRectangle;
		Rectangle		ico_sourceRectangle;
		
		Vector2			ico_position;
		Vector2			ico_origin;
		Vector2			levelTextPosition;
		Vector2			scorePosition;
		Vector2			levelPosition;
		/// <summary>
		/// One draw position per objective meter; static, so every UISystem instance shares it, and
		/// its length bounds which meters Draw may index.
		/// </summary>
		public static	Vector2[] level1Position;
		
		/// <summary>
		/// Copied from timePosition at the end of each SetPositions, so readers get the counter's
		/// current position including transition offsets.
		/// </summary>
		public Vector2	CounterPosition;
		Vector2			timePosition;

		/// <summary>
		/// At 10 per second smoke particles are spaced 0.1 s apart; smokeTimeLeftOver carries
		/// unspent time between frames so the rate holds at any frame time.
		/// </summary>
		float			smokeParticlesPerSecond = 10;
		float			smokeTimeBetweenParticles;
		float			smokeTimeLeftOver;

		/// <summary>
		/// Last transition offsets seen by Draw; LoadContent sets the Y to -1000 so the first Draw
		/// sees a change and recomputes positions and meter values.
		/// </summary>
		float			lasttransitionYOffset;
		float			lasttransitionXOffset;
		/// <summary>
		/// Whole-second value last shown; the counter text is rebuilt only when the truncated timer
		/// or play time differs from it.
		/// </summary>
		int				drawnTime;
		string			drawnTimeString;
		/// <summary>
		/// Delay before shown meters start rising: Draw subtracts the frame time while a meter is
		/// below its target and eases only once this is at or below zero.
		/// </summary>
		public static	float nextMeterRiseTime;
		/// <summary>
		/// Shown fill of each meter, 0 to 1, which Draw moves toward the real progress instead of
		/// jumping.
		/// </summary>
		float[]			drawnComboMeterValue;

		PersonalParticleEmittor	levelMeterRise;
		PersonalParticleEmittor levelMeterStill;
		Color			defaultMeterTint			= new Color(238, 163, 1);
		/// <summary>
		/// Latch so the hurry-up or careful warning fires once; it is re-armed only when the timer
		/// goes above 20 or moves above 6, a gap that stops it firing again around the threshold.
		/// </summary>
		bool			showHurryUp					= true;

		#endregion
		
		#region Load/Draw
		
		public void LoadContent(ContentManager content, GraphicsDevice graphicsDevice)
		{
			drawnTimeString						= "";
			// A collect-colour objective with more than one block type gets one meter per type;
			// otherwise a single meter is used.
			if (GameSettings.winCondition == WinConditions.CollectColor && GameSettings.CurrentMap.mapObjectiveBlockType.Length > 1) {
				level1Position					= new Vector2[GameSettings.CurrentMap.mapObjectiveBlockType.Length];
								
			} else {
				level1Position					= new Vector2[1];	
			}

			level_meter1TileIndex				= GameSettings.ObjectMaterial.GetTileByName("levelMeter_L1").TileIndex;
			level_meterl1Texture				= GameSettings.ObjectMaterial.Tiles[level_meter1TileIndex].SourceRectangle;
			// Working copy that Draw reshapes every frame; UnloadContent clears it.
			level_meterSourceRectangle			= new Rectangle(level_meterl1Texture.X, level_meterl1Texture.Y, level_meterl1Texture.Width, level_meterl1Texture.Height);

			// Lives is tested first, so it wins over Puzzle mode; Moves or Puzzle mode shows the
			// moves icon, and Time the clock icon.
			if (GameSettings.looseCondition == LooseConditions.Lives) {
				ico_sourceRectangle				= GameSettings.ObjectMaterial.GetTileByName("ico_life").SourceRectangle;
			} else if (GameSettings.looseCondition == LooseConditions.Moves || GameSettings.gameMode == GameMode.Puzzle) {
				ico_sourceRectangle				= GameSettings.ObjectMaterial.GetTileByName("ico_moves").SourceRectangle;
			} else if (GameSettings.looseCondition == LooseConditions.Time) {
				ico_sourceRectangle				= GameSettings.ObjectMaterial.GetTileByName("ico_time").SourceRectangle;
			}

			// Half the icon size, so the icon is drawn centred on ico_position.
			ico_origin							= new Vector2(ico_sourceRectangle.Width, ico_sourceRectangle.Height) * 0.5f;
			
			// Positions must exist before the emitters below, which start at level1Position[0].
			ResolutionChanged();
			
			levelMeterRise						= new PersonalParticleEmittor(500, SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.ExpTwo), new Vector2(level1Position[0].X, level1Position[0].Y), new Vector2(level_meterSourceRectangle.Width * GameSettings.Global.Scale * 0.9f, 0), false);
			levelMeterStill						= new PersonalParticleEmittor(3, SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.FireWorkOne), new Vector2(level1Position[0].X, level1Position[0].Y), new Vector2(level_meterSourceRectangle.Width * GameSettings.Global.Scale * 0.9f, 0), false);
			lasttransitionYOffset				= -1000;
			lasttransitionXOffset				= 0;
			
			// One shown value by default, one per objective amount for collect-colour maps. In
			// campaign mode Draw indexes this array up to mapObjectiveCompletePercent.Length, so
			// that length must not exceed this one.
			drawnComboMeterValue				= new float[1];
			
			if (GameSettings.winCondition == WinConditions.CollectColor) {

				drawnComboMeterValue			= new float[GameSettings.CurrentMap.mapObjectiveTotalAmount.Length];
				
			}

			drawnComboMeterValue[0]				= LevelHelper.LevelPercentage();
			drawnComboMeterValue[0]				= 0;

			smokeTimeBetweenParticles			= 1.0f / smokeParticlesPerSecond;
		}
		
		public void ResolutionChanged()
		{
			SetPositions(0, 0);
		}
		
		/// <summary>
		/// Computes every HUD anchor from the puzzle grid position plus fixed layout offsets,
		/// scaled by Scale on the portrait grid and by Zoom otherwise; transition offsets are added
		/// after scaling, so they are screen units. Example: grid X 0, Scale 0.5, no offset gives
		/// levelPosition.X = 197 * 0.5 = 98.5.
		/// </summary>
		private void SetPositions(float transitionXOffset, float transitionYOffset)
		{
			if (GameSettings.UsePortraitGrid == true)
			{
				levelPosition = new Vector2(
					(GameSettings.PuzzleGridPosition.X + (197)) * GameSettings.Global.Scale + transitionXOffset,
					(GameSettings.PuzzleGridPosition.Y + (44 - 2)) * GameSettings.Global.Scale + transitionYOffset);
				// Portrait sets only each meter's Y here; Draw places X every frame from the fill
				// length.
				for (int i = 0; i < level1Position.Length; i++) {

					level1Position[i].Y			= levelPosition.Y;
					
				}

				// Phones whose layout fits the top ad use a separate placement for the icon, time
				// and score.
				if (GameSettings.Global.IsPhone && GameSettings.FitsTopAd == true) {
					ico_position = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (480)) * GameSettings.Global.Scale + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (999)) * GameSettings.Global.Scale + transitionYOffset);
				} else {
					ico_position = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (500 - 130)) * GameSettings.Global.Scale + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (986 + 100)) * GameSettings.Global.Scale + transitionYOffset);
				}
			}
			else
			{
				levelPosition = new Vector2(
					(GameSettings.PuzzleGridPosition.X + (106 - 2)) * GameSettings.Global.Zoom + transitionXOffset,
					(GameSettings.PuzzleGridPosition.Y + (222)) * GameSettings.Global.Zoom + transitionYOffset);
				// Landscape sets X here and leaves Y at the offset alone, because Draw sets Y from
				// levelPosition each frame.
				for (int i = 0; i < level1Position.Length; i++) {

					level1Position[i]			= new Vector2(levelPosition.X, 0 + transitionYOffset);

				}
				ico_position = new Vector2(
					(GameSettings.PuzzleGridPosition.X + (1022)) * GameSettings.Global.Zoom + transitionXOffset,
					(GameSettings.PuzzleGridPosition.Y + (467)) * GameSettings.Global.Zoom + transitionYOffset);
			}
			
			// The classic modes place level text and score differently from Puzzle and the rest.
			if (GameSettings.gameMode == GameMode.None || GameSettings.gameMode == GameMode.DirectHit || GameSettings.gameMode == GameMode.LimitedMoves)
			{
				if (GameSettings.UsePortraitGrid == true)
				{
					levelTextPosition = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (85)) * GameSettings.Global.Scale + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (36)) * GameSettings.Global.Scale + transitionYOffset);
					if (GameSettings.Global.IsPhone && GameSettings.FitsTopAd == true){	
						timePosition = new Vector2(
							(GameSettings.PuzzleGridPosition.X + (495)) * GameSettings.Global.Scale + transitionXOffset,
							(GameSettings.PuzzleGridPosition.Y + (986)) * GameSettings.Global.Scale + transitionYOffset);
						} else {
						timePosition = new Vector2(
							(GameSettings.PuzzleGridPosition.X + (387)) * GameSettings.Global.Scale + transitionXOffset,
							(GameSettings.PuzzleGridPosition.Y + (1068)) * GameSettings.Global.Scale + transitionYOffset);
					}
					
					scorePosition = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (305)) * GameSettings.Global.Zoom + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (986)) * GameSettings.Global.Zoom + transitionYOffset);
				}
				else
				{
					levelTextPosition = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (92)) * GameSettings.Global.Zoom + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (133)) * GameSettings.Global.Zoom + transitionYOffset);
					
					timePosition = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (1032)) * GameSettings.Global.Zoom + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (447)) * GameSettings.Global.Zoom + transitionYOffset);
					
					scorePosition = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (466)) * GameSettings.Global.Zoom + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (898)) * GameSettings.Global.Zoom + transitionYOffset);
				}
			}
			else
			{
				if (GameSettings.UsePortraitGrid == true)
				{
					levelTextPosition = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (77)) * GameSettings.Global.Zoom + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (36)) * GameSettings.Global.Zoom + transitionYOffset);
					
					if (GameSettings.Global.IsPhone && GameSettings.FitsTopAd == true){
						timePosition = new Vector2(
							(GameSettings.PuzzleGridPosition.X + (495)) * GameSettings.Global.Zoom + transitionXOffset,
							(GameSettings.PuzzleGridPosition.Y + (986)) * GameSettings.Global.Scale + transitionYOffset);
						
						scorePosition = new Vector2(
							(GameSettings.PuzzleGridPosition.X + (300)) * GameSettings.Global.Zoom + transitionXOffset,
							(GameSettings.PuzzleGridPosition.Y + (986)) * GameSettings.Global.Zoom + transitionYOffset);
						} else {
						timePosition = new Vector2(
							(GameSettings.PuzzleGridPosition.X + (387)) * GameSettings.Global.Zoom + transitionXOffset,
							(GameSettings.PuzzleGridPosition.Y + (1068)) * GameSettings.Global.Zoom + transitionYOffset);
						
						scorePosition = new Vector2(
							(GameSettings.PuzzleGridPosition.X + (347)) * GameSettings.Global.Zoom + transitionXOffset,
							(GameSettings.PuzzleGridPosition.Y + (986)) * GameSettings.Global.Zoom + transitionYOffset);
					}
				}
				else
				{
					levelTextPosition = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (84)) * GameSettings.Global.Zoom + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (133)) * GameSettings.Global.Zoom + transitionYOffset);
					
					timePosition = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (1032)) * GameSettings.Global.Zoom + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (447)) * GameSettings.Global.Zoom + transitionYOffset);
					
					scorePosition = new Vector2(
						(GameSettings.PuzzleGridPosition.X + (508)) * GameSettings.Global.Zoom + transitionXOffset,
						(GameSettings.PuzzleGridPosition.Y + (898)) * GameSettings.Global.Zoom + transitionYOffset);
				}
			}
			CounterPosition						= timePosition;

		}
		
		/// <summary>
		/// Only the meter rectangles are cleared; positions, arrays and emitters stay until the
		/// next LoadContent.
		/// </summary>
		public void UnloadContent()
		{
			level_meterl1Texture				= Rectangle.Empty;
			level_meterSourceRectangle			= Rectangle.Empty;
		}


		// Allows the game to draw your content.
		public void Draw(SpriteBatch spriteBatch, SpriteFont gameFont, SpriteFont gameFontBold, NrFont nrFontSmall, float transitionXOffset, float transitionYOffset, float transitionAlpha, float elapsedTime)
		{
			GameMode gameMode					= GameSettings.gameMode;
			float smallGridScale				= GameSettings.Global.Scale * 0.71f;

			// While the offsets keep changing, shown meters snap straight to their targets, so
			// easing only applies once the screen stops moving.
			if (transitionYOffset != lasttransitionYOffset || transitionXOffset != lasttransitionXOffset) {
				lasttransitionYOffset			= transitionYOffset;
				lasttransitionXOffset			= transitionXOffset;
				SetPositions(transitionXOffset, transitionYOffset);

				if (GameSettings.Global.CampaignMode && GameSettings.mapObjectiveCompletePercent.Length > 1) {
					for (int i = 0; i < GameSettings.mapObjectiveCompletePercent.Length; i++) {														
						
						// With several campaign objectives each meter's target is its completion
						// divided by the meter count, rounded to two places; with two meters, 0.8
						// complete gives 0.4, so together the meters fill one bar.
						drawnComboMeterValue[i] = (float) Math.Round(
							(GameSettings.mapObjectiveCompletePercent[i] / GameSettings.mapObjectiveCompletePercent.Length)
						, 2);
						
					}
				
				} else {
					drawnComboMeterValue[0]	= LevelHelper.LevelPercentage();
				}

			}
			
			spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, ico_position, ico_sourceRectangle, Color.White, 0.0f, ico_origin, GameSettings.Global.Scale, SpriteEffects.None, 0);
			
			
			#region Meter Level
			bool	meterIsRising					= false;
			int numberOfBlocks					= 1;

			
			// Campaign mode draws one meter per completion entry; other modes draw one.
			if (GameSettings.Global.CampaignMode) {
				numberOfBlocks = GameSettings.mapObjectiveCompletePercent.Length;
			}
			int risingMeterIdx					= 0;
			
			for (int blockNumber = 0; blockNumber < numberOfBlocks; blockNumber++)
			{
				float levelMeter				= LevelHelper.LevelPercentage();
				
				if (GameSettings.Global.CampaignMode && GameSettings.mapObjectiveCompletePercent.Length > 1) {
					levelMeter					= (float) Math.Round(
						 (GameSettings.mapObjectiveCompletePercent[blockNumber] / GameSettings.mapObjectiveCompletePercent.Length), 2);
				}
				
				// Rising eases faster the further behind the meter is: more than 0.15 behind it
				// climbs 0.3 per second, more than 0.05 behind 0.15, else 0.05, never past the
				// target. Example: a 0.2 gap at 0.016 s adds 0.0048.
				if (levelMeter > drawnComboMeterValue[blockNumber]) {
					nextMeterRiseTime			-= elapsedTime;
					
					if (nextMeterRiseTime <= 0) {

						if (levelMeter - drawnComboMeterValue[blockNumber] > 0.15f) {
							drawnComboMeterValue[blockNumber] = Math.Min(drawnComboMeterValue[blockNumber] + elapsedTime * 0.3f, levelMeter);
						
						} else if (levelMeter - drawnComboMeterValue[blockNumber] > 0.05f) {
							drawnComboMeterValue[blockNumber] = Math.Min(drawnComboMeterValue[blockNumber] + elapsedTime * 0.15f, levelMeter);

						} else {
							drawnComboMeterValue[blockNumber] = Math.Min(drawnComboMeterValue[blockNumber] + elapsedTime * 0.05f, levelMeter);
						}
						// Only the last rising meter in this frame gets the rise particles,
						// because risingMeterIdx is overwritten on each pass.
						meterIsRising				= true;
						risingMeterIdx			= blockNumber;
						
						// smokeTimeLeftOver is shared by all meters, and any meter that is rising
						// or at its target clears it.
						smokeTimeLeftOver		= 0.0f;
					}
					
				} else if (levelMeter < drawnComboMeterValue[blockNumber]) {
					#region Removing Effect
					float smokeTimeBetween		= smokeTimeBetweenParticles;
					
					// On a slow device smoke is thinned to one particle per 0.15 s.
					if (GameSettings.Global.GameIsRunningSlow) {
						smokeTimeBetween		= smokeTimeBetweenParticles * 1.5f;
					}
					
					// Falling meters drop 0.5 per second, clamped at the target.
					drawnComboMeterValue[blockNumber] = Math.Max(drawnComboMeterValue[blockNumber] - elapsedTime * 0.5f, levelMeter);
					
					// Frame time plus carry-over buys one particle per spacing; carry 0.05 plus
					// 0.07 s gives 0.12, so one particle at 0.1 s spacing and 0.02 carried on.
					float smokeParticlesToEmitt	= smokeTimeLeftOver + elapsedTime;
					float smokeEmission			= -smokeTimeLeftOver;
					
					while (smokeParticlesToEmitt > smokeTimeBetween) {
						smokeEmission			= smokeEmission + smokeTimeBetween;
						// Each pass spends one spacing and adds an ExpOne particle at the meter,
						// divided by Zoom and minus the offset to undo screen scaling, moving
						// upward at 50 units per second.
						smokeParticlesToEmitt	= smokeParticlesToEmitt - smokeTimeBetween;
						
						#region Adding meter smoke particle
						
						// Create particle
						SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.ExpOne).AddParticle(
							new Vector3(level1Position[blockNumber].X / GameSettings.Global.Zoom - transitionXOffset,
										level1Position[blockNumber].Y / GameSettings.Global.Zoom - transitionYOffset, 0),
							new Vector3(0, -50, 0));
						
						#endregion
						
					}
					
					smokeTimeLeftOver			= smokeParticlesToEmitt;
					#endregion
				} else {
					smokeTimeLeftOver			= 0.0f;
				}
			
			}
			
			float levelPositionYCalc			= 0;
			
			// Restored from the tile each frame, since the loops below cut its Height.
			level_meterSourceRectangle			= GameSettings.ObjectMaterial.Tiles[level_meter1TileIndex].SourceRectangle;
			// Meters are drawn 1.3 times wider across the bar than along it.
			Vector2 scale						= new Vector2(GameSettings.Global.Scale * 1.3f, GameSettings.Global.Scale);
			// Portrait bars are rotated a quarter turn, so the tile's height runs toward negative
			// X; putting the draw point at the far end of the fill makes each bar grow rightward
			// from levelPosition.X plus earlier segments, with 446 texture units as full length.
			if (GameSettings.UsePortraitGrid == true)	{
				float meterWidth				= 0;
				for (int blockNumber = 0; blockNumber < numberOfBlocks; blockNumber++) {
					
					float drawnValueforBlockMeter = drawnComboMeterValue[blockNumber];
					
					Color tint					= defaultMeterTint;
					// Collect-colour meters take the colour of their block type, unless a daily
					// challenge has objectiveVar above 5.
					if (GameSettings.winCondition == WinConditions.CollectColor) {
						if (GameSettings.Global.DailyChallangeData == null || GameSettings.Global.DailyChallangeData.objectiveVar <= 5) {
							tint				= RemovedBlocks.ColorForBlockType(GameSettings.CurrentMap.mapObjectiveBlockType[blockNumber]);
						
						}
					}
					int levelMeterHeightCut		= 0;
					// With several meters each owns an equal segment, e.g. 446 / 2 = 223; an
					// unfinished meter first draws its whole segment at 30 % tint as a track,
					// while a finished one gets a pulsing tint instead.
					if (numberOfBlocks > 1) {

						levelMeterHeightCut		= 446 / numberOfBlocks;
						if (GameSettings.mapObjectiveCompletePercent[blockNumber] < 1) {							
							
							level_meterSourceRectangle.Height			= levelMeterHeightCut;
							level1Position[blockNumber].X				= levelPosition.X + (level_meterSourceRectangle.Height + meterWidth) * GameSettings.Global.Scale;
							levelPositionYCalc							= level1Position[blockNumber].Y;
							spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, level1Position[blockNumber], level_meterSourceRectangle, tint * 0.3f, MathHelper.PiOver2, Vector2.Zero, scale, SpriteEffects.None, 0);
						} else {
							// Pulse colour for meter complete 
							float blend			= Math.Min(1, 0.5f + (float) Math.Sin(GameSettings.elapsedPlayTime * 2) * 0.5f);
							
							// blend follows sin(2t), one pulse every pi seconds; each channel is
							// raised by up to 40 % and kept at least 150 * blend, capped at 255.
							// Example: R 238 at blend 1 gives 333, clamped to 255.
							tint				= new Color(
												(byte) Math.Min(255, Math.Max(tint.R * (1 + blend * 0.4f), 150 * blend)),
												(byte) Math.Min(255, Math.Max(tint.G * (1 + blend * 0.4f), 150 * blend)),
												(byte) Math.Min(255, Math.Max(tint.B * (1 + blend * 0.4f), 150 * blend)),
												tint.A
											);
						}
					}
					
					// Example: Scale 0.5, two meters, the second showing 0.3: height (int)(446 *
					// 0.3) = 133, and with meterWidth 223 the bar spans levelPosition.X + 111.5 to
					// + 178.
					level_meterSourceRectangle.Height = (int) ((446) * drawnValueforBlockMeter);
					level1Position[blockNumber].X							= levelPosition.X + (level_meterSourceRectangle.Height + meterWidth) * GameSettings.Global.Scale;
					// Only the last meter's value survives the loop and sets the sparkle height
					// for every meter.
					levelPositionYCalc										= level1Position[blockNumber].Y + level_meterSourceRectangle.Width * scale.X * 0.5f * GameSettings.Global.Scale;
						spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, level1Position[blockNumber], level_meterSourceRectangle, tint, MathHelper.PiOver2, Vector2.Zero, scale, SpriteEffects.None, 0);
					meterWidth													+= levelMeterHeightCut;
				}
			} else {
				// Landscape bars stay upright and bottom-anchored: Y is pushed down by the
				// unfilled part so the bar grows upward, and meterHeight stacks later meters above
				// earlier ones.
				float meterHeight												= 0;
				for (int blockNumber = 0; blockNumber < numberOfBlocks; blockNumber++) {
					
					Color tint													= defaultMeterTint;
					if (GameSettings.winCondition == WinConditions.CollectColor) {
						if (GameSettings.Global.DailyChallangeData == null || GameSettings.Global.DailyChallangeData.objectiveVar <= 5) {
							tint												= RemovedBlocks.ColorForBlockType(GameSettings.CurrentMap.mapObjectiveBlockType[blockNumber]);
						
						}
					}
						
					// if dual meter
					int levelMeterHeightCut				= 0;
					if (numberOfBlocks > 1) {
						levelMeterHeightCut				= level_meterl1Texture.Height / numberOfBlocks;
						if (GameSettings.mapObjectiveCompletePercent[blockNumber] < 1) {
							
							level_meterSourceRectangle.Height			= levelMeterHeightCut;
							level1Position[blockNumber].Y				= levelPosition.Y + (level_meterl1Texture.Height - level_meterSourceRectangle.Height - meterHeight) * GameSettings.Global.Scale;
							levelPositionYCalc							= level1Position[blockNumber].Y;
							spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, level1Position[blockNumber], level_meterSourceRectangle, tint * 0.3f, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
						} else {
							// Pulse colour for meter complete 
							float blend			= Math.Min(1, 0.5f + (float) Math.Sin(GameSettings.elapsedPlayTime * 2) * 0.5f);
							
							tint				= new Color(
												(byte) Math.Min(255, Math.Max(tint.R * (1 + blend * 0.4f), 150 * blend)),
												(byte) Math.Min(255, Math.Max(tint.G * (1 + blend * 0.4f), 150 * blend)),
												(byte) Math.Min(255, Math.Max(tint.B * (1 + blend * 0.4f), 150 * blend)),
												tint.A
											);
						}
					}

					level_meterSourceRectangle.Height = (int) (level_meterl1Texture.Height * drawnComboMeterValue[blockNumber]);
					level1Position[blockNumber].Y							= levelPosition.Y + (level_meterl1Texture.Height - level_meterSourceRectangle.Height - meterHeight) * GameSettings.Global.Scale;
					levelPositionYCalc										= level1Position[blockNumber].Y;
					spriteBatch.Draw(GameSettings.ObjectMaterial.Texture, level1Position[blockNumber], level_meterSourceRectangle, tint, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
					meterHeight													+= levelMeterHeightCut;
				}
				
			}

			// One shared idle emitter is moved to each non-empty meter in turn and updated there;
			// its rate follows the fill, e.g. 0.5 full gives 3 per second.
			for (int i = 0; i < numberOfBlocks; i++) {
				if (drawnComboMeterValue[i] > 0) {

					levelMeterStill.ParticlesPerSecond 							= drawnComboMeterValue[i] * 6;
					levelMeterStill.Position 									= new Vector2(level1Position[i].X / GameSettings.Global.Zoom + 3 - transitionXOffset, (levelPositionYCalc / GameSettings.Global.Zoom) - transitionYOffset);
					levelMeterStill.Update(elapsedTime);
				}
			}
			// The rise emitter follows only the last meter that moved this frame, placed at its
			// leading end.
			if (meterIsRising) {
				if (GameSettings.UsePortraitGrid == true) {
				levelMeterRise.Position								= new Vector2(level1Position[risingMeterIdx].X / GameSettings.Global.Zoom + 3 - transitionXOffset, (level1Position[risingMeterIdx].Y / GameSettings.Global.Scale) + level_meterSourceRectangle.Width * scale.X * 0.5f - transitionYOffset);						} else {
				levelMeterRise.Position								= new Vector2(level1Position[risingMeterIdx].X / GameSettings.Global.Zoom + level_meterSourceRectangle.Width * scale.X * 0.5f - transitionXOffset, (level1Position[risingMeterIdx].Y  / GameSettings.Global.Scale) - transitionYOffset);
				}
				levelMeterRise.Update(elapsedTime);
			}
			#endregion
			
			#region Level and Time Values
			Color digitBGTint													= Color.White;
			digitBGTint															= new Color(202, 166, 131);
			Color digitShadowTint												= Color.Black * 0.2f;
			
			// Digits are drawn twice at one spot: an all-eights string in faint black as unlit
			// segments, then the real value on top.
			if (gameMode == GameMode.None || gameMode == GameMode.DirectHit || gameMode == GameMode.LimitedMoves) {
				nrFontSmall.DrawText(spriteBatch, "88", levelTextPosition, Vector2.Zero,
						digitShadowTint, smallGridScale);
				
				if (!GameSettings.Global.CampaignMode) {
					nrFontSmall.DrawText(spriteBatch, GameSettings.majorLevelString, levelTextPosition, Vector2.Zero,
						digitBGTint, smallGridScale);
				}
			} else if (gameMode == GameMode.Puzzle) {
				nrFontSmall.DrawText(spriteBatch, "888", levelTextPosition, Vector2.Zero,
					 digitShadowTint, smallGridScale);

				string scoreString												= "00%";
				// Scores of 100 or more show the fixed "00%" string instead of the score.
				if (GameSettings.score < 100) {
					scoreString													= GameSettings.getScoreString();
				}
				nrFontSmall.DrawText(spriteBatch, scoreString, levelTextPosition, Vector2.Zero,
					digitBGTint, smallGridScale);

			}
			
			string timeString													= "888";
			float fontMiddle													= 1;
			LooseConditions looseConditionType									= GameSettings.looseCondition;
			
			// The counter updates only when the shown whole-second value would change: in Puzzle
			// mode from play time, with a time limit from the timer; && binds tighter than ||, so
			// the timer test applies only under the time condition.
			if ((GameSettings.gameMode == GameMode.Puzzle && this.drawnTime != (int) GameSettings.elapsedPlayTime)
					|| (looseConditionType == LooseConditions.Time)
						&& (this.drawnTime != (int) GameSettings.timer)) {
				// The beep and warning follow the whole timer second that is about to be
				// displayed.
				if ((int) GameSettings.timer <= 10 && looseConditionType == LooseConditions.Time) {
					// fontMiddle is local, so the enlarged digits last only for the frame in which
					// a new second of the final ten is shown.
					fontMiddle													= 1.2f;

					AudioManagerBase.PlayCue(SoundType.SFX, SoundName.time_count_beep);
					
					if (showHurryUp) {
						if (GameSettings.timer > 0 && looseConditionType == LooseConditions.Time) {
							float messageScale									= smallGridScale;
							if (GameSettings.UsePortraitGrid == false || !GameSettings.Global.IsPhone || GameSettings.FitsTopAd == false) {
								messageScale									= GameSettings.Global.Scale;
							}
							// The arrow sits half the last drawn string's width across and half a
							// digit above the counter.
							TeakGame.messageEffects.AddParticle(this.timePosition + 
								new Vector2(drawnTimeString.Length * nrFontSmall.tileWidth * messageScale * 0.5f, -nrFontSmall.tileHeight * messageScale * 0.5f),
								MessageEffectType.HurryUpArrowDown);
						}
						showHurryUp												= false;
					}
				} else {
					if (showHurryUp == false && GameSettings.timer > 20 && looseConditionType == LooseConditions.Time) {
						showHurryUp												= true;
					}
				}
				
				if (looseConditionType == LooseConditions.Time) {
					drawnTimeString												= ((int) (GameSettings.timer)).ToString();
					drawnTime													= (int) GameSettings.timer;
				} else {
					// Play time as hh:mm:ss: 75.5 s formats as 00:01:15.5000000, and the first
					// eight characters are 00:01:15.
					drawnTimeString												= TimeSpan.FromSeconds(GameSettings.elapsedPlayTime).ToString();
					drawnTimeString												= drawnTimeString.Substring(0, 8);
					drawnTime													= (int) GameSettings.elapsedPlayTime;
				}
			} else if (looseConditionType == LooseConditions.Moves) {
				// Fewer than four moves beeps and shows the careful message while moves remain;
				// this branch is not gated by a value change, so the latch alone stops it
				// repeating every frame.
				if (GameSettings.movesLeft < 4) {
					if (showHurryUp) {
						if (GameSettings.movesLeft > 0) {
							AudioManagerBase.PlayCue(SoundType.SFX, SoundName.time_count_beep);
							float messageScale									= smallGridScale;
							if (GameSettings.UsePortraitGrid == false || !GameSettings.Global.IsPhone || GameSettings.FitsTopAd == false) {
								messageScale									= GameSettings.Global.Scale;
							}
							TeakGame.messageEffects.AddParticle(this.timePosition + 
								new Vector2(drawnTimeString.Length * nrFontSmall.tileWidth * messageScale * 0.5f, -nrFontSmall.tileHeight * messageScale * 0.5f),
								MessageEffectType.Careful);
						}
						showHurryUp												= false;
					}
				} else {
					if (showHurryUp == false && GameSettings.movesLeft > 6) {
						showHurryUp												= true;
					}
				}
				drawnTimeString													= GameSettings.movesLeftString;
			} else if (looseConditionType == LooseConditions.Lives) {

				drawnTimeString													= GameSettings.movesLeftString;
			}
			
			// Puzzle mode shows play time in the score slot; other modes show the score.
			if (GameSettings.gameMode == GameMode.Puzzle) {
				

				nrFontSmall.DrawText(spriteBatch, "88:88:88", scorePosition, Vector2.Zero,
					digitShadowTint, smallGridScale);
				nrFontSmall.DrawText(spriteBatch, drawnTimeString, scorePosition, Vector2.Zero,
										digitBGTint, smallGridScale);
			} else {
				nrFontSmall.DrawText(spriteBatch, "8888888888888", scorePosition, Vector2.Zero,
					digitShadowTint, smallGridScale);
				nrFontSmall.DrawText(spriteBatch, GameSettings.getScoreString(), scorePosition, Vector2.Zero,
					digitBGTint, smallGridScale);
			}

			// Counter digits turn red under ten seconds or four moves.
			if ((GameSettings.timer < 10 && looseConditionType == LooseConditions.Time) || (looseConditionType == LooseConditions.Moves && GameSettings.movesLeft < 4)) {
				digitBGTint														= Color.Red;
			}
			
			
			// Outside the portrait phone layout that fits the top ad, the counter uses full Scale
			// rather than 0.71 of it.
			if (GameSettings.UsePortraitGrid == false || !GameSettings.Global.IsPhone || GameSettings.FitsTopAd == false) {
					smallGridScale													= 1 * GameSettings.Global.Scale;
			}

			// The string starts empty, so nothing is drawn until a counter value has been set.
			if (drawnTimeString.Length > 0) {
							
				if (GameSettings.UsePortraitGrid == false || !GameSettings.Global.IsPhone || GameSettings.FitsTopAd == false) {
					nrFontSmall.DrawText(spriteBatch, timeString, timePosition, Vector2.Zero,
						digitShadowTint, smallGridScale);
				}

				// Puzzle mode shows moves in the counter slot; the others show the time, moves or
				// lives string.
				if (GameSettings.gameMode == GameMode.Puzzle) {
					nrFontSmall.DrawText(spriteBatch, GameSettings.movesString, timePosition, Vector2.Zero,
											digitBGTint, smallGridScale * fontMiddle);

				} else {
					nrFontSmall.DrawText(spriteBatch, drawnTimeString, timePosition, Vector2.Zero,
											digitBGTint, smallGridScale * fontMiddle);
				}
			}
			
			#endregion

		}

		#endregion
	}
}
