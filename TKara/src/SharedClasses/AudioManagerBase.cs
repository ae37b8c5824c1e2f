using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace SharedClasses
{
    /// <summary>
    /// Holds the loaded sound effects and a static list of live cues. All playback goes through the
    /// static audioManager, so every static method quietly does nothing or returns null until a
    /// subclass assigns it.
    /// </summary>
    public abstract class AudioManagerBase : IDisposable
    {

        /// <summary>
        /// Instance of a AudioManager. (Singleton)
        /// </summary>
        protected static AudioManagerBase audioManager = null;

        /// <summary>
        /// The listener of our sounds.. usually the camera
        /// </summary>
        protected static AudioListener listener = new AudioListener();

        /// <summary>
        /// The emitter used to position our 3D sounds
        /// </summary>
        protected static AudioEmitter emitter = new AudioEmitter();

        /// <summary>
        /// contains the in-game loaded soundeffects lookup dictionary.. to reference using enums included in a specific bank
        /// </summary>
        protected Dictionary<int, SoundEffect> soundEffects;

        public static AudioListener Listener
        {
            set { listener = value; }
            get { return listener; }
        }

        /// <summary>
        /// Every cue handed out or played is tracked here so Update can dispose finished ones and
        /// setVolumes and setSlidePitch can reach the ones still live.
        /// </summary>
        static List<Cue3D> activeCues = new List<Cue3D>();

        /// <summary>
        /// Our default constructor of the AudioManager.
        /// <param name="settingsFile">name of the setting file to load</param>
        /// <param name="content">the content manager for our game</param>
        /// </summary>
        protected AudioManagerBase(String settingsFile, ContentManager content)
        {
            // The settingsFile and content arguments are not used here. Subclasses are expected to
            // fill soundEffects, keyed by the int value of SoundName.
            soundEffects = new Dictionary<int, SoundEffect>();
        }

        /// <summary>
        /// Set volumes for our game. Used when settings change
        /// </summary>
        public static void setVolumes()
        {
            // Resetting MainVolume keeps each cue's own Volume factor, so a cue at 0.5 with
            // sfxVolume 0.8 ends up at 0.4.
            foreach (Cue3D activeCue in activeCues)
            {
                activeCue.Cue.MainVolume = GameSettings.Global.sfxVolume;
            }

			// MediaPlayer calls can throw on some device states. Errors are swallowed so that a
			// settings change never crashes the game.
			try
			{
            // Music is only touched when the player is not using custom music and the game owns
            // playback. Otherwise it would override music the user chose.
            if (!GameSettings.Global.CustomMusic && MediaPlayer.State != MediaState.Stopped && MediaPlayer.GameHasControl)
            {
                MediaPlayer.Volume = GameSettings.Global.musicVolume;
                // A volume of zero pauses the music rather than leaving it playing silently, and
                // any later non-zero volume resumes it.
                if (GameSettings.Global.musicVolume==0)
                {
                    if (MediaPlayer.State == MediaState.Playing)
                        MediaPlayer.Pause();
                }
                else if (MediaPlayer.State == MediaState.Paused)
                    MediaPlayer.Resume();
            }
			}
			catch
			{
			}
        }

        /// <summary>
        /// Used for slo-mo effects. Sets the pitch of all active sounds (most will be engine & weapons)
        /// </summary>
        public static void setSlidePitch(float SpeedOfSound)
        {
            // This applies only to cues already tracked. Sounds started through PlayCue are never
            // added to the list, so they keep their normal pitch.
            foreach (Cue3D activeCue in activeCues)
            {
                activeCue.Cue.Pitch = SpeedOfSound;
            }
        }

        public static void UnregisterAudioBank(SoundType soundType)
        {
        }

        public static void RegisterAudioBank(SoundType soundType)
        {
        }

        /// <summary>
        /// Get a pre-prepared (not played yet) cue to possibly change pitch, pan etc.
        /// Must call .Play() to. Stop sound from looping if isLooped = true with .Stop()
        /// Call .Dispose() when finished to remove as .Stop() will keep an instance active
        /// to allow other object to stop the sound from playing (ie shield, you hit.. press stop)
        /// </summary>
        public static Cue GetCue(SoundType soundType, SoundName cueName)
        {
            return GetCue(soundType, cueName, false);
        }

        /// <summary>
        /// Get a pre-prepared (not played yet) cue to possibly change pitch, pan etc.
        /// Must call .Play() to. Stop sound from looping if isLooped = true with .Stop()
        /// Call .Dispose() when finished to remove as .Stop() will keep an instance active
        /// to allow other object to stop the sound from playing (ie shield, you hit.. press stop)
        /// </summary>
        public static Cue GetCue(SoundType soundType, SoundName cueName, bool isLooped)
        {
            return GetCue(soundType, cueName, isLooped, false);
        }

        /// <summary>
        /// Get a pre-prepared (not played yet) cue to possibly change pitch, pan etc.
        /// Must call .Play() to. Stop sound from looping if isLooped = true with .Stop()
        /// and .KeepAlive = false with .Dispose() when finished to remove as .Stop() will keep an instance active
        /// to allow other object to stop the sound from playing (ie shield, you hit.. press stop)
        /// </summary>
        /// <param name="_keepAlive">Controls if the sound remains active so it can be stopped from playing.(ie engines, when shields are hit sound is stopped from playing which is not possible unless .KeepAlive = true)</param>
        public static Cue GetCue(SoundType soundType, SoundName cueName, bool isLooped, bool _keepAlive)
        {
            // Returns null when no manager exists or the name has no loaded effect, so callers
            // must null-check before calling Play.
            if (audioManager == null)
                return null;

            if (!audioManager.soundEffects.ContainsKey((int)cueName))
                return null;

            Cue3D cue3D = new Cue3D();

            SoundEffectInstance sound = audioManager.soundEffects[(int)cueName].CreateInstance();
            sound.IsLooped = isLooped;
            // With _keepAlive set, Update keeps the cue in the list after it stops, so it can be
            // stopped or replayed later. The caller must Dispose it, or it stays in the list for
            // good.
            cue3D.Cue.SetInstance(sound, _keepAlive);

            activeCues.Add(cue3D);

            return cue3D.Cue;
        }

        /// <summary>
        /// Play a sound without further modifying it. Used for simple sounds (UI.. click)
        /// </summary>
        public static void PlayCue(SoundType soundType, SoundName cueName)
        {
            // This always passes SoundType.SFX, whatever soundType the caller gave.
            PlayCue(SoundType.SFX, cueName, 1);
        }

        /// <summary>
        /// Play a sound without further modifying it. Used for simple sounds (UI.. click)
        /// </summary>
        public static void PlayCue(SoundType soundType, SoundName cueName, float volume)
        {
            // Fire-and-forget: no instance is tracked, so these sounds cannot be stopped,
            // repitched or revolumed later.
            if (GameSettings.Global.sfxVolume == 0)
                return;

            if (audioManager == null)
                return;

            if (!audioManager.soundEffects.ContainsKey((int)cueName))
                return;

            try
            {
                // The effective volume is sfxVolume times volume; for example 0.8 × 0.5 plays at
                // 0.4. Failures to play are swallowed.
                audioManager.soundEffects[(int)cueName].Play(GameSettings.Global.sfxVolume * volume, 0.0f, 0.0f);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Special 3D PlayCue that Applys x, y, z to the audio emitter
        /// </summary>
        public static Cue Play3DCue(SoundType soundType, SoundName cueName, Vector3 position, Vector3 velocity)
        {
            // Unlike GetCue, nothing here checks for a null manager or a missing key. An unloaded
            // name throws here.
            Cue3D cue3D = new Cue3D();

            cue3D.Cue.SetInstance(audioManager.soundEffects[(int)cueName].CreateInstance());
            cue3D.Cue.MainVolume = GameSettings.Global.sfxVolume;
            cue3D.Position = position;
            cue3D.Velocity = velocity;

            // 3D positioning is applied before Play so the first audible frame is already panned.
            // Is3D stays false, so Update never moves this cue again.
            Apply3D(cue3D);

            cue3D.Cue.Play();

            activeCues.Add(cue3D);

            return cue3D.Cue;
        }

        /// <summary>
        /// Auto-disposes of finished sounds and applies 3D movement to sounds
        /// with 3D volume etc.
        /// </summary>
        public static void Update(float elapsedTime)
        {
            // The index only advances when an item is kept, because RemoveAt shifts the next item
            // into slot i.
            for (int i = 0; i < activeCues.Count; )
            {
                Cue3D cue3D = activeCues[i];
                if (cue3D.Cue.IsStopped)
                {
                    // Stopped keep-alive cues stay listed so their owner can still call Stop or
                    // Play on them.
                    if (cue3D.Cue.KeepAlive)
                    {
                        i++;
                        continue;
                    }

                    cue3D.Cue.Dispose();
                    activeCues.RemoveAt(i);
                }
                else
                {
                    if (cue3D.Is3D)
                        Apply3D(cue3D);
                    i++;
                }
            }
        }

        #region IDisposable Members

        bool _isDisposed = false;

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeat calls do nothing. Only the loaded effects are released; live cues in the
            // static list are left alone.
            if (!_isDisposed)
            {
                foreach (SoundEffect soundEffect in soundEffects.Values)
                    if (soundEffect != null && !soundEffect.IsDisposed)
                        soundEffect.Dispose();
                soundEffects.Clear();
                _isDisposed = true;
            }
        }

        #endregion

        class Cue3D
        {
            public Cue Cue;
            /// <summary>
            /// .Position of our emitter
            /// </summary>
            public Vector3 Position;
            /// <summary>
            /// .Velocity of our emitter
            /// </summary>
            public Vector3 Velocity;
            public bool Is3D;

            public Cue3D()
            {
                Is3D = false;
                Cue = new AudioManagerBase.Cue();
            }
        }

        static void Apply3D(Cue3D cue3D)
        {
            emitter.Position = cue3D.Position;
            // Forward and Up are set to zero, so positioning relies only on Position and Velocity
            // relative to the listener.
            emitter.Forward = Vector3.Zero;
            emitter.Up = Vector3.Zero;
            emitter.Velocity = cue3D.Velocity;
            cue3D.Cue.Apply3D(listener, emitter);
        }

        public class Cue
        {
            float volume = 1.0f;
            SoundEffectInstance soundEffectInstance;

            float mainVolume;

            public bool KeepAlive;

            public bool IsStopped
            {
                // A disposed instance reports as stopped, so Update drops an already-disposed cue.
                get { return soundEffectInstance.IsDisposed || soundEffectInstance.State == SoundState.Stopped; }
            }

            public float Pitch
            {
                set { soundEffectInstance.Pitch = value; }
            }

            public float Pan
            {
                set { soundEffectInstance.Pan = value; }
            }

            public float MainVolume
            {
                set
                {
                    mainVolume = value;
                    soundEffectInstance.Volume = volume * mainVolume;
                }
            }

            public float Volume
            {
                get { return volume; }
                set
                {
                    volume = value;
                    soundEffectInstance.Volume = volume * mainVolume;
                }
            }

            public void SetInstance(SoundEffectInstance _soundEffectInstance)
            {
                SetInstance(_soundEffectInstance, false);
            }

            public void SetInstance(SoundEffectInstance _soundEffectInstance, bool _keepAlive)
            {
                // Each new instance starts at a local volume of 1, scaled by the current global
                // sfxVolume.
                volume = 1.0f;

                mainVolume = GameSettings.Global.sfxVolume;
                soundEffectInstance = _soundEffectInstance;
                soundEffectInstance.Volume = volume * mainVolume;

                KeepAlive = _keepAlive;
            }

            public void Apply3D(AudioListener listener, AudioEmitter emitter)
            {
                soundEffectInstance.Apply3D(listener, emitter);
            }

            public void Play()
            {
                // Play does nothing if the global, main or local volume is zero. A silent cue
                // never starts, so IsStopped stays true and Update disposes it unless KeepAlive is
                // set.
                if (GameSettings.Global.sfxVolume == 0)
                    return;

                if (mainVolume <= 0)
                    return;

                if (volume <= 0)
                    return;

                soundEffectInstance.Play();
            }

            public void Pause()
            {
                soundEffectInstance.Pause();
            }

            public void Stop()
            {
                if (!soundEffectInstance.IsDisposed)
                    soundEffectInstance.Stop();
            }

            public void Dispose()
            {
                if (!soundEffectInstance.IsDisposed)
                    soundEffectInstance.Dispose();

                // Clearing KeepAlive lets Update drop this cue on its next pass.
                KeepAlive = false;
            }
        }
    }
}
