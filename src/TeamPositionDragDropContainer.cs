/*
 * A drop target that carries the team slot index this spot stands for.
 */
using UnityEngine;

public class TeamPositionDragDropContainer:UIDragDropContainer
{
    public int position;
}
