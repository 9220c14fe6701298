/*
 * Plays sound effects through pools of AudioSource components on this object, and adds a new
 * component whenever every pooled source is busy. One-shot and replaceable sounds share the
 * AudioSources pool, and looped sounds use LoopAudioSources. Every added source copies the mixer
 * group of the first entry in AudioSources, which Start fills from the components already
 * attached. Clips can also be registered per ability slot or per group id and played later by
 * position, and both registries are emptied when a scene named FrontEndScene loads. Pitch groups
 * hand out rising pitch values that wrap back to their start value.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace MisaFen
{
    [System.Serializable]
    public class SFXPitchGroup
    {
        public string group_name;
        public float start_pitch = 1.0f;
        public float pitch = 1.0f;
        public float pitch_max = 3.0f;
        public float pitch_step = 0.1f;
        
        /// <summary>
        /// Makes the current pitch the value that ResetPitch returns to from now on.
        /// </summary>
        public void SetOriginal()
        {
            start_pitch = pitch;
        }
        
        public void ResetPitch()
        {
            pitch = start_pitch;
        }
        
        public void IncrementPitch()
        {
            pitch += pitch_step;
        }
    }

    [System.Serializable]
    public class SoundArray
    {
        public string group_name;
        public AudioClip[] sounds;
    }

    public class LORNETIASoundPlayer : Singleton<LORNETIASoundPlayer> {
        public AudioClip ErrorSound;
        public AudioClip clickSound1;
        public AudioClip clickSound2;

        public AudioClip[] ImpactSoundsForRandom;

        public AudioClip[] GenericSoundList;
        public SoundArray[] SoundArrayList;
        public SFXPitchGroup[] SFXPitchGroupList;
        public AudioClip ExpLoopSound;

        /// <summary>
        /// Range and default for the SFX volume setting; the default is what GetVolumeInSetting
        /// returns when nothing is stored under SFX_VOLUME_KEY.
        /// </summary>
        public const float VolumeMinimumValue = 0.000000f;
        public const float VolumeMaximumValue = 1.000000f;
        public const float VolumeDefaultValue = 1.000000f;

        public const string SFX_VOLUME_KEY = "SFX_Volume";

        /// <summary>
        /// When false, PlayIndexedGenericSound skips SoundArrayList and goes straight to
        /// GenericSoundList.
        /// </summary>
        public bool enable_sound_array_list = false;



        public List<AudioSource> AudioSources = new List<AudioSource>();
        public List<AudioSource> LoopAudioSources = new List<AudioSource>();

        /// <summary>
        /// For each side, an array of three clip lists with one list per ability slot; a slot stays
        /// null until AbilityPackageSoundInit fills it.
        /// </summary>
        public Dictionary<PlayerType, List<AudioClip>[]> AbilityClips = new Dictionary<PlayerType, List<AudioClip>[]>();
        /// <summary>
        /// Clip lists keyed by group id; the first registration for an id is the one kept.
        /// </summary>
        public Dictionary<string, List<AudioClip>> PackageClips = new Dictionary<string, List<AudioClip>>();

        public bool DebugPrintAudio = false;

        void Start()
        {
            // Both registries are reset on every scene load, but each handler acts only when the
            // loaded scene is named FrontEndScene.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += PackageDictReset;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += AbilityPackageReset;

            // The pool starts as the AudioSource components already on this object.
            // AudioSources[0] supplies the mixer group for every source added later, so at least
            // one must be attached.
            AudioSource[] _sources = GetComponents<AudioSource>();
            List<AudioSource> _sourcesList = _sources.ToList();
            AudioSources = _sourcesList;
            // initialize Dictionaries
            InitAbilityDict();
        }

        public float GetVolumeInSetting()
        {
            // Returns the stored SFX volume, or 1 when the key has never been saved.
            float _sVolume = PlayerPrefs.GetFloat(SFX_VOLUME_KEY, VolumeDefaultValue);
            return _sVolume;
        }
        
        public void PlayOneShot(AudioClip clip,bool randomPitch=false)
        {
            // Reuses the first idle pooled source; when all are playing, a new one is added to the
            // pool and kept for later calls.
            AudioSource availableSource = GetAvailableSource();
            if (availableSource == null)
            {
                availableSource = gameObject.AddComponent<AudioSource>();
                AudioSources.Add(availableSource);
                availableSource.outputAudioMixerGroup = AudioSources[0].outputAudioMixerGroup;
            }

            // The random pitch stays on the pooled source after the clip ends and carries over to
            // later one-shots on it, until ResetRandomPitch or the delayed reset in
            // PlayOneShotWithPitchControl sets it back to 1.
            if (randomPitch)
            {
                availableSource.pitch = UnityEngine.Random.Range(.5f, 1.5f);
            }
            availableSource.PlayOneShot(clip);
        }


        // PlayOneShotWithPitchControl - Plays a one shot and allows you to change pitch (In prep to connect to game-speed meter.)
        public void PlayOneShotWithPitchControl(AudioClip clip, float pitchAdjust = 0.0f, bool useCustomPitch = false)
        {
            // The useCustomPitch argument is overwritten here, so a custom pitch is applied
            // exactly when pitchAdjust is nonzero; a pitchAdjust of 0 leaves the source's current
            // pitch in place.
            useCustomPitch = (pitchAdjust == 0.0f ? false : true);
            AudioSource availableSource = GetAvailableSource();
            if (availableSource == null)
            {
                availableSource = gameObject.AddComponent<AudioSource>();
                AudioSources.Add(availableSource);
                availableSource.outputAudioMixerGroup = AudioSources[0].outputAudioMixerGroup;
            }

            if(useCustomPitch)
                availableSource.pitch = pitchAdjust;

            availableSource.PlayOneShot(clip);

            // Any pitch other than 1, whether set just now or left over from an earlier random
            // pitch, is put back to 1 once the clip's length has elapsed.
            if(availableSource.pitch != 1.0f)
                StartCoroutine(ResetAudioPitch(availableSource, clip));
        }

        private IEnumerator ResetAudioPitch(AudioSource audio, AudioClip clip)
        {
            // WaitForSeconds counts scaled game time. By then the source may be playing another
            // clip, and the reset still applies to the source.
            yield return new WaitForSeconds(clip.length);

            audio.pitch = 1.0f;
        }

        public void Play(AudioClip clip, bool randomPitch=false)
        {
            AudioSource availableSource = GetAvailableSource();
            if(availableSource==null)
            {
 
                    availableSource = gameObject.AddComponent<AudioSource>();
                    AudioSources.Add(availableSource);
                    availableSource.outputAudioMixerGroup = AudioSources[0].outputAudioMixerGroup;
            }
            // Assigns the clip instead of playing a one-shot, so this clip is what StopSound
            // matches against later.
            availableSource.clip = clip;
            availableSource.Play();
        }

        public void StopSound(AudioClip clip)
        {

            // Compares each source's clip property. PlayOneShot leaves that property unchanged, so
            // the match follows the last clip that Play assigned to each source.
            foreach(AudioSource _souce in AudioSources)
            {
                if(_souce.clip == clip)
                {
                    _souce.Stop();
                }
            }
        }

        public void PlayLoopSound(AudioClip clip)
        {
            // Looped sounds use their own pool, and sources created here get loop set to true.
            AudioSource availableSource = GetAvailableLoopSource();
            if (availableSource == null)
            {

                availableSource = gameObject.AddComponent<AudioSource>();
                LoopAudioSources.Add(availableSource);
                // The mixer group comes from the one-shot pool, so loop sources route to the same
                // group as AudioSources[0].
                availableSource.outputAudioMixerGroup = AudioSources[0].outputAudioMixerGroup;
                availableSource.loop = true;
            }
            availableSource.clip = clip;
            availableSource.Play();
        }

        public void StopLoopSound(AudioClip clip)
        {
            // Stops every loop source that holds this clip, so a clip started more than once is
            // stopped on all of them.
            foreach (AudioSource _souce in LoopAudioSources)
            {
                if (_souce.clip == clip)
                {
                    _souce.Stop();
                }
            }
        }


        public void PlayIndexedGenericSound(int index,float pitchAdjust=0.0f)
        {
            // The random-array path runs only when the flag is on, index is within SoundArrayList
            // and that entry has clips, and it ignores pitchAdjust. Otherwise
            // GenericSoundList[index] plays with pitchAdjust. For example, with the flag off and
            // three generic clips, index 2 plays the third clip and index 3 plays nothing.
            if (SoundArrayList.Length > index && enable_sound_array_list && SoundArrayList[index].sounds.Length > 0)
            {

                int randomindex = UnityEngine.Random.Range(0, SoundArrayList[index].sounds.Length);
                PlayOneShot(SoundArrayList[index].sounds[randomindex]);

                return;
            }
            else if(GenericSoundList.Length > index)
            {
                PlayOneShotWithPitchControl(GenericSoundList[index], pitchAdjust);
            }

        }


        public void PlayRandomImpactSound()
        {
            // Range with int bounds excludes the upper bound, so the index runs from 0 to Length -
            // 1.
            int randomindex = UnityEngine.Random.Range(0, ImpactSoundsForRandom.Length);
            PlayOneShot(ImpactSoundsForRandom[randomindex]);
        }

        private AudioSource GetAvailableSource()
        {

            // Returns the first source in list order that isn't playing, or null when every source
            // is busy or the list is empty.
            foreach (AudioSource _source in AudioSources)
            {
                if (!_source.isPlaying)
                {
                    return _source;
                }
            }
            return null;
        }


        public void AbilityPackageReset(UnityEngine.SceneManagement.Scene scenename, UnityEngine.SceneManagement.LoadSceneMode SceneMode)
        {
            // Rebuilding drops every ability clip registered for both sides.
            if (scenename.name == "FrontEndScene")
            {
                InitAbilityDict();
            }

        }

        private void InitAbilityDict()
        {
            AbilityClips.Clear();
            // Fixed at three slots per side, so AbilityPackageSoundInit needs an _ability_index
            // from 0 to 2.
            List<AudioClip>[] _yourAbilties = new List<AudioClip>[3];
            AbilityClips.Add(PlayerType.User, _yourAbilties);
            List<AudioClip>[] _theirAbilities = new List<AudioClip>[3];
            AbilityClips.Add(PlayerType.Opponent, _theirAbilities);
        }
        
        public void AbilityPackageSoundInit(PlayerType _p, int _ability_index, AudioClip[] _clips)
        {

            // Replaces any earlier list for that slot with the given clips converted to a list.
            AbilityClips[_p][_ability_index] = _clips.ToList();
        }

        public void PlayAbilitySoundFromPackage(AbilityState _ab, int _nth)
        {
            // Nothing plays when the owner has no entry or the slot was never filled; the
            // dictionary matches PlayerType keys by reference.
            if (!AbilityClips.ContainsKey(_ab.Owner) || AbilityClips[_ab.Owner][_ab.Index] == null)
                return;

            // An _nth at or past the list's count yields no clip: with two clips, _nth 2 plays
            // nothing. A null entry in the list is skipped as well.
            AudioClip _clipToPlay = (AbilityClips[_ab.Owner][_ab.Index].Count <= _nth) ? null : AbilityClips[_ab.Owner][_ab.Index][_nth];
            if (_clipToPlay != null)
            {
                PlayOneShot(_clipToPlay);
            }
        }

        // Package sound functions
        public void PackageDictReset(UnityEngine.SceneManagement.Scene scenename, UnityEngine.SceneManagement.LoadSceneMode SceneMode)
        {
            if(scenename.name == "FrontEndScene")
            {
                PackageClips.Clear();
            }

        }
        
        public void PackageSoundInit(string _ssGroupId, AudioClip[] _clips)
        {
            // A group id that is already present keeps its first clips, and new clips for it are
            // ignored until the next FrontEndScene load clears the dictionary.
            if (!PackageClips.ContainsKey(_ssGroupId))
                PackageClips.Add(_ssGroupId, _clips.ToList());

        }

        public void PlayPackageSound(string _ssGroupId, int _nth)
        {
            if (!PackageClips.ContainsKey(_ssGroupId))
                return;
            // Same bounds rule as the ability sounds: _nth must be below the group's clip count.
            AudioClip _clipToPlay = (PackageClips[_ssGroupId].Count <= _nth) ? null : PackageClips[_ssGroupId][_nth];
            if (_clipToPlay != null)
            {
                PlayOneShot(_clipToPlay);
            }
        }

        private AudioSource GetAvailableLoopSource()
        {

            foreach (AudioSource _source in LoopAudioSources)
            {
                if (!_source.isPlaying)
                {
                    return _source;
                }
            }
            return null;
        }
        
        public void PlayErrorSound()
        {
            PlayOneShot(ErrorSound);
        }

        public void PlayClickSound1()
        {
            PlayOneShot(clickSound1);
        }

        public void PlayClickSound2()
        {
            PlayOneShot(clickSound2);
        }

        public void PlayExpBarSound(bool trigger)
        {
            if(trigger)
            {
                PlayLoopSound(ExpLoopSound);
            }
            else
            {
                StopLoopSound(ExpLoopSound);
            }
        }

        /// <summary>
        /// Returns the group's current pitch and then advances it by one step, so each call hands
        /// out the next value. With the defaults 1.0, 0.1 and 3.0, calls return 1.0, 1.1, 1.2 and
        /// so on. Once the stored pitch has climbed past 3.0, the next call first resets it to 1.0
        /// and returns that. Indices at or beyond the list length return 1 and change no group.
        /// </summary>
        public float GetSFXPitch(int index)
        {
            if (SFXPitchGroupList.Length <= index)
            {
                return 1f;
            }

            if (SFXPitchGroupList[index].pitch > SFXPitchGroupList[index].pitch_max)
            {
                SFXPitchGroupList[index].ResetPitch();
            }
            float _pitch = SFXPitchGroupList[index].pitch;
            SFXPitchGroupList[index].IncrementPitch();
            return _pitch;
        }

        public void ResetSFXPitchList()
        {
            // Puts every group back to its start pitch, so the next GetSFXPitch for each group
            // returns start_pitch.
            for (int i=0;i<SFXPitchGroupList.Length;i++)
            {
                SFXPitchGroupList[i].ResetPitch();
            }
        }

        public void ResetRandomPitch()
        {
            // Resets only the one-shot pool; loop sources keep their pitch.
            foreach (AudioSource _source in AudioSources)
            {
                _source.pitch = 1.0f;
            }
        }

        void Update()
        {
            // Runs only while DebugPrintAudio is set: it scans every AudioSource in the scene and
            // stops at the first one whose object is named LORNETIAMusicController.
            if (DebugPrintAudio)
            {
                AudioSource[] allAudios1 = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
                foreach (AudioSource _a in allAudios1)
                {
                    if(_a.gameObject.name == "LORNETIAMusicController")
                    {
                        break;
                    }
                    if (_a.isPlaying)
                    {
                    }
                }
            }

        }

    }
}
