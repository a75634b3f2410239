/*
 * Holds the audio sources that SoundManager plays through. The first two AudioSource components
 * are used for music and ordinary sounds. A third source, for standalone sounds, is added the
 * first time it is asked for.
 */
using UnityEngine;

public class SoundHelper : MonoBehaviour
{
    private AudioSource _bgmSource;
    private AudioSource _otherSource;
    private AudioSource _aloneSource;
    public AudioSource bgmSource { get { return _bgmSource; } set { _bgmSource = value; } }
    public AudioSource otherSource { get { return _otherSource; } set { _otherSource = value; } }
    public AudioSource aloneSource
    {
        get
        {
            if (_aloneSource == null)
            {
                _aloneSource = this.gameObject.AddComponent<AudioSource>();
            }
            return _aloneSource;
        }
    }

    void Awake()
    {
        // Component order matters: index 0 becomes the music source and index 1 the effects
        // source, so the object needs at least two.
        AudioSource[] sources = GetComponents<AudioSource>();

        bgmSource = sources[0];
        otherSource = sources[1];

        Debug.Log("bgmSource:" + bgmSource);
    }

    void Start()
    {
    }
}
