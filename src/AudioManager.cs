using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;

namespace IonBall
{
	/// <summary>
	/// Manages game audio.
	/// 
	/// Music is layered, so several layers across several sets need to be taken into account, and one set may need to be replaced by another over time. Hence all the sets are kept track of here.
	/// </summary>
	public static class AudioManager
	{
		/// <summary>
		/// For ease of use. Contains all sounds loaded from sound file.
		/// </summary>
		private static Dictionary<SoundEffectType, SoundEffect> m_SoundEffects;

		/// <summary>
		/// A dictionary containing the layer sets in the game.
		/// </summary>
		private static Dictionary<SoundLayerSetType, List<SoundLayer>> m_LayerSets;

		/// <summary>
		/// The current set of layers.
		/// </summary>
		private static SoundLayerSetType m_CurrentSet;

		/// <summary>
		/// Whether the master ambient volume is muted.
		/// </summary>
		private static bool m_MasterAmbientMuted;

		/// <summary>
		/// Whether the master effects volume is muted.
		/// </summary>
		private static bool m_MasterEffectsMuted;

		/// <summary>
		/// Is the music switching layers over time?
		/// </summary>
		private static bool m_SwitchingLayers;

		/// <summary>
		/// How long we're going to spend changing layers for.
		/// </summary>
		private static double m_SwitchTime;

		/// <summary>
		/// Time we've been fading for.
		/// </summary>
		private static double m_SwitchTimer;

		/// <summary>
		/// What layer we're fading into.
		/// </summary>
		private static SoundLayerSetType m_SwitchToLayerSet;
		
		/// <summary>
		/// The master ambient volume.
		/// </summary>
		public static float MasterAmbientVolume
		{
			get { return m_MasterAmbientVolume; }
		}

		/// <summary>
		/// Whether the master ambient volume is muted.
		/// </summary>
		public static bool MasterAmbientMuted
		{
			get { return m_MasterAmbientMuted; }
		}

		/// <summary>
		/// The master effects volume.
		/// </summary>
		public static float MasterEffectsVolume
		{
			get { return m_MasterEffectsVolume; }
		}

		/// <summary>
		/// Whether the master effects volume is muted.
		/// </summary>
		public static bool MasterEffectsMuted
		{
			get { return m_MasterEffectsMuted; }
		}

		/// <summary>
		/// Sets the master volumes to be used by new layers.
		/// </summary>
		/// <param name="ambient">Ambient volume</param>
		/// <param name="effects">Sound effects volume (0-1)</param>
		internal static void SetMasterVolumes(float ambient, float effects)
		{
			// Does not touch the mute flags or the values restored on unmute, and does not push
			// the new ambient volume to layers that already exist.
			m_MasterAmbientVolume = ambient;
			m_MasterEffectsVolume = effects;
		}

		/// <summary>
		/// The Last* fields hold the volume to restore when a mute is toggled off; they start at
		/// full volume so unmuting before any mute restores 1.
		/// </summary>
		private static float m_MasterAmbientVolume = 1f;
		private static float m_LastMasterAmbientVolume = 1f;
		private static float m_MasterEffectsVolume = 1f;
		private static float m_LastMasterEffectsVolume = 1f;

		/// <summary>
		/// Toggles sound effects muting.
		/// </summary>
		internal static void MuteSoundEffects()
		{
			// Unmuting restores the saved volume; muting saves the current one first and then
			// zeroes it. Effects already playing are unaffected, because only later PlaySound
			// calls read MasterEffectsVolume.
			if (m_MasterEffectsMuted)
			{
				m_MasterEffectsVolume = m_LastMasterEffectsVolume;
			}
			else
			{
				m_LastMasterEffectsVolume = m_MasterEffectsVolume;
				m_MasterEffectsVolume = 0f;
			}

			m_MasterEffectsMuted = !m_MasterEffectsMuted;
		}

		/// <summary>
		/// Toggles music muting.
		/// </summary>
		internal static void MuteMusic()
		{
			if (m_MasterAmbientMuted)
			{
				m_MasterAmbientVolume = m_LastMasterAmbientVolume;
			}
			else
			{
				// Saved before zeroing, or unmuting would restore 0.
				m_LastMasterAmbientVolume = m_MasterAmbientVolume;
				m_MasterAmbientVolume = 0f;

				// Every layer in every set is pushed to zero, not only the current set.
				foreach (KeyValuePair<SoundLayerSetType, List<SoundLayer>> entry in m_LayerSets)
				{
					for (int i = 0; i < entry.Value.Count; i++)
					{
						// With limit false the zero is applied as given rather than scaled by the
						// layer maximum.
						entry.Value[i].SetVolume(m_MasterAmbientVolume, false);
						entry.Value[i].SetSongsMasterVolume();
					}
				}
			}

			m_MasterAmbientMuted = !m_MasterAmbientMuted;
		}

