/*
 * Plays an animated splash. A black backdrop fades in over the lower half of the screen. The logo
 * then drops from above while its mirror image rises from below, until the two meet at the centre
 * line. A sound, two smoke particle effects and a short shake mark the landing. Update moves a set
 * of timers through three phases chosen by the on and wantOut flags, and Draw only reads those
 * timers, so all timing lives in Update. A tap or Back skips to the fast fade-out, after which the
 * screen adds IntroScreen and exits.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine.Helpers;
#endregion

namespace TKara
{
    class LogoScreen : GameScreen, IDisposable
    {
        #region Fields

        /// <summary>
        /// Content manager owned by this screen alone, so its textures can be unloaded without
        /// touching other screens; null once unloaded.
        /// </summary>
        ContentManager content;
        Texture2D minetixLogoTexture;
        Texture2D minetixLogoMirrorTexture;
        Texture2D blackFadeTexture;

        /// <summary>
        /// Drop progress of the logo pair, 0 to 1 at 1 per second. Draw raises it to the fourth
        /// power, so the motion starts slowly and is fastest at landing.
        /// </summary>
        float minetixLogoTime = 0;
        /// <summary>
        /// Opacity of the black backdrop. It rises first, and in both fade-out phases it only
        /// starts falling once the logos are fully transparent.
        /// </summary>
        float minetixAlphaTime = 0;
        /// <summary>
        /// Opacity of both logo textures. It starts fully opaque and only the two fade-out phases
        /// lower it.
        /// </summary>
        float minetixLogoAlphaTime = 1;
        /// <summary>
        /// Countdown in seconds after landing. Draw shakes hard while it is above 0.3, i.e. the
        /// first 0.1 s, and lightly until it reaches 0, when the intro phase ends.
        /// </summary>
        float shakeTime = .4f;

        /// <summary>
        /// Guards the smoke spawn so it happens once.
        /// </summary>
        bool logoBooom = false;
        /// <summary>
        /// Guards the landing sound so it plays once.
        /// </summary>
        bool logoSFXBoom = false;
        /// <summary>
        /// Fast fade-out phase. It is set by input or at the end of the slow fade and is never
        /// cleared.
        /// </summary>
        bool wantOut = false;
        /// <summary>
        /// True during fade-in, drop and shake. It is cleared when shakeTime runs out, which starts
        /// the slow fade.
        /// </summary>
        bool on = true;

        #endregion

        #region Initialization


        public LogoScreen()
        {
            TransitionOnTime = 1f;
            TransitionOffTime = 0.4f;

            IsPopup = true;

            // Repeats the field initializer values.
            minetixLogoTime = 0f;
            minetixAlphaTime = 0f;
            minetixLogoAlphaTime = 1f;
            shakeTime = 0.4f;
            logoBooom = false;
            logoSFXBoom = false;
            wantOut = false;
            on = true;
            EnabledGestures = GestureType.Tap;
        }

        public override void LoadContent()
        {
            // The two smoke effects are registered under the same ids that Update spawns and
            // UnloadContent unregisters.
            content = new ThreadSafeContentManager(ScreenManager.Game.Services, "Content");
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleEffect((int)ParticleEffectName.introSmokeLeft, ParticleEffectType.introSmokeLeft.ToString(),1);
            FloodedRenderEngine.SceneManager.ParticleEffectManager.RegisterParticleEffect((int)ParticleEffectName.introSmokeRight, ParticleEffectType.introSmokeRight.ToString(),1);
            minetixLogoTexture = content.Load<Texture2D>("Textures/Menu/Minetix_Logo");
            minetixLogoMirrorTexture = content.Load<Texture2D>("Textures/Menu/Minetix_Logo_Mirror");
            blackFadeTexture = content.Load<Texture2D>("Textures/Menu/Black_fade");
            base.LoadContent();
        }

        /// <summary>
        /// Calling it again does nothing because content is set to null.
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

        /// <summary>
        /// Clears the texture references and unregisters both smoke effects before unloading the
        /// content manager, then runs three full garbage collections.
        /// </summary>
        public override void UnloadContent()
        {
            minetixLogoTexture = null;
            minetixLogoMirrorTexture = null;
            blackFadeTexture = null;
            FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleEffect((int)ParticleEffectName.introSmokeLeft);
            FloodedRenderEngine.SceneManager.ParticleEffectManager.UnregisterParticleEffect((int)ParticleEffectName.introSmokeRight);


            if (content != null)
            {
                content.Unload();
                content = null;
            }

            for (int i = 0; i < 3; i++)
                GC.Collect();

            base.UnloadContent();

        }

        #endregion

        #region Update

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Fast fade-out. Logo opacity falls at 3 per second, about 0.33 s from 1 to 0, then
            // the backdrop falls at 1 per second. IntroScreen is loaded only when both reach zero,
            // and the IsExiting check keeps it from being added again on later frames.
            if (wantOut)
            {
                if (minetixLogoAlphaTime > 0f)
                    minetixLogoAlphaTime = Math.Max(minetixLogoAlphaTime - elapsedTime * 3.0f, 0f);

                if (minetixLogoAlphaTime <= 0)
                {
                    minetixLogoAlphaTime = 0f;
                    if (minetixAlphaTime > 0f)
                        minetixAlphaTime = Math.Max(minetixAlphaTime - elapsedTime, 0f);
                    else
                    {
                        minetixAlphaTime = 0f;
                        if (!IsExiting)
                            LoadIntroScreen();
                    }
                }
            }
            else if (on)
            {
                // Intro step 1: the backdrop fades in over 1 s. Nothing else advances until it is
                // fully opaque.
                if (minetixAlphaTime < 1)
                    minetixAlphaTime = Math.Min(minetixAlphaTime + elapsedTime, 1f);
                else
                {
                    minetixAlphaTime = 1f;

                    // Intro step 2: the logo drop takes 1 s. Step 3 starts on the frame
                    // minetixLogoTime reaches 1.
                    if (minetixLogoTime < 1)
                        minetixLogoTime = Math.Min(minetixLogoTime + elapsedTime * 1f, 1f);
                    else
                    {
                        // Intro step 3: shake countdown. Once shakeTime is no longer positive, on
                        // is cleared and the slow fade runs from the next frame.
                        if (shakeTime > 0f)
                            shakeTime -= elapsedTime;
                        else
                        {
                            if (shakeTime < 2)
                            {
                                on = false;
                                shakeTime = 0f;
                            }
                        }


                        // The sound plays once, on the first frame the drop is complete.
                        if (minetixLogoTime >= 1 && !logoSFXBoom)
                        {
                            minetixLogoTime = 1;
                            logoSFXBoom = true;
                            SharedClasses.AudioManagerBase.PlayCue(SoundType.SFX, SoundName.rocket_explode);
                        }
                    }

                    // Smoke spawns once, slightly before landing (progress above 0.98), at the
                    // logo's left and right edges. X is the screen centre minus or plus half the
                    // scaled logo width. Y is the screen centre lowered by offsetY, which is
                    // Draw's 18-texel Size_Diff also multiplied by Scale. Both coordinates are
                    // divided by ZoomFullHD before they reach the particle system.
                    if (minetixLogoTime > 0.98 && !logoBooom)
                    {
                        float offsetY = GameSettings.Global.screenResolution.Y * 0.5f / blackFadeTexture.Height * GameSettings.Global.Scale * 18 / GameSettings.Global.ZoomFullHD;
                        FloodedRenderEngine.SceneManager.ParticleEffectManager.SpawnEffect((int)ParticleEffectName.introSmokeLeft, new Vector2((GameSettings.Global.screenResolution.X - minetixLogoTexture.Width * GameSettings.Global.Scale) * 0.5f / GameSettings.Global.ZoomFullHD, GameSettings.Global.screenResolution.Y * 0.5f / GameSettings.Global.ZoomFullHD + offsetY), Color.Gray);
                        FloodedRenderEngine.SceneManager.ParticleEffectManager.SpawnEffect((int)ParticleEffectName.introSmokeRight, new Vector2((GameSettings.Global.screenResolution.X + minetixLogoTexture.Width * GameSettings.Global.Scale) * 0.5f / GameSettings.Global.ZoomFullHD, GameSettings.Global.screenResolution.Y * 0.5f / GameSettings.Global.ZoomFullHD + offsetY), Color.Gray);
                        logoBooom = true;
                    }
                }
                
            }
            else if (!on)
            {
                // Slow fade. Logo opacity falls at 0.3 per second, about 3.3 s from 1 to 0. When
                // it reaches 0, wantOut is set and the fast branch finishes fading the backdrop.
                if (minetixLogoAlphaTime > 0f)
                    minetixLogoAlphaTime = Math.Max(minetixLogoAlphaTime - elapsedTime * 0.3f, 0f);

                if (minetixLogoAlphaTime <= 0)
                {
                    minetixLogoAlphaTime = 0f;
                    if (minetixAlphaTime > 0f)
                        minetixAlphaTime = Math.Max(minetixAlphaTime - elapsedTime, 0f);
                    else
                        minetixAlphaTime = 0f;

                    wantOut = true;
                }
            }

            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        #endregion

        #region Handle Input
        /// <summary>
        /// A new click or a Back press before fade-out jumps straight to the fast fade. Input
        /// reaches the base class only until then.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (!wantOut)
            {
                if (input.NewClick)
                {
                    wantOut = true;
                }
                base.HandleInput(input);
            }
            if (input.IsNewButtonPress(Buttons.Back) && !wantOut)
            {
                wantOut = true;
            }
        }
        #endregion

        #region Draw
        public override void Draw(float elapsedTime)
        {
            // Example: at progress 0.5, newScale is 0.0625, so each logo sits (1 - 0.0625) * 800 =
            // 750 pixels (times Scale) from the centre line. The logo is above the line and the
            // mirror below it; at 1 they meet.
            float newScale = (float)Math.Pow(minetixLogoTime, 4);

            float shakeOffset = 0;
            // The hard shake pushes 10 to 16 pixels (scaled) down. The light shake ranges from 2
            // up to 4 down. There is no shake before landing.
            if (minetixLogoTime >= 1 && shakeTime > .3f)
                shakeOffset = RandomMath.RandomBetween(10f * GameSettings.Global.Scale, 16 * GameSettings.Global.Scale);
            else if (minetixLogoTime >= 1 && shakeTime > 0f)
                shakeOffset = RandomMath.RandomBetween(-2f * GameSettings.Global.Scale, 4 * GameSettings.Global.Scale);

            this.ScreenManager.SpriteBatch.Begin();
            // Stretches the fade texture to full screen width and half screen height. With its
            // top-centre origin at the screen centre, it covers the lower half. Size_Diff is 18
            // texels of that texture after the vertical stretch, and it lowers both logos equally.
            Vector2 Offbackgr = new Vector2((float)GameSettings.Global.screenResolution.X / blackFadeTexture.Width, GameSettings.Global.screenResolution.Y * .5f / blackFadeTexture.Height);
            float Size_Diff = Offbackgr.Y * 18;
            // Mirror image: its top-centre origin makes it hang below the line. It is nudged 5
            // left and 10 up (scaled), and lowered by the remaining drop distance. The backdrop is
            // drawn after it, so it lies on top.
            Vector2 pos = new Vector2(-5 * GameSettings.Global.Scale + GameSettings.Global.screenResolution.X * 0.5f,
                        -10 * GameSettings.Global.Scale + Size_Diff + (int)shakeOffset + GameSettings.Global.screenResolution.Y * 0.5f +
                        (1 - newScale) * 800 * GameSettings.Global.Scale);
            screenManager.SpriteBatch.Draw(minetixLogoMirrorTexture, pos,
                null,
                new Color(255, 255, 255) * minetixLogoAlphaTime,
                0.0f,
                new Vector2(minetixLogoMirrorTexture.Width * 0.5f, 0),
                GameSettings.Global.Scale, SpriteEffects.None, 0);

            screenManager.SpriteBatch.Draw(blackFadeTexture, new Vector2(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y) * 0.5f + new Vector2(0f, shakeOffset), null,
                new Color(255, 255, 255) * Math.Max(Math.Min(minetixAlphaTime, 1f), 0f), 0.0f,
                new Vector2(blackFadeTexture.Width * 0.5f, 0f), Offbackgr, SpriteEffects.None, 0);

            // Main logo: its bottom-centre origin makes it stand on the line, raised by the
            // remaining drop distance. The shake is truncated to whole pixels for both logos,
            // while the backdrop uses it unrounded.
            pos = new Vector2(GameSettings.Global.screenResolution.X * 0.5f,
                        Size_Diff + (int)shakeOffset + GameSettings.Global.screenResolution.Y * 0.5f -
                        (1 - newScale) * 800 * GameSettings.Global.Scale);

            screenManager.SpriteBatch.Draw(minetixLogoTexture, pos,
                null,
                new Color(255, 255, 255) * minetixLogoAlphaTime,
                0.0f,
                new Vector2(minetixLogoTexture.Width * 0.5f, minetixLogoTexture.Height),
                new Vector2(GameSettings.Global.Scale), SpriteEffects.None, 0);
            this.ScreenManager.SpriteBatch.End();
            
            // Particles are drawn in their own pass after End and only once loaded. The flag tells
            // the screen manager they were drawn this frame.
            if (this.ScreenManager.ParticlesLoaded)
            {
                FloodedRenderEngine.SceneManager.ParticleEffectManager.Draw(this.ScreenManager.SpriteBatch, BlendState.AlphaBlend,(this.ScreenManager.CameraMain));
                this.ScreenManager.ParticlesHasBeenDrawn = true;
            }
        }
        #endregion

        /// <summary>
        /// IntroScreen is added before exiting, so the next screen is already on the stack when
        /// this one starts transitioning off.
        /// </summary>
        private void LoadIntroScreen()
        {
            ScreenManager.AddScreen(new IntroScreen());

            ExitScreen();
        }
    }
}
