using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the named sounds of a game object. Each name holds one or more clips, one of which is
/// picked at random when the sound plays. A sound can be delayed, and can be shaped by the sound
/// effect modifiers fetched with GetSoundEffectModifier and named in PlaySound's type arguments.
/// </summary>
public class SoundEmitter : MonoBehaviourBase
{
	/// <summary>
	/// The clips and base volume of one named sound.
	/// </summary>
	[Serializable]
	public class NamedSound
	{
		public string Name;
		public AudioClip[] Clips;
		public float Volume = 1f;
	}

	/// <summary>
	/// A setting applied to the audio source for one play of a sound.
	/// </summary>
	public abstract class SoundEffectModifier
	{
		internal abstract void Apply(SoundEmitter emitter, AudioSource source);

		internal SoundEffectModifier Copy() => (SoundEffectModifier)MemberwiseClone();
	}

	/// <summary>
	/// Muffles the sound: frequencies above CutOff (Hz) are damped, with the given resonance.
	/// </summary>
	public class LowPassSoundEffectModifier : SoundEffectModifier
	{
		public float CutOff = 22000f;
		public float Resonance = 1f;

		internal override void Apply(SoundEmitter emitter, AudioSource source)
		{
			emitter.appliedCutOff = CutOff;
			emitter.appliedResonance = Resonance;
		}
	}

	/// <summary>
	/// Plays the sound at the given pitch; 1 is unchanged.
	/// </summary>
	public class PitchSoundEffectModifier : SoundEffectModifier
	{
		public float Pitch = 1f;

		internal override void Apply(SoundEmitter emitter, AudioSource source)
		{
			source.pitch = Pitch;
		}
	}

	private class PendingSound
	{
		public NamedSound Sound;
		public float StartTime;
		public float Volume;
		public Transform At;
		public bool Loop;
		public SoundEffectModifier[] Modifiers;
	}

	[SerializeField]
	private NamedSound[] sounds = new NamedSound[0];

	[SerializeField]
	private AudioSource audioSource;

	private readonly Dictionary<string, NamedSound> soundsByName = new Dictionary<string, NamedSound>();
	private readonly Dictionary<Type, SoundEffectModifier> modifiers = new Dictionary<Type, SoundEffectModifier>();
	private readonly List<PendingSound> pendingSounds = new List<PendingSound>();
	private readonly Dictionary<string, float> playingUntil = new Dictionary<string, float>();
	private string loopingSound;

	private float appliedCutOff = 22000f;
	private float appliedResonance = 1f;

	private static readonly SoundEffectModifier[] noModifiers = new SoundEffectModifier[0];

