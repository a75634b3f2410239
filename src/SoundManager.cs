/*
 * Static front end for music and sound effects. The static constructor restores both on/off
 * settings from PlayerPrefs, and the setters write them back. Playback goes through one
 * SoundHelper, which is found in the scene or instantiated from a prefab and kept across scene
 * loads. Clips are loaded from Resources under "audio/" and cached by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager
{
    /// <summary>
    /// A name whose clip failed to load is cached as null, so later calls return null without
    /// calling Resources.Load again.
    /// </summary>
    static Dictionary<string, AudioClip> mAudioCache = new Dictionary<string, AudioClip>();
    static SoundHelper m_soundHelper;

    /// <summary>
    /// Static field initializers run before this body, so the false values given to _playBgm and
    /// _playSound are always overwritten here. When a setting has never been saved, it defaults to
    /// on.
    /// </summary>
    static SoundManager()
    {
        Debug.Log("****************init Sound******************");
        if (PlayerPrefs.HasKey("player_setting_bgm"))
        {
            // The setting is stored as an int; any non-zero value reads as enabled.
            _playBgm = System.Convert.ToBoolean(PlayerPrefs.GetInt("player_setting_bgm"));
        }
        else
        {
            _playBgm = true;
        }

        if (PlayerPrefs.HasKey("player_setting_sound"))
        {
            _playSound = System.Convert.ToBoolean(PlayerPrefs.GetInt("player_setting_sound"));
        }
        else
        {
            _playSound = true;
        }
    }

    static SoundHelper soundHelper
    {
        get
        {
            if (m_soundHelper == null)
            {
                // An existing SoundHelper in the scene is preferred. The prefab is instantiated
                // only when none is found, and then survives scene changes.
                m_soundHelper = (SoundHelper)UnityEngine.Object.FindObjectOfType(typeof(SoundHelper));
            }
            if (m_soundHelper == null)
            {
                GameObject soundPrefab = Resources.Load<GameObject>("prefab/common/SoundHelper");
                GameObject go = UnityEngine.Object.Instantiate(soundPrefab) as GameObject;
                go.name = "SoundHelper(auto gen)";
                UnityEngine.Object.DontDestroyOnLoad(go);
                m_soundHelper = go.GetComponent<SoundHelper>();
            }
            return m_soundHelper;
        }
    }

    public static AudioClip CurrentBgm
    {
        get
        {
            if (soundHelper == null || soundHelper.bgmSource == null)
            {
                return null;
            }
            return soundHelper.bgmSource.clip;
        }
    }

    static bool _playBgm = false;
    /// <summary>
    /// The setter applies the change to the music source at once, through ValidateBgm, before
    /// saving it. Setting it can therefore create the SoundHelper.
    /// </summary>
    public static bool playBgm { get { return _playBgm; } set { _playBgm = value; Debug.Log("_playBgm:" + _playBgm); ValidateBgm(); PlayerPrefs.SetInt("player_setting_bgm", value ? 1 : 0); } }
    static bool _playSound = false;
    public static bool playSound { get { return _playSound; } set { _playSound = value; Debug.Log("_playSound:" + _playSound); ValidateSound(); PlayerPrefs.SetInt("player_setting_sound", value ? 1 : 0); } }

    public static AudioClip LoadAudioClip(string name)
    {
        AudioClip clip;
        if (!mAudioCache.TryGetValue(name, out clip))
        {
            clip = (AudioClip)Resources.Load(string.Format("audio/{0}", name));
            mAudioCache[name] = clip;
        }
        return clip;
    }

    /// <summary>
    /// All ordinary sounds share otherSource, so a new sound replaces whatever that source was
    /// playing.
    /// </summary>
    public static void PlaySound(string name, bool stopBgm = false)
    {
        if (!playSound)
            return;
        if (stopBgm)
        {
            StopBgm();
        }
        AudioClip clip = LoadAudioClip(name);
        if (clip != null)
        {
            soundHelper.otherSource.clip = clip;
            soundHelper.otherSource.Play();
        }
    }

    /// <summary>
    /// 播放独立声音
    /// </summary>
    /// <param name="name"></param>
    /// <param name="stopBgm"></param>
    public static void PlaySoundAlone(string name, bool stopBgm = false)
    {
        // Uses the separate aloneSource, so this sound is not cut off by PlaySound, and the
        // reverse is also true.
        if (!playSound)
            return;
        if (stopBgm)
        {
            StopBgm();
        }
        AudioClip clip = LoadAudioClip(name);
        if (clip != null)
        {
            soundHelper.aloneSource.clip = clip;
            soundHelper.aloneSource.Play();
        }
    }

    /// <summary>播放3D声效</summary>
    /// <param name="name"></param>
    /// <param name="target"></param>
    public static void Play3DSound(string name, GameObject target)
    {
        // Plays the clip from an AudioSource on the target object. If the target has none, one is
        // added with a 5 to 30 unit distance range.
        if (!playSound)
            return;
        AudioClip clip = LoadAudioClip(name);
        if (clip == null)
        {
            return;
        }
        else
        {
            AudioSource source = target.GetComponent<AudioSource>();
            if (source == null)
            {
                source = target.AddComponent<AudioSource>();
                source.maxDistance = 30f;
                source.minDistance = 5f;
            }
            else
            {
                // The same clip that is already playing is left alone rather than restarted; a
                // different clip stops the current one.
                if (source.isPlaying && source.clip == clip)
                {
                    return;
                };
            }
            source.Stop();
            source.clip = clip;
            source.volume = 0.9f;
            source.Play();
        }
    }


    /// <summary>
    /// Only pauses the effect sources; turning sound back on does not resume them. Calling this
    /// creates aloneSource if it did not exist yet.
    /// </summary>
    public static void ValidateSound()
    {
        if (!playSound)
        {
            soundHelper.otherSource.Pause();
            soundHelper.aloneSource.Pause();
        }
    }

    public enum Type
    {
        BattleNormal1,
        BattleNormal2,
        BattleHigh
    }

    public static void PlayBgm(Type type)
    {
        string name = string.Empty;
        switch (type)
        {
            case Type.BattleNormal1:
                name = "battle/battleNormal1";
                break;
            case Type.BattleNormal2:
                name = "battle/battleNormal1";
                break;
            case Type.BattleHigh:
                name = "battle/battleHigh";
                break;
        }
        // An enum value with no case leaves the name empty and plays nothing.
        if (!string.IsNullOrEmpty(name))
        {
            PlayBgm(name);
        }
    }

    public static void PlayBgm(string name)
    {
        Debug.Log("PlayBgm:" + name + ",is play:" + playBgm);
        if (!playBgm)
            return;
        AudioClip clip = LoadAudioClip(name);
        if (clip != null)
        {
            // Asking for the track that is already playing does nothing, so repeated calls do not
            // restart the music.
            if (clip == soundHelper.bgmSource.clip && soundHelper.bgmSource.isPlaying)
            {
                return;
            }
            soundHelper.bgmSource.clip = clip;
            soundHelper.bgmSource.Play();
        }
    }

    public static void PauseBgm()
    {
        // Without a clip there is nothing to pause or resume, so both calls do nothing.
        if (soundHelper.bgmSource.clip != null)
        {
            soundHelper.bgmSource.Pause();
        }
    }

    public static void ReplayBgm()
    {
        if (soundHelper.bgmSource.clip != null)
        {
            soundHelper.bgmSource.Play();
        }
    }

    public static void StopBgm()
    {
        if (soundHelper.bgmSource.isPlaying)
        {
            soundHelper.bgmSource.Stop();
        }
    }

    /// <summary>
    /// Brings the music source in line with playBgm: it pauses while disabled, and resumes once
    /// enabled again, but only if a clip was assigned earlier.
    /// </summary>
    public static void ValidateBgm()
    {
        if (!playBgm && soundHelper.bgmSource.isPlaying)
        {
            soundHelper.bgmSource.Pause();
        }
        else if (playBgm && !soundHelper.bgmSource.isPlaying && soundHelper.bgmSource.clip != null)
        {
            soundHelper.bgmSource.Play();
        }
    }
}
