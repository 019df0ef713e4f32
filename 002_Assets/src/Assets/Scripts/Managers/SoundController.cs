using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TorriRo;

// The game's music and sound effects. Nothing is heard here: an effect played only notes when it played.
// The player's music and effects settings are kept in PlayerPrefs so they survive a restart.
public class SoundController : Singleton<SoundController>
{
	// ScoreManager plays Combo1 + combo (0 to 11) and pieces play ShellPop1 + 0 to 3 (value 23 + 0 to 3): keep those runs together and in place
	public enum ClipName
	{
		ButtonPress,
		MenuSlideIn,
		MenuSlideOut,
		MenuBackground,
		GameBackground,
		ShellSwap,
		ShellSwapNegative,
		Star01,
		Star02,
		Star03,
		LevelCompleted,
		Combo1,
		Combo2,
		Combo3,
		Combo4,
		Combo5,
		Combo6,
		Combo7,
		Combo8,
		Combo9,
		Combo10,
		Combo11,
		Combo12,
		ShellPop1,
		ShellPop2,
		ShellPop3,
		ShellPop4,
		LevelFailed,
		LevelUnlocked,
		TimeWarning,
		ExtraTimeAdded,
		ObjectCollected,
		IceCreamMelt,
		RainbowShellCreated,
		RainbowShellUsed,
		BombShellCreated,
		BombShellUsed,
		SpikedShellCreated,
		SpikedShellUsed,
		FireIgnited,
		CrabEating,
		CrabRemoved,
		GooCreated,
		MineExplosion,
		ShellShockStart,
		ShellShockLoop,
		ShellShockEnd,
		CrownOn,
		CrownOff,
		DailyChestZoom,
		DailyChestOpened,
		DailyChestPop
	}

	const string MusicMutedKey = "sound_music_muted";
	const string SfxMutedKey = "sound_sfx_muted";

	private Dictionary<ClipName, float> lastPlayedTime = new Dictionary<ClipName, float>();
	private float backgroundMusicVolume = 1f;

	public bool musicIsMuted
	{
		get { return PlayerPrefs.GetInt(MusicMutedKey, 0) == 1; }
		set
		{
			PlayerPrefs.SetInt(MusicMutedKey, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	public bool sfxIsMuted
	{
		get { return PlayerPrefs.GetInt(SfxMutedKey, 0) == 1; }
		set
		{
			PlayerPrefs.SetInt(SfxMutedKey, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	// The title screen calls this too: it starts the menu music
	public void Start()
	{
		StreamAudioClip(ClipName.MenuBackground);
	}

	#region Background music
	// Music goes on playing, silent, while it is muted: unmuting makes it heard again
	public void StreamAudioClip(ClipName clip)
	{
	}

	public void StopBackgroundMusic()
	{
	}

	public float GetBackgroundMusicVolume()
	{
		return backgroundMusicVolume;
	}

	// The settings panels lower the music while they are open and put it back when they close
	public void SetBackgroundMusicVolume(float volume)
	{
		backgroundMusicVolume = Mathf.Clamp01(volume);
	}
	#endregion

	#region Effects
	public void PlayClipImmediately(ClipName clip)
	{
		PlayClip(clip, false);
	}

	public void PlayClip(ClipName clip, bool loop)
	{
		if (sfxIsMuted)
		{
			return;
		}

		lastPlayedTime[clip] = Time.time;
	}

	// Stops the effect that loops (the time warning)
	public void StopClip()
	{
	}

	public void PlayClipWithDelay(ClipName clip, float delay)
	{
		StartCoroutine(PlayClipAfterDelay(clip, delay));
	}

	IEnumerator PlayClipAfterDelay(ClipName clip, float delay)
	{
		yield return new WaitForSeconds(delay);
		PlayClipImmediately(clip);
	}

	// Plays the clip unless it already played less than minInterval seconds ago, so many pieces at once make one sound
	public void PlayNonStackedSoundClip(ClipName clip, float minInterval)
	{
		float lastTime;
		if (lastPlayedTime.TryGetValue(clip, out lastTime) && Time.time - lastTime < minInterval)
		{
			return;
		}
		PlayClipImmediately(clip);
	}
	#endregion
}
