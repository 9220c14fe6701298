using MisaFen;
using UnityEngine;

/// <summary>
/// Plays the background music on one AudioSource: a play list (front end, battle...), the victory
/// and defeat stings and the recruit clips. The volume comes from the Music_Volume setting; a
/// setting of 0 disables music.
/// </summary>
public class LORNETIAMusicController : Singleton<LORNETIAMusicController>
{
    public delegate void ClipLoadedCallback(object loadedResource, object _params);

    public const string MUSIC_VOLUME_KEY = "Music_Volume";

    public AudioClip[] PlayList;
    public AudioClip VictoryMusic;
    public AudioClip DefeatMusic;
    public AudioClip[] RecruitMusicClips;

    private static bool sMusicDisabled;

    private AudioSource mSource;
    private int mPlayListIndex = -1;

    /// <summary>
    /// Reads the music setting again (call after it changed).
    /// </summary>
    public static void UpdateMusicStatus()
    {
        sMusicDisabled = GetVolumeInSetting() <= 0f;
    }

    public static bool IsMusicDisabled()
    {
        return sMusicDisabled;
    }

    public static float GetVolumeInSetting()
    {
        return PlayerPrefs.GetFloat(MUSIC_VOLUME_KEY, 1f);
    }

    /// <summary>
    /// Mixer level for a linear volume: 20·log10(v) dB, -80 dB (silence) at 0.
    /// </summary>
    public static float LinearToDecibel(float linear)
    {
        if (linear <= 0.0001f)
        {
            return -80f;
        }
        return 20f * Mathf.Log10(linear);
    }

    public AudioSource GetMusicSource()
    {
        if (mSource == null)
        {
            mSource = GetComponent<AudioSource>();
            if (mSource == null)
            {
                mSource = gameObject.AddComponent<AudioSource>();
            }
            UpdateMusicStatus();
            mSource.volume = sMusicDisabled ? 0f : GetVolumeInSetting();
        }
        return mSource;
    }

    public int GetCurrentPlayListIndex()
    {
        return mPlayListIndex;
    }

    public void StartPlayListMusic(int index, bool loop)
    {
        mPlayListIndex = index;
        AudioClip clip = PlayList != null && index >= 0 && index < PlayList.Length ? PlayList[index] : null;
        Play(clip, loop);
    }

    public void PlayVictoryMusic(bool victory)
    {
        mPlayListIndex = -1;
        Play(victory ? VictoryMusic : DefeatMusic, false);
    }

    public void StopMusic()
    {
        mPlayListIndex = -1;
        GetMusicSource().Stop();
    }

    public void SetMusicVolume(float volume)
    {
        sMusicDisabled = volume <= 0f;
        GetMusicSource().volume = volume;
    }

    /// <summary>
    /// Hands the recruit clip with the given index (null if there is none) to the callback.
    /// </summary>
    public void LoadRecruitMusicClip(int index, ClipLoadedCallback callback, object _params)
    {
        AudioClip clip = RecruitMusicClips != null && index >= 0 && index < RecruitMusicClips.Length ? RecruitMusicClips[index] : null;
        if (callback != null)
        {
            callback(clip, _params);
        }
    }

    private void Play(AudioClip clip, bool loop)
    {
        AudioSource source = GetMusicSource();
        source.Stop();
        source.clip = clip;
        source.loop = loop;
        if (clip != null && !sMusicDisabled)
        {
            source.Play();
        }
    }
}
