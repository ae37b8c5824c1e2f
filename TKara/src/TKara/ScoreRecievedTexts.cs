/*
 * Shows score gains in CollectScore levels as a number that pops up over the puzzle, then sends an
 * energy burst toward the level meter. SetScore adds to a target total. Update drives two phases:
 * while animOn is set, the number grows in and holds. Then animTime falls back, either
 * cross-fading to a higher total that arrived meanwhile or, if none, firing the message effect and
 * the particle burst. Draw renders the burst and the numbers and records drawPos, which Update
 * uses for particle and burst positions. The shared font must be created by the static LoadContent
 * before SetScore runs.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine;
using FloodedRenderEngine.SceneItems;

namespace TKara
{
    public class ScoreRecievedTexts : DrawableGameComponent
    {
        /// <summary>
        /// Running total gained since the display last went idle; SetScore adds to it, and it can
        /// run ahead of drawnScore while an animation is under way.
        /// </summary>
        private int wantedScore;
        /// <summary>
        /// Total shown as the main number; it jumps to wantedScore whenever a new pop starts.
        /// </summary>
        private int drawnScore;
        /// <summary>
        /// Higher total that cross-fades in while the main number fades out; it is drawn only when
        /// above drawnScore.
        /// </summary>
        private int drawnNextScore;
        private String drawnScoreString;
        private String drawnNextScoreString;

        /// <summary>
        /// Main number's progress from 0 to 1, scaling its alpha and size; 0 with no pending total
        /// means idle.
        /// </summary>
        private float animTime;
        /// <summary>
        /// Progress of the incoming number, set to 1 - animTime during the cross-fade.
        /// </summary>
        private float animNextTime;
        /// <summary>
        /// Hold time at full size before the fade-out; 0 until the first pop ends, then rearmed to
        /// 0.2 s each time the grow phase ends.
        /// </summary>
        private float waitTime;
        private bool animOn;

        private Vector2 origin;
        
        private Color drawColor;
        private float scale;
        private SpriteBatch spriteBatch;

        private Color meterLighterColor = new Color(234, 161, 2);
        private Color meterDarkerColor = new Color(165, 113, 1);

        /// <summary>
        /// Shared by every instance: created by the static LoadContent and released by any
        /// instance's UnloadContent, after which Draw skips the text.
        /// </summary>
        private static NrFont nrFont;

        protected ParticleEffect explodeParticleEffect;

        public ScoreRecievedTexts(Game game) : base(game)
        {
        }

        public override void Initialize()
        {
            drawnScore = 0;
            wantedScore = 0;

            animOn = false;
            animTime = 0f;
            animNextTime = 0f;
            
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // A private copy of the scene's "ExplosionEnergy" template plays a single loop and
            // starts stopped, so it only fires when Update calls Play.
            explodeParticleEffect = new ParticleEffect();
            ((ParticleEffect)SceneManager.ActiveScene.GetTemplateItem("ExplosionEnergy")).CopyValuesTo(explodeParticleEffect);
            explodeParticleEffect.Layer = 1;
            explodeParticleEffect.LoopMax = 1;
            explodeParticleEffect.Stop();

            
            // The first red, green and blue keys of the first particle type take the darker meter
            // color in 0..1 components, e.g. (165, 113, 1) becomes about (0.65, 0.44, 0.004).
            Vector3 darker = meterDarkerColor.ToVector3();

            explodeParticleEffect.Emitter.ParticleTypes[0].RedTint.Values[0] = new Vector2(0, darker.X);
            explodeParticleEffect.Emitter.ParticleTypes[0].GreenTint.Values[0] = new Vector2(0, darker.Y);
            explodeParticleEffect.Emitter.ParticleTypes[0].BlueTint.Values[0] = new Vector2(0, darker.Z);
        }
        protected override void UnloadContent()
        {
            nrFont.UnloadContent();
            nrFont = null;
        }


        public static void LoadContent(ContentManager contentManager)
        {
            nrFont = new NrFont("Score", 52, 90, -4);
        }


        public void SetScore(int score)
        {
            // When the display is idle the total restarts at 0, so the number shows the gain of
            // the current burst, not the level score.
            if (animTime == 0 && animOn == false)
            {
                wantedScore = 0;
            }
            wantedScore += score;
            // With animTime at 0 the pop starts at once; otherwise only wantedScore grows and
            // Update shows the difference after the current fade, e.g. 50 then 30 during a pop
            // shows 50 and then cross-fades to 80.
            if (animTime == 0)
            {
                animNextTime = 0;
                animOn = true;
                drawnScore = wantedScore;
                drawnScoreString = string.Format("{0}", drawnScore);

                // The origin is half the string's width in tiles, so a three-digit total is
                // centered at 1.5 tile widths from its left edge.
                origin = new Vector2(nrFont.tileWidth * drawnScoreString.Length * 0.5f, nrFont.tileHeight * 0.5f);
            }
        }

        public override void Update(GameTime gameTime)
        {
            
            // Outside CollectScore levels the component neither animates nor draws.
            if (GameSettings.winCondition != WinConditions.CollectScore)
                return;
            Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        private float timeTilNextParticle;
        private Vector2 drawPos;
        
        public void Update(float elapsedTime)
        {
            if (animOn)
            {
                animNextTime = 0f;
                if (drawnScore < wantedScore)
                {
                    // The grow takes a third of a second, from 0 to 1 at 3 per second, when a
                    // higher total is already waiting; otherwise it takes half a second.
                    animTime = Math.Min(1, animTime + (elapsedTime * 3));
                }
                else
                {
                    animTime = Math.Min(1, animTime + (elapsedTime * 2));
                }
                // At full size the hold counts down, but it is cut to 0 as soon as a higher total
                // is waiting.
                if (waitTime > 0 && animTime == 1)
                {
                    if (drawnScore < wantedScore)
                        waitTime = 0;
                    else
                        waitTime = Math.Max(0, waitTime - elapsedTime);
                }

                // Particles emit every 0.1 s at the last drawn position, and a long frame makes up
                // the overshoot: a counter at -0.25 creates 2 particles, and any overshoot below
                // 0.2 creates 1.
                timeTilNextParticle -= elapsedTime;
                if (timeTilNextParticle <= 0)
                {
                    float particlesFreq = 0.1f;
                    int NrToCreate = (int)Math.Max(1, Math.Abs(timeTilNextParticle) / particlesFreq);
                    ParticleSystem ps = SceneManager.ParticleEffectManager.GetParticleSystem((int)Particles.BlockExpTwo);

                    for (int i = 0; i < NrToCreate; i++)
                    {
                        ps.AddParticle(new Vector3(drawPos, 0), Vector3.Zero, 1, meterDarkerColor);
                    }
                    timeTilNextParticle = particlesFreq;
                }

                // The grow phase ends on the first frame the hold is 0, and the hold is rearmed to
                // 0.2 s for the next pop.
                if (waitTime == 0)
                {
                    animOn = false;
                    waitTime = 0.2f;
                }
            }
            else if (animTime > 0)
            {
                // With a higher total waiting, the incoming number is refreshed if the total
                // changed. It fades in as the main one fades out at 2 per second.
                if (drawnScore < wantedScore)
                {
                    if (drawnNextScore != wantedScore)
                    {
                        drawnNextScore = wantedScore;
                        drawnNextScoreString = string.Format("{0}", drawnNextScore);
                    }
                    animTime = Math.Max(0, animTime - (elapsedTime * 2));
                    animNextTime = 1 - animTime;
                }
                else
                {
                    // With no higher total, the burst fires once, because animTime is set to 0
                    // right after.
                    if (animTime > 0)
                    {
                        Vector2 textPosition = drawPos;

                        TeakGame.messageEffects.AddParticle(textPosition * GameSettings.Global.Scale, MessageEffectType.ScoreToMeter, drawnScore);
                        
                        explodeParticleEffect.Life = 20;
                        
                        // The meter position is in screen pixels, so it is divided by the global
                        // scale and the gameplay transition offsets are removed to match the
                        // unscaled coordinates of drawPos.
                        Vector2 energyBar = new Vector2(UISystem.level1Position[0].X / GameSettings.Global.Scale - GameplayScreen.transitionXOffset, UISystem.level1Position[0].Y / GameSettings.Global.Scale - GameplayScreen.transitionYOffset);
                        // The attractor pulls the burst toward the meter; the next line sizes
                        // particle life from the distance, e.g. 400 units gives 20.
                        explodeParticleEffect.Emitter.AttractorPosition = energyBar;
                       
                        // controling the speed
                        explodeParticleEffect.Emitter.ParticleTypes[0].Life.Values[0] = new Vector2(0, (int)(Vector2.Distance(textPosition, energyBar) * 0.05f));
                        explodeParticleEffect.Emitter.AttractorForce = 20f;

                        explodeParticleEffect.Position = textPosition;

                        explodeParticleEffect.Play();

                        animTime = 0;
                    }
                }

                // play the explotion and then see if we should move up
                if (animTime == 0 && drawnScore < wantedScore)
                {
                    // A total that grew during the fade starts a new grow phase already at full
                    // size instead of ramping from 0.
                    animTime = 1;
                    animNextTime = 0;
                    animOn = true;
                    drawnScore = wantedScore;
                    drawnScoreString = string.Format("{0}", drawnScore);

                    origin = new Vector2(nrFont.tileWidth * drawnScoreString.Length * 0.5f, nrFont.tileHeight * 0.5f);
                }


            }

            // The burst keeps updating in every branch, including idle, so a fired burst finishes
            // its flight.
            explodeParticleEffect.Update(elapsedTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (GameSettings.winCondition != WinConditions.CollectScore)
                return;

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Matrix matrix = TeakGame.screenManager.CameraMain.GetMatrix(Vector3.One);
            // Additive blending with the main camera matrix puts the burst in the gameplay
            // camera's space; the numbers follow in their own batch without a matrix.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise, null, matrix);
            explodeParticleEffect.Draw(elapsedTime, spriteBatch);
            spriteBatch.End();

            Draw(spriteBatch);
        }
        /// <summary>
        /// Opens and closes its own batch, so the caller must not have begun the passed batch.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (nrFont == null) return;
            // Nothing is drawn when idle: the main number has faded out and no higher total is
            // waiting.
            if (animTime == 0 && wantedScore <= drawnScore) return;
            if (drawnScoreString == null) return;


            spriteBatch.Begin();

            // The grid's horizontal center, a quarter of the way down, in unscaled units; Update
            // reads it for particle and burst positions, so it stays at zero until the first draw.
            drawPos = new Vector2(GameSettings.PuzzlePosition.X + GameSettings.tileSize.X * GameSettings.nrOfBlocks.X * 0.5f, GameSettings.PuzzlePosition.Y + GameSettings.tileSize.Y * GameSettings.nrOfBlocks.Y * 0.25f);
            Vector2 Position = drawPos * GameSettings.Global.Scale;
            
            //1
            drawColor = meterLighterColor * animTime;
            // During the grow phase the size rises from 0.8 to 1.0 of the base size with animTime;
            // during the fade it stays at 1.0 while only the alpha drops.
            if (animOn)
            {
                scale = (0.8f + animTime * 0.2f) * GameSettings.Global.Scale * 0.7f;
            }
            else
            {
                scale = (1) * GameSettings.Global.Scale * 0.7f;
            }
            nrFont.DrawText(spriteBatch, drawnScoreString, Position, origin, drawColor, scale);

            if (wantedScore > drawnScore)
            {
                if (animNextTime > 0 && drawnNextScore > drawnScore)
                {
                    //2
                    Vector2 Position2 = drawPos * GameSettings.Global.Scale;
                    // The incoming number is fully opaque by half its progress and shrinks from
                    // 1.6 to 1.0 of the base size, so it appears to drop into place.
                    drawColor = meterLighterColor * Math.Min(1, animNextTime*2);
                    scale = (1.6f - animNextTime * 0.6f) * GameSettings.Global.Scale * 0.7f;
                    if (drawnNextScoreString != null)
                    {
                        // This local origin centers the incoming number by its own length and
                        // hides the field of the same name.
                        Vector2 origin = new Vector2(nrFont.tileWidth * drawnNextScoreString.Length * 0.5f, nrFont.tileHeight * 0.5f);

                        nrFont.DrawText(spriteBatch, drawnNextScoreString, Position2, origin, drawColor, scale);
                    }
                }
            }
            spriteBatch.End();
        }
    }
}
