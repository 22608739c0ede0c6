/*
 * Plays one-shot sound effects by index into audioClips, whose order must match SoundEffectType,
 * at a shared volume that is persisted in PlayerPrefs. Each playback adds a fresh AudioSource to a
 * root GameObject, and a coroutine removes that source after the clip's length. Because playing
 * effects live on that root, SetGlobalVolume can reach every one still sounding. The static
 * wrappers do nothing when no instance exists, and IsMuted then returns false. Mute and Unmute
 * switch the volume between exactly 0 and 1.
 */
using UnityEngine;
using System.Collections;

using Random = System.Random;

// ********************************************************************************
//
// ********************************************************************************
public class AudioManager : Singleton<AudioManager>
{
	// ********************************************************************************
	// NOTE: THIS ORDER MUST ALWAYS MATCH THE ORDER IN THE AudioManager PREFAB
	// ********************************************************************************
	public enum SoundEffectType
	{
		Click,
		Hover,
		Launch,
		Bookmark,
		Unbookmark,
		Settings,
		DownloadComplete,
		DownloadPause,
		DownloadCancel,
		Cancel,
		Feedback,
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	GameObject audioRootObject;
	/// <summary>
	/// Full volume until Awake replaces it with the saved value, which also defaults to 1 when
	/// nothing has been saved.
	/// </summary>
	float globalVolume = 1;
	const string globalVolumeKey = "globalVolume";
	/// <summary>
	/// Sized to the number of enum members (11); an effect's clip is found by casting its enum
	/// value to int.
	/// </summary>
	public AudioClip[] audioClips = new AudioClip[System.Enum.GetValues(typeof(SoundEffectType)).Length];
	// ********************************************************************************
	//
	// ********************************************************************************
	private void Awake()
	{
		globalVolume = PlayerPrefs.GetFloat(globalVolumeKey, 1);
		audioRootObject = new GameObject("AudioRoot");
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	public static void Mute()
	{
		if (Singleton<AudioManager>.instance)
		{
			Singleton<AudioManager>.instance.SetGlobalVolume(0);
		}
	}
	public static void Unmute()
	{
		if (Singleton<AudioManager>.instance)
		{
			Singleton<AudioManager>.instance.SetGlobalVolume(1);
		}
	}
	private void SetGlobalVolume(float newGlobalVolume)
	{
		// Returning early skips the PlayerPrefs write and the source loop when nothing changes,
		// for example when Mute is called twice.
		if (globalVolume == newGlobalVolume)
		{
			return;
		}

		globalVolume = newGlobalVolume;
		PlayerPrefs.SetFloat(globalVolumeKey, globalVolume);

		if (audioRootObject != null)
		{
			// Only sources still attached, meaning effects still playing, are updated here; later
			// effects read globalVolume when their source is created.
			AudioSource[] audioSources = audioRootObject.GetComponents<AudioSource>();
			for (int i = 0; i < audioSources.Length; i++)
			{
				audioSources[i].volume = globalVolume;
			}
		}
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	public static bool IsMuted()
	{
		if (Singleton<AudioManager>.instance)
		{
			// The exact comparison works because Mute sets exactly 0; any nonzero saved volume
			// counts as not muted.
			return Singleton<AudioManager>.instance.globalVolume == 0;
		}

		return false;
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	public static void PlaySoundEffect(SoundEffectType soundEffectType)
	{
		if (Singleton<AudioManager>.instance)
		{
			Singleton<AudioManager>.instance.internalPlaySoundEffect(soundEffectType);
		}
	}

	private void internalPlaySoundEffect(SoundEffectType soundEffectType)
	{
		// Recreates the root when the reference is null, such as after the object has been
		// destroyed, so DoPlaySoundEffect always has a target.
		if (audioRootObject == null)
		{
			audioRootObject = new GameObject();
			audioRootObject.name = "Audio Root";
		}

		int soundEffectID = (int)soundEffectType;
		// IDs outside the array, or prefab slots left empty, are ignored without playing anything.
		if(soundEffectID >= 0 && soundEffectID < audioClips.Length && audioClips[soundEffectID] != null)
		{
			StartCoroutine(DoPlaySoundEffect(audioClips[soundEffectID]));
		}
	}

	private IEnumerator DoPlaySoundEffect(AudioClip audioClip)
	{
		AudioSource audioSource = audioRootObject.AddComponent<AudioSource>();
		audioSource.clip = audioClip;
		audioSource.loop = false;
		audioSource.volume = globalVolume;
		audioSource.Play();

		// WaitForSeconds counts scaled time, so a changed Time.timeScale changes when the source
		// is removed.
		yield return new WaitForSeconds(audioClip.length);

		// Only the component is destroyed; the root object stays in place for later effects.
		Destroy(audioSource);
	}
	// ********************************************************************************
	//
	// ********************************************************************************
	#region IEnumerator Methods
	#endregion
}
