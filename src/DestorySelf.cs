/*
 * Destroys its own GameObject m_DelayTime seconds after Start runs.
 */
using UnityEngine;

/// <summary>
/// 摧毁自己 
/// </summary>
public class DestorySelf : MonoBehaviour
{

    public float m_DelayTime ;

    void Start()
    {
        Destroy(this.gameObject, m_DelayTime);
    }
}
