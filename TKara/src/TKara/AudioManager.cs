using System;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using SharedClasses;

namespace TKara
{
	/// <summary>
	/// The game's sound bank: one SoundEffect per SoundName, loaded from "Audio/SFX/&lt;name&gt;".
	/// Playback goes through AudioManagerBase's static methods.
	/// </summary>
	public class AudioManager : AudioManagerBase
	{
		private const string sfxFolder = "Audio/SFX/";

		private AudioManager(String settingsFile, ContentManager content)
			: base(settingsFile, content)
		{
			foreach (SoundName soundName in Enum.GetValues(typeof(SoundName)))
			{
				try
				{
					soundEffects[(int)soundName] = content.Load<SoundEffect>(sfxFolder + soundName.ToString());
				}
				catch (NoAudioHardwareException)
				{
					// Without a sound device the game runs silent: a name with no effect is skipped
					// by every Play/GetCue call.
					break;
				}
			}
		}

		/// <summary>
		/// Creates the single audio manager. The settings file names the old XACT project and is
		/// only passed on.
		/// </summary>
		public static void Initialize(String settingsFile, ContentManager content)
		{
			if (audioManager != null)
				audioManager.Dispose();

			audioManager = new AudioManager(settingsFile, content);
		}
	}
}
