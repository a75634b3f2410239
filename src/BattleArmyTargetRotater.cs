/*
 * Spins the object five degrees about its up axis each frame.
 */
using UnityEngine;

public class BattleArmyTargetRotater : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        transform.Rotate(Vector3.up * 5);
    }
}
