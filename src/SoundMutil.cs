/*
 * On Start, plays the clip of every AudioSource on this object as a one-shot at the object's
 * position. Each clip waits its own delay: the source at index 0 waits time1, index 1 waits time2,
 * and so on up to time10. Sources at index 10 and above play with no delay.
 */
using UnityEngine;
using System.Collections;

public class SoundMutil : MonoBehaviour {

	[SerializeField]
	public float time1,time2,time3,time4,time5,time6,time7,time8,time9,time10;

	AudioSource[] audioArray;

	void Start () {
	
		audioArray = gameObject.GetComponents<AudioSource>();

		for(int i=0;i<audioArray.Length;i++)
		{
			StartCoroutine( playDelayAudio(audioArray[i].clip, getSyncTime(i)) );
		}
	}

	float getSyncTime(int idx)
	{
		switch (idx) 
		{
			case 0: return time1;
			case 1: return time2 ;
			case 2: return time3 ;
			case 3: return time4 ;
			case 4: return time5 ;
			case 5: return time6 ;
			case 6: return time7 ;
			case 7: return time8 ;
			case 8: return time9 ;
			case 9: return time10 ;
		}
		return 0;
	}

    IEnumerator playDelayAudio(AudioClip audio, float delay)
    {
        yield return new WaitForSeconds(delay);

        // The object may have been destroyed during the wait. PlayClipAtPoint plays through a
        // temporary object at full volume and ignores this source's settings.
        if(transform==null || audio==null) yield break;

        AudioSource.PlayClipAtPoint(audio, transform.position, 1f);
    }

}
