using System.Collections;
using UnityEngine;

/// <summary>
/// Intro slide of a general entering the battle (prefab/fight/GeneralsDebut): the face slides in
/// from the general's side (own generals from the left, enemies from the right) with the tips
/// text from the other side, holds, and slides back out. isRunning is true from activation until
/// the slide is over; BattleMain waits on it.
/// </summary>
public class EnemyGeneralsDebut : MonoBehaviour
{
    public bool isMyArmy;
    public bool isRunning;

    public float slideTime = 0.3f;
    public float holdTime = 1.5f;
    public float offset = 800f;

    void OnEnable()
    {
        isRunning = true;
        StartCoroutine(Play());
    }

    void OnDisable()
    {
        isRunning = false;
    }

    IEnumerator Play()
    {
        // One frame lets BattleMain set isMyArmy after instantiating the prefab.
        yield return null;
        Transform face = transform.FindChild("faceContainer");
        Transform tips = transform.FindChild("tipsContainer");
        float side = isMyArmy ? -1f : 1f;

        Slide(face, new Vector3(side * offset, 0f, 0f), true);
        Slide(tips, new Vector3(-side * offset, 0f, 0f), true);
        yield return new WaitForSeconds(slideTime + holdTime);

        Slide(face, new Vector3(side * offset, 0f, 0f), false);
        Slide(tips, new Vector3(-side * offset, 0f, 0f), false);
        yield return new WaitForSeconds(slideTime);

        isRunning = false;
    }

    /// <summary>
    /// Moves a part between its place and the place shifted by shift: in from there, or out to
    /// there.
    /// </summary>
    void Slide(Transform part, Vector3 shift, bool slideIn)
    {
        if (part == null) return;
        TweenPosition tp = NGUITools.AddMissingComponent<TweenPosition>(part.gameObject);
        if (slideIn)
        {
            tp.to = part.localPosition;
            tp.from = part.localPosition + shift;
        }
        else
        {
            tp.from = part.localPosition;
            tp.to = part.localPosition + shift;
        }
        tp.duration = slideTime;
        tp.ResetToBeginning();
        tp.PlayForward();
    }
}
