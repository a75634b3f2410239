/*
 * Flips value on each UIButton click, plays the sprite's TweenPosition forward or back to match,
 * then runs onChange; Start snaps the sprite to the tween's end when value begins true.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleButton : MonoBehaviour
{	
	public bool value;
    public UISprite sprite;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private TweenPosition tw;

    void Start()
    {
        tw = sprite.GetComponent<TweenPosition>();
        EventDelegate.Add(GetComponent<UIButton>().onClick, Toggle);
        InitSpritePostion();
    }

    private void InitSpritePostion()
    {
        if (value)
            tw.value = tw.to;
    }

    void Toggle()
    {
        value = !value;
        tw.Play(value);
        if (EventDelegate.IsValid(onChange)) EventDelegate.Execute(onChange);
    }
}
