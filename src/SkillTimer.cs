using System;
using UnityEngine;

/// <summary>
/// Timer on a skill-effect prefab. From the moment the effect spawns it counts battle time: at
/// highTime (the impact) it raises highEvent, at lifeTime it raises disappearEvent and removes the
/// effect. speed (travel speed of the projectile, 0 = none) and effects (hit-effect name, empty =
/// none) are read by BattleSkillController to time per-target hits itself.
/// </summary>
public class SkillTimer : MonoBehaviour
{
    public float speed = 0f;
    public string effects = string.Empty;
    public float highTime = 0.5f;
    public float lifeTime = 2f;

    public event Action highEvent;
    public event Action disappearEvent;

    private float elapsed = 0f;
    private bool highFired = false;
    private bool disappeared = false;

    void Update()
    {
        if (disappeared) return;
        // Scaled time, so a paused battle pauses the skill too.
        elapsed += Time.deltaTime;
        if (!highFired && elapsed >= highTime)
        {
            highFired = true;
            if (highEvent != null)
            {
                highEvent();
            }
        }
        // The effect never ends before its impact.
        if (highFired && elapsed >= Mathf.Max(lifeTime, highTime))
        {
            disappeared = true;
            if (disappearEvent != null)
            {
                disappearEvent();
            }
            Destroy(gameObject);
        }
    }
}
