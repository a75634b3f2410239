/*
 * Draws a value as a row of maxValue (20) small progress bars, one per unit. Whole units fill bars
 * completely and the fractional remainder partly fills the next bar. Awake finds the
 * "value_sprite" template, Start clones it maxValue times and lays the clones out, and the layout
 * reruns whenever the widget changes. LateUpdate redraws only when value differs from the last
 * drawn value.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleSkillBar : MonoBehaviour
{

    private UIWidget widget;

    private GameObject valueSpritePrefab;

    private float mValue;
    public float value;

    private int sidePadding = 23;

    private int centerSplit = 2;

    private int maxValue = 20;

    private List<UIProgressBar> values = new List<UIProgressBar>();


    void Awake()
    {
        widget = GetComponent<UIWidget>();

        valueSpritePrefab = transform.FindChild("value_sprite").gameObject;
    }

    // Use this for initialization
    void Start()
    {
        init();
        widget.onChange += reposition;
    }

    private void init()
    {
        for (int i = 0; i < maxValue; i++)
        {
            GameObject go = createSprite();
            values.Add(go.GetComponent<UIProgressBar>());
        }
        reposition();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (mValue != value)
        {
            // E.g. value 3.4 fills bars 0 to 2, sets bar 3 to 0.4 and empties the rest; value 20
            // fills every bar and skips the remainder step.
            int count = Mathf.FloorToInt(value);
            float lastValue = value - count;

            int tempIndex = 0;
            for (int i = 0; i < count; i++)
            {
                setSpriteValue(values[i],1.0f);
                tempIndex = i + 1;
            }

            if (count < maxValue)
            {
                setSpriteValue(values[tempIndex],lastValue);
                tempIndex++;

                for (int j = tempIndex; j < maxValue; j++)
                {
                    setSpriteValue(values[j],0.0f);
                }
            }
            mValue = value;
        }
    }

    private void setSpriteValue(UIProgressBar progress,float val)
    {
        progress.value = val;
    }

    private void reposition()
    {
        // For now we will assume a horizontal progress bar, and just calculate padding.
        int w = widget.width;
        int half = w / 2;
        // Splits the widget width, minus side padding on both sides and three group gaps, evenly
        // over maxValue bars; e.g. width 500 gives round((500 - 46 - 6) / 20) = 22.
        int width = Mathf.RoundToInt((float) (w - sidePadding*2 - centerSplit*3)/(float) maxValue);
        int added = sidePadding + width / 2;

        Vector3 pos = new Vector3(0, -2, 1);

        for (int i = 0; i < maxValue; ++i)
        {
            // A gap of centerSplit is inserted before bars 5, 10 and 15, giving four groups of
            // five.
            if (i > 0 && i % 5 == 0)
            {
                added += centerSplit;
            }
            // Positions are made relative to the widget centre by subtracting half the width.
            pos.x = added - half;
            values[i].transform.localPosition = pos;
            values[i].GetComponent<UISprite>().width = width;
            values[i].gameObject.SetActive(true);
            added += width;
        }
    }

    private GameObject createSprite()
    {
        return NGUITools.AddChild(this.gameObject, valueSpritePrefab);
    }
}
