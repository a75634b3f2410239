/*
 * Forwards Unity trigger enter and exit on a range area to assignable delegates, which InitRange
 * points at the controller's handlers. An unassigned delegate makes its callback do nothing.
 */
using UnityEngine;

public class BattleSkillRange : MonoBehaviour
{
    public delegate void OnTriggerEnterEvent(Collider other);
    public delegate void OnTriggerExitEvent(Collider other);

    public OnTriggerEnterEvent triggerEnterEvent;
    public OnTriggerExitEvent triggerExitEvent;


    void OnTriggerEnter(Collider other)
    {
        if(triggerEnterEvent!=null)
        {
            triggerEnterEvent(other);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (triggerExitEvent != null)
        {
            triggerExitEvent(other);
        }
    }
}
