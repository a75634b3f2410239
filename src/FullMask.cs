/*
 * Full-screen mask view that, on Awake, caches its child sprite and that sprite's alpha tween.
 */
using UnityEngine;

public class FullMask : View {

    private UISprite sprite;
    private TweenAlpha ta;

    protected override void Awake() {
        base.Awake();
        sprite = Find<UISprite>("Sprite");
        ta = sprite.GetComponent<TweenAlpha>();
    }

}
