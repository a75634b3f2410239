/*
 * UITable whose custom sort only reverses the child order, so rows are laid out last-first.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChatWidgetContentTable : UITable
{
    protected override void Start()
    {
        sorting = Sorting.Custom;
        base.Start();
    }

    protected override void Sort(List<Transform> list)
    {
        list.Reverse();
    }

}
