/*
 * Spins its object on all three axes at a frame-rate-independent rate per second.
 */
using System;
using UnityEngine;

public class ActRotatorExample:MonoBehaviour
{
    [Range(1, 100)]
    public float speed=5;
    void Update()
    {
        this.transform.Rotate(speed*Time.deltaTime, speed*Time.deltaTime, speed*Time.deltaTime);
    }
}
