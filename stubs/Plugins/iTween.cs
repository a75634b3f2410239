// Stand-in of iTween (Pixelplacement's tweening library): MoveTo/MoveFrom/RotateTo/ScaleBy/ShakePosition
// add an iTween component to the object that moves it over "time" seconds (game time) and, at the end,
// sets the end value exactly and sends "oncomplete" (with "oncompleteparams" if given) to
// "oncompletetarget" or the object itself. As in iTween, a new tween of the same kind on the same object
// replaces the running one. Eases: easeInOutExpo as named, otherwise linear; loops: none.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInOutExpo,
    }

    public enum LoopType
    {
        none,
    }

    enum Kind { Move, Rotate, Scale, Shake }

    Kind kind;
    bool isLocal;
    bool inOutExpo;
    float time;
    float elapsed;
    Vector3 from, to, amount;
    Quaternion fromRot, toRot;
    string onComplete;
    GameObject onCompleteTarget;
    object onCompleteParams;
    bool stopped;

    /// <summary>A Hashtable of the arguments, given as name, value, name, value, ...</summary>
    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
            throw new ArgumentException("iTween.Hash needs an even number of arguments");
        var h = new Hashtable();
        for (int i = 0; i < args.Length; i += 2)
            h[args[i]] = args[i + 1];
        return h;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    /// <summary>Moves to "position" (world, or local with "islocal").</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween tw = Launch(target, Kind.Move, args);
        tw.from = tw.GetPosition();
        tw.to = (Vector3)Arg(args, "position");
    }

    /// <summary>Jumps to "position" and moves back to where the object was.</summary>
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        iTween tw = Launch(target, Kind.Move, args);
        tw.to = tw.GetPosition();
        tw.from = (Vector3)Arg(args, "position");
        tw.SetPosition(tw.from);
    }

    /// <summary>Turns to the Euler angles "rotation" (world, or local with "islocal").</summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        iTween tw = Launch(target, Kind.Rotate, args);
        Transform t = target.transform;
        tw.fromRot = tw.isLocal ? t.localRotation : t.rotation;
        tw.toRot = Quaternion.Euler((Vector3)Arg(args, "rotation"));
    }

    /// <summary>Multiplies the local scale by "amount", component by component.</summary>
    public static void ScaleBy(GameObject target, Hashtable args)
    {
        iTween tw = Launch(target, Kind.Scale, args);
        tw.from = target.transform.localScale;
        tw.to = Vector3.Scale(tw.from, (Vector3)Arg(args, "amount"));
    }

    public static void ShakePosition(GameObject target, Vector3 amount, float time)
    {
        ShakePosition(target, Hash("amount", amount, "time", time));
    }

    /// <summary>Shakes by up to "amount" around the position, fading out, and ends where it started.</summary>
    public static void ShakePosition(GameObject target, Hashtable args)
    {
        iTween tw = Launch(target, Kind.Shake, args);
        tw.from = tw.to = tw.GetPosition();
        tw.amount = (Vector3)Arg(args, "amount");
    }

    static object Arg(Hashtable args, string name)
    {
        foreach (DictionaryEntry e in args)
            if (string.Equals(e.Key as string, name, StringComparison.OrdinalIgnoreCase))
                return e.Value;
        return null;
    }

    static iTween Launch(GameObject target, Kind kind, Hashtable args)
    {
        foreach (iTween old in target.GetComponents<iTween>())
        {
            if (old.kind == kind && !old.stopped)
            {
                old.stopped = true;
                Destroy(old);
            }
        }
        iTween tw = target.AddComponent<iTween>();
        tw.kind = kind;
        object v = Arg(args, "islocal");
        tw.isLocal = v != null && Convert.ToBoolean(v);
        v = Arg(args, "time");
        tw.time = v != null ? Convert.ToSingle(v) : 1f;
        v = Arg(args, "easetype");
        tw.inOutExpo = v is EaseType && (EaseType)v == EaseType.easeInOutExpo;
        tw.onComplete = Arg(args, "oncomplete") as string;
        tw.onCompleteTarget = Arg(args, "oncompletetarget") as GameObject;
        tw.onCompleteParams = Arg(args, "oncompleteparams");
        return tw;
    }

    Vector3 GetPosition()
    {
        return isLocal ? transform.localPosition : transform.position;
    }

    void SetPosition(Vector3 p)
    {
        if (isLocal)
            transform.localPosition = p;
        else
            transform.position = p;
    }

    void Update()
    {
        if (stopped)
            return;
        elapsed += Time.deltaTime;
        float t = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
        Apply(t);
        if (t < 1f)
            return;
        stopped = true;
        Destroy(this);
        if (!string.IsNullOrEmpty(onComplete))
        {
            GameObject receiver = onCompleteTarget != null ? onCompleteTarget : gameObject;
            receiver.SendMessage(onComplete, onCompleteParams, SendMessageOptions.DontRequireReceiver);
        }
    }

    void Apply(float t)
    {
        float e = Ease(t);
        switch (kind)
        {
            case Kind.Move:
                SetPosition(t >= 1f ? to : Vector3.Lerp(from, to, e));
                break;
            case Kind.Rotate:
                Quaternion r = t >= 1f ? toRot : Quaternion.Slerp(fromRot, toRot, e);
                if (isLocal)
                    transform.localRotation = r;
                else
                    transform.rotation = r;
                break;
            case Kind.Scale:
                transform.localScale = t >= 1f ? to : Vector3.Lerp(from, to, e);
                break;
            case Kind.Shake:
                if (t >= 1f)
                {
                    SetPosition(from);
                }
                else
                {
                    Vector3 offset = new Vector3(UnityEngine.Random.Range(-amount.x, amount.x),
                        UnityEngine.Random.Range(-amount.y, amount.y), UnityEngine.Random.Range(-amount.z, amount.z));
                    SetPosition(from + offset * (1f - t));
                }
                break;
        }
    }

    float Ease(float t)
    {
        if (!inOutExpo || t <= 0f || t >= 1f)
            return t;
        return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
    }
}
