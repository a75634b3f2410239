// Stand-in of the effect pack's SM_prefabGenerator (customized in this game): it spawned effect prefabs
// aimed at a target and listed them in justCreated. Effect prefabs are missing art here, so it spawns
// none; it keeps the target that the game sets and the (empty) list the game walks.
using System.Collections.Generic;
using UnityEngine;

public class SM_prefabGenerator : MonoBehaviour
{
    /// <summary>The effect objects this generator has created.</summary>
    public List<GameObject> justCreated = new List<GameObject>();

    Transform target;

    /// <summary>Aims the effects at t (null: no target).</summary>
    public void setTargetTransform(Transform t)
    {
        target = t;
    }
}
