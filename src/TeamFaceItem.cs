/*
 * Sets one of four looks by switching on only the direct children whose names are listed for the
 * current style and switching off every other child. Start applies the style once. LateUpdate
 * applies it again whenever style differs from the last applied one, so a change to the public
 * field shows within the same frame.
 */
using UnityEngine;
using System;

public class TeamFaceItem : View
{
    public Style style = Style.Default;
    private Style _currStyle = Style.Default;

    public enum Style { 
        Default,
        Disabled,
        Enabled,
        Add
    }
    public string text = "";

    void Start() {
        UpdatebyStyle();
    }

    void LateUpdate() {
        if(_currStyle != style) UpdatebyStyle();
    }

    void UpdatebyStyle() {
        // The empty array applies to any value outside the four cases, and then every child is
        // switched off.
        string[] enables = new string[]{};
        switch (style) { 
            case Style.Default:
                enables = new string[] { "bg"};
                break;
            case Style.Disabled:
                enables = new string[] { "bg", "disable_text" };
                break;
            case Style.Add:
                enables = new string[] { "bg", "text" };
                break;
            case Style.Enabled:
                enables = new string[] { "border", "face" };
                break;
        }
        
        foreach (Transform child in transform) {
            // The match is by exact child name. With Disabled, "bg" and "disable_text" come on,
            // and any other child, such as "border" or "face", goes off.
            child.gameObject.SetActive(Array.Exists(enables, name =>{ return name == child.name; }));
        }
        _currStyle = style;
    }
}
