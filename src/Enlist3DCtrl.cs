/*
 * Plays the 3D draw animation for a chosen Type. Awake finds the three background roots and the
 * two cameras. The Start coroutine loads four ball materials, and two textures for each, into two
 * texture slots, then sets mResourceLoaded. Play waits for that flag and swaps the ball textures
 * to the slot for the type. It then shows one background, sets its audio to the sound setting and,
 * for single draws, runs the camera and ball animators until the ball's "play" parameter returns
 * to 0. Skip speeds up both animators.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Enlist3DCtrl : MonoBehaviour
{
    /// <summary>
    /// The value picks three things: the texture slot, the background (normal, special or ten-draw)
    /// and the ball animation state.
    /// </summary>
    public enum Type
    {
        Normal,//正常的抽一次
        Special,//毕逢毕极的抽1次
        Ten,//正常的抽10次
        Blue,// 毕逢毕极的抽一次蓝钻
        Blue10,// 毕逢毕极的抽10次蓝钻
    }

    private GameObject hk_r; //特殊
    private GameObject hk_n;//正常
    private GameObject hk_s; //10次
    private GameObject camera;
    private GameObject cameraS;//10次
    /// <summary>
    /// The background shown by the latest Play. Its AudioSources and its "tama" child are used
    /// after the branch.
    /// </summary>
    private GameObject hk_current;
    Animator cameraAnimator = null;
    /// <summary>
    /// Set only on the single-draw path of Play, so it stays null until the first single draw.
    /// </summary>
    Animator bollAnimator = null;

    public System.Action<int> onStep;

    void Awake()
    {
        hk_r = transform.FindChild("haikei/haikei_S").gameObject;
        hk_n = transform.FindChild("haikei/haikei_N").gameObject;
        hk_s = transform.FindChild("haikei/haikei_S_10").gameObject;
        camera = transform.FindChild("EnlistCamera").gameObject;
        cameraS = transform.FindChild("haikei/haikei_S_10/Camera").gameObject;
        cameraAnimator = camera.GetComponent<Animator>();
    }

    bool mResourceLoaded = false;

    /// <summary>
    /// Two slots keyed by the same materials. Slot 0 gets the first texture path of each entry and
    /// slot 1 gets the second ("_S") path.
    /// </summary>
    private Dictionary<Material, Texture>[] material_tama = new Dictionary<Material, Texture>[] {
        new Dictionary<Material, Texture>(),
        new Dictionary<Material, Texture>(),
    };
    private IEnumerator Start()
    {
        ResourceRequest req = null;

        Dictionary<string, string[]> material_paths = new Dictionary<string, string[]>() {
            { "Enlist/Materials/tamaA",         new string[] { "Enlist/tamaA",         "Enlist/tamaA_S" } },
            { "Enlist/Materials/tamaA_wareA",   new string[] { "Enlist/tamaA_wareA",   "Enlist/tamaA_S_wareA" } },
            { "Enlist/Materials/tamaA_wareB",   new string[] { "Enlist/tamaA_wareB",   "Enlist/tamaA_S_wareB" } },
            { "Enlist/Materials/tamaA_wareC",   new string[] { "Enlist/tamaA_wareC",   "Enlist/tamaA_S_wareC" } },
        };

        // Each of the four materials needs three asynchronous loads, one for the material and two
        // for its textures. The flag is set only after all twelve finish.
        foreach (KeyValuePair<string, string[]> kv in material_paths) {
            Material m = null;
            req = Resources.LoadAsync<Material>(kv.Key); yield return req; m = req.asset as Material;
            int index = 0;
            foreach (string p in kv.Value) {
                req = Resources.LoadAsync<Texture>(p); yield return req;
                // index follows the order of kv.Value, so the first path goes to slot 0 and the
                // second to slot 1.
                material_tama[index].Add(m, req.asset as Texture);
                index++;
            }
        }

        mResourceLoaded = true;
        yield return null;
    } 

    private void ChangeTamaMaterial(Type type) {
        Dictionary<Material, Texture> tama = null;
        // Normal and Ten use slot 0. Special, Blue and Blue10 use slot 1.
        if (type != Type.Blue && type != Type.Special && type != Type.Blue10) {
            tama = material_tama[0];
        }
        else {
            tama = material_tama[1];
        }

        foreach (KeyValuePair<Material, Texture> kv in tama) {
            // This assigns to the material assets themselves, so every renderer that uses them
            // shows the new texture until the next Play changes it.
            kv.Key.mainTexture = kv.Value;
        }
    }

    public IEnumerator Play(Type type)
    {
        gameObject.SetActive(true);

        // Play can be started before Start has finished loading, so it waits one frame at a time.
        while (!mResourceLoaded) {
            yield return null;
        }
        ChangeTamaMaterial(type);

        // [Normal, Special, Ten]
        // 场景由 正常/特殊 切换
        if (type == Type.Normal || type == Type.Blue)
        {
            hk_r.SetActive(false);
            hk_s.SetActive(false);
            hk_current = hk_n;
            camera.SetActive(true);
        }
        else if (type == Type.Ten || type == Type.Blue10)
        {
            hk_r.SetActive(false);
            hk_n.SetActive(false);
            hk_current = hk_s;
            camera.SetActive(false);
            // The ten-draw scene uses the camera under haikei_S_10 in place of EnlistCamera.
            cameraS.SetActive(true);
        }
        else if (type == Type.Special)
        {
            hk_n.SetActive(false);
            hk_s.SetActive(false);
            hk_current = hk_r;
            camera.SetActive(true);
        }

        // Every Type value falls into exactly one branch above, so hk_current is always set here.
        hk_current.SetActive(true);
        //按声音设置开关场景内所有音频
        AudioSource[] sounds = hk_current.GetComponentsInChildren<AudioSource>(true);
        foreach(AudioSource s in sounds)
        {
            // Passing true to GetComponentsInChildren includes inactive children, so their sources
            // also follow SoundManager.playSound.
            s.enabled = SoundManager.playSound;
        }

        if (!(type == Type.Ten || type == Type.Blue10))
        {
            bollAnimator = hk_current.transform.FindChild("tama").GetComponent<Animator>();
            cameraAnimator.SetInteger("play", (int)1);
            // Normal uses ball state 1. Special and Blue use state 2.
            if (type == Type.Normal) bollAnimator.SetInteger("play", (int)1);
            else bollAnimator.SetInteger("play", (int)2);
            // The speed is reset to 1 because an earlier Skip may have left it at 20.
            cameraAnimator.speed = 1;
            bollAnimator.speed = 1;
            cameraAnimator.enabled = true;
            bollAnimator.enabled = true;
            SoundManager.PlayBgm("enlist/enlist_do_bgm");
            // Play, and any caller waiting on it, finishes only after the ball animator's "play"
            // integer is set back to 0.
            while (bollAnimator.GetInteger("play") != 0)
            {
                yield return null;
            }
        }
        else
        {
            Animator ant = hk_current.GetComponent<Animator>();
        }

        yield break;
    }

    public void Skip()
    {
        // Both are checked because bollAnimator is null before the first single draw and after
        // ten-draw-only use.
        if (cameraAnimator != null && bollAnimator != null)
        {
            // At 20 times speed the rest of the animation ends quickly, so the wait in Play ends
            // sooner.
            cameraAnimator.speed = 20;
            bollAnimator.speed = 20;
        }
    }
}