		/// <summary>
		/// Loads all sounds into memory.
		/// </summary>
		/// <param name="content"></param>
		public static void Initialise(ContentManager content)
		{
			m_SoundEffects = new Dictionary<SoundEffectType, SoundEffect>();
			List<string> names = FunctionHelper.GetNames(typeof(SoundEffectType));

			for (int i = 0; i < names.Count; i++)
			{
				// The loop index is cast to the enum, so this relies on the enum values running
				// 0..n-1 in the order GetNames returns. Each name doubles as the asset name under
				// Audio/. None is skipped, so PlaySound(SoundEffectType.None) throws
				// KeyNotFoundException.
				SoundEffectType soundEffectType = (SoundEffectType)Enum.ToObject(typeof(SoundEffectType), i);

				if (soundEffectType == SoundEffectType.None)
				{
					continue;
				}

				// Load the effect.
				m_SoundEffects.Add(soundEffectType, content.Load<SoundEffect>("Audio/" + names[i]));
			}

			// Three is only the initial capacity; further set types can still be added.
			m_LayerSets = new Dictionary<SoundLayerSetType, List<SoundLayer>>(3);
		}

		/// <summary>
		/// Plays a sound.
		/// </summary>
		/// <param name="effectType">The sound to play, as a SoundEffectType.</param>
		public static void PlaySound(SoundEffectType effectType)
		{
			// Volume is scaled by the master value, so 0.5 with a master of 0.8 plays at 0.4, and
			// a muted master plays at 0.
			m_SoundEffects[effectType].Play(1f * MasterEffectsVolume, 0f, 0f);
		}

		/// <summary>
		/// Plays a sound.
		/// </summary>
		/// <param name="effectType">The sound to play, as a SoundEffectType.</param>
		/// <param name="pitch">The new pitch.</param>
		public static void PlaySound(SoundEffectType effectType, float pitch)
		{
			PlaySound(effectType, pitch, 1f);
		}

		/// <summary>
		/// Plays a sound.
		/// </summary>
		/// <param name="effectType">The sound to play, as a SoundEffectType.</param>
		/// <param name="pitch">The new pitch.</param>
		/// <param name="volume">The new volume.</param>
		public static void PlaySound(SoundEffectType effectType, float pitch, float volume)
		{
			m_SoundEffects[effectType].Play(volume * MasterEffectsVolume, pitch, 0f);
		}

		/// <summary>
		/// Plays a sound.
		/// </summary>
		/// <param name="soundName">The sound to play, as a string.</param>
		public static void PlaySound(string soundName)
		{
			// Case-insensitive; a name that is not in the enum throws from Enum.Parse. The
			// ContainsKey check only filters out types that were never loaded, such as None.
			SoundEffectType effectType = (SoundEffectType)Enum.Parse(typeof(SoundEffectType), soundName, true);

			if (m_SoundEffects.ContainsKey(effectType))
			{
				PlaySound(effectType, 0f, 1f);
			}
		}

		/// <summary>
		/// Adds a layer to play.
		/// </summary>
		/// <param name="layer">The layer to add.</param>
		public static void AddLayerSet(SoundLayerSetType setType, SoundLayer layer)
		{
			// The list is created on first use. Adding the same layer twice is not checked, and it
			// would then be updated twice per frame.
			if (!m_LayerSets.ContainsKey(setType))
			{
				m_LayerSets[setType] = new List<SoundLayer>();
			}

			m_LayerSets[setType].Add(layer);
		}

		/// <summary>
		/// Stops all layers of a type playing.
		/// </summary>
		/// <param name="setType">The set type to stop from playing.</param>
		public static void StopLayerSetType(SoundLayerSetType setType)
		{
			if (m_LayerSets.ContainsKey(setType))
			{
				List<SoundLayer> layers = m_LayerSets[setType];

				for (int i = 0; i < layers.Count; i++)
				{
					// Only flags the layers; nothing is stopped in this method.
					layers[i].StoppingSounds = true;
				}
			}
		}

		/// <summary>
		/// Sets the volume of all SoundLayers of a given type.
		/// </summary>
		/// <param name="setType">The type to set the layer volumes of.</param>
		/// <param name="volume">The new volume.</param>
		public static void SetLayerVolume(SoundLayerSetType setType, float volume)
		{
			SetLayerVolume(setType, volume, false);
		}

