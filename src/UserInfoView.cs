using UnityEngine;

/// <summary>
/// View for the user info test scene; Start and Update are empty.
/// </summary>
public class UserInfoView : View
{
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

}