	/// <summary>
	/// True while a sound of this emitter is waiting to start or still sounding.
	/// </summary>
	public bool IsPlaying
	{
		get
		{
			if (pendingSounds.Count > 0 || loopingSound != null)
			{
				return true;
			}

			float now = Time.time;
			foreach (float until in playingUntil.Values)
			{
				if (until > now)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// A sound can play when the emitter has clips for it and it is not already waiting or
	/// sounding.
	/// </summary>
	public bool CanPlaySound(string name)
	{
		NamedSound sound = FindSound(name);
		if (sound == null || sound.Clips == null || sound.Clips.Length == 0)
		{
			return false;
		}

		return !IsSoundPlaying(name);
	}

	public void PlaySound(string name)
	{
		PlaySound(name, 0f, 1f, null, false);
	}

	public void PlaySound(string name, float delay, float volume)
	{
		PlaySound(name, delay, volume, null, false);
	}

	/// <summary>
	/// Plays the sound after delay seconds at the given volume. at is where the sound is heard
	/// from (null for this object); loop keeps it playing until StopPlayingSound.
	/// </summary>
	public void PlaySound(string name, float delay, float volume, Transform at, bool loop)
	{
		QueueSound(name, delay, volume, at, loop, noModifiers);
	}

	public void PlaySound<TModifier>(string name, float delay, float volume, bool loop = false)
		where TModifier : SoundEffectModifier, new()
	{
		QueueSound(name, delay, volume, null, loop, new SoundEffectModifier[] { GetSoundEffectModifier<TModifier>() });
	}

	public void PlaySound<TModifier1, TModifier2>(string name, float delay, float volume, bool loop = false)
		where TModifier1 : SoundEffectModifier, new()
		where TModifier2 : SoundEffectModifier, new()
	{
		QueueSound(name, delay, volume, null, loop, new SoundEffectModifier[] { GetSoundEffectModifier<TModifier1>(), GetSoundEffectModifier<TModifier2>() });
	}

	/// <summary>
	/// Stops the named sound, including a delayed play that has not started yet.
	/// </summary>
	public void StopPlayingSound(string name)
	{
		pendingSounds.RemoveAll(p => p.Sound.Name == name);

		if (playingUntil.ContainsKey(name) || loopingSound == name)
		{
			playingUntil.Remove(name);
			if (loopingSound == name)
			{
				loopingSound = null;
			}

			AudioSource source = GetAudioSource();
			if (source != null)
			{
				source.Stop();
			}
		}
	}

	/// <summary>
	/// The emitter's modifier of the given type. Its settings apply to later plays that name the
	/// type.
	/// </summary>
	public T GetSoundEffectModifier<T>() where T : SoundEffectModifier, new()
	{
		SoundEffectModifier modifier;
		if (!modifiers.TryGetValue(typeof(T), out modifier))
		{
			modifier = new T();
			modifiers.Add(typeof(T), modifier);
		}

		return (T)modifier;
	}

	private void Update()
	{
		if (pendingSounds.Count == 0)
		{
			return;
		}

		float now = Time.time;
		for (int i = 0; i < pendingSounds.Count; i++)
		{
			PendingSound pending = pendingSounds[i];
			if (pending.StartTime <= now)
			{
				pendingSounds.RemoveAt(i);
				i--;
				StartSound(pending, now);
			}
		}
	}

	private void QueueSound(string name, float delay, float volume, Transform at, bool loop, SoundEffectModifier[] soundModifiers)
	{
		NamedSound sound = FindSound(name);
		if (sound == null || sound.Clips == null || sound.Clips.Length == 0)
		{
			return;
		}

		// The modifier settings are copied now, so changing a modifier after this call does not
		// alter this play.
		var copies = new SoundEffectModifier[soundModifiers.Length];
		for (int i = 0; i < soundModifiers.Length; i++)
		{
			copies[i] = soundModifiers[i].Copy();
		}

		var pending = new PendingSound
		{
			Sound = sound,
			StartTime = Time.time + Mathf.Max(0f, delay),
			Volume = volume,
			At = at,
			Loop = loop,
			Modifiers = copies
		};

		if (delay <= 0f)
		{
			StartSound(pending, Time.time);
		}
		else
		{
			pendingSounds.Add(pending);
		}
	}

	private void StartSound(PendingSound pending, float now)
	{
		AudioSource source = GetAudioSource();
		if (source == null)
		{
			return;
		}

		AudioClip clip = pending.Sound.Clips[UnityEngine.Random.Range(0, pending.Sound.Clips.Length)];
		if (clip == null)
		{
			return;
		}

		source.pitch = 1f;
		appliedCutOff = 22000f;
		appliedResonance = 1f;
		foreach (SoundEffectModifier modifier in pending.Modifiers)
		{
			modifier.Apply(this, source);
		}

		float volume = pending.Volume * pending.Sound.Volume * OptionsMenuGameState.AudioSettings.SoundEffectVolume * OptionsMenuGameState.AudioSettings.MasterVolume;

		if (pending.Loop)
		{
			source.clip = clip;
			source.loop = true;
			source.volume = volume;
			source.Play();
			loopingSound = pending.Sound.Name;
		}
		else
		{
			source.PlayOneShot(clip, volume);
			float pitch = Mathf.Abs(source.pitch) > 0.01f ? Mathf.Abs(source.pitch) : 1f;
			playingUntil[pending.Sound.Name] = now + clip.length / pitch;
		}
	}

	private bool IsSoundPlaying(string name)
	{
		if (loopingSound == name)
		{
			return true;
		}

		for (int i = 0; i < pendingSounds.Count; i++)
		{
			if (pendingSounds[i].Sound.Name == name)
			{
				return true;
			}
		}

		float until;
		return playingUntil.TryGetValue(name, out until) && until > Time.time;
	}

	private NamedSound FindSound(string name)
	{
		if (name == null)
		{
			return null;
		}

		if (soundsByName.Count == 0 && sounds != null)
		{
			foreach (NamedSound sound in sounds)
			{
				if (sound != null && !string.IsNullOrEmpty(sound.Name) && !soundsByName.ContainsKey(sound.Name))
				{
					soundsByName.Add(sound.Name, sound);
				}
			}
		}

		NamedSound found;
		soundsByName.TryGetValue(name, out found);
		return found;
	}

	private AudioSource GetAudioSource()
	{
		if (audioSource == null)
		{
			audioSource = GetComponent<AudioSource>();
			if (audioSource == null)
			{
				audioSource = gameObject.AddComponent<AudioSource>();
			}
		}

		return audioSource;
	}
}