		/// <summary>
		/// Sets the volume of all SoundLayers of a given type.
		/// </summary>
		/// <param name="setType">The type to set the layer volumes of.</param>
		/// <param name="volume">The new volume.</param>
		/// <param name="limit">If true, the volume will be limited so layer's maximum volume will be volume * MAX, rather than just volume</param>
		public static void SetLayerVolume(SoundLayerSetType setType, float volume, bool limit)
		{
			// An unknown set type is ignored without error.
			if (m_LayerSets.ContainsKey(setType))
			{
				List<SoundLayer> layers = m_LayerSets[setType];

				for (int i = 0; i < layers.Count; i++)
				{
					layers[i].SetVolume(volume, limit);
				}
			}
		}

		/// <summary>
		/// Switches the layers over time to the new set.
		/// </summary>
		/// <param name="newSet">The new set to switch to.</param>
		/// <param name="fadeTime">The time in seconds over which to switch.</param>
		public static void SwitchLayers(SoundLayerSetType newSet, double fadeTime)
		{
			// An unknown target set is ignored and no switch starts. Calling again mid-switch
			// restarts the timer. A fadeTime of 0 completes on the next Update with positive
			// elapsed, since x / 0 is infinity and clamps to 1.
			if (m_LayerSets.ContainsKey(newSet))
			{
				m_SwitchingLayers = true;
				m_SwitchTime = fadeTime;
				m_SwitchTimer = 0;
				m_SwitchToLayerSet = newSet;

				// The outgoing set is flagged before the fade begins.
				StopLayerSetType(m_CurrentSet);
			}
		}

		/// <summary>
		/// Plays a layer set. Use when they're all set up in the dictionary then we wish to tell them all to play.
		/// </summary>
		/// <param name="setType">The set type to activate.</param>
		public static void PlayLayerSet(SoundLayerSetType setType)
		{
			// Throws KeyNotFoundException if no layer was ever added for setType. m_CurrentSet
			// changes only after every layer is activated.
			List<SoundLayer> layers = m_LayerSets[setType];

			for (int i = 0; i < layers.Count; i++)
			{
				layers[i].Activate();
			}

			m_CurrentSet = setType;
		}

		/// <summary>
		/// Updates the layers.
		/// </summary>
		/// <param name="elapsed"></param>
		public static void Update(double elapsed)
		{
			if (m_SwitchingLayers)
			{
				m_SwitchTimer += elapsed;

				// With a fadeTime of 2 and 0.5s elapsed, scale is 0.25, so the outgoing set sits
				// at 0.75 of its limited maximum.
				double scale = Math.Min(1.0, m_SwitchTimer / m_SwitchTime);

				SetLayerVolume(m_CurrentSet, 1f - (float)scale, true);

				// The exact comparison holds because Math.Min returns exactly 1.0 once the ratio
				// reaches 1.
				if (scale == 1.0)
				{
					// This changes m_CurrentSet, so the loop below already updates the new set
					// this frame, and the old set's layers are no longer updated here.
					PlayLayerSet(m_SwitchToLayerSet);
					m_SwitchingLayers = false;
				}
			}

			// The null check lets Update run before Initialise.
			if (m_LayerSets != null && m_LayerSets.ContainsKey(m_CurrentSet))
			{
				List<SoundLayer> layers = m_LayerSets[m_CurrentSet];

				// Iterating from the end means that if a layer is removed from this list during
				// its own Update, the following layer is not skipped.
				for (int i = layers.Count - 1; i >= 0; i--)
				{
					layers[i].Update(elapsed);
				}
			}
		}

		/// <summary>
		/// Stops any playing song once the layersSet's expired, and remove the layers from that set from the layerset stack.
		/// </summary>
		/// <param name="setType">the type of set to dispose.</param>
		public static void DisposeLayerSet(SoundLayerSetType setType)
		{
			if (m_LayerSets != null && m_LayerSets.ContainsKey(setType))
			{
				List<SoundLayer> layers = m_LayerSets[setType];

				// The key stays in m_LayerSets with an empty list. MediaPlayer is only stopped
				// while the game has control of it.
				for (int i = layers.Count - 1; i >= 0; i--)
				{
					if (m_LayerSets[setType][i].UsingMediaPlayer && MediaPlayer.GameHasControl)
					{
						MediaPlayer.Stop();
					}

					m_LayerSets[setType].RemoveAt(i);
				}
			}
		}
	}
}
