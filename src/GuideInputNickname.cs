/*
 * Component with an empty constructor and no other members.
 */
using UnityEngine;

public class GuideInputNickname : MonoBehaviour
{
    public GuideInputNickname()
    {

    }

}
