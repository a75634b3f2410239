/*
 * A draggable card for one general on the formation screen. On drop it takes the slot index from
 * the container it now sits in and springs to the slot centre. If dropped on another card, that
 * card moves to the slot this one came from, so the two swap. The parent TeamPositionSetting then
 * saves all positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeamPositionDropItem : UIDragDropItem
{
    /// <summary>
    /// The local offset where every card rests inside its slot.
    /// </summary>
    public static Vector3 centerPosition = new Vector3(0,-18,0);
    [NonSerialized]
    public Transform orgParent;//起始parent
    [NonSerialized]
    public GeneralModel general;//武将信息

    public UILabel lbName;
    public UITexture texPic;
    public UISprite army;
    NetworkTexture nt;

	// Use this for initialization
    protected override void Start()
    {
        base.Start();
        transform.localPosition = centerPosition;
        UpdateGeneral();
	}

    protected override void OnDragDropStart()
    { 
        // Remembers the slot being left, so a displaced card can be moved there.
        orgParent = transform.parent;
        base.OnDragDropStart();    
    }

    void UpdateGeneral()
    {
        // TeamPositionSetting sets general right after creating the card, before Start runs.
        if (general == null) return;
        lbName.text = general.colorName;
        army.spriteName = general.armySpriteName;
        StartCoroutine(LoadPic());
    }

    IEnumerator LoadPic()
    {
        nt = new NetworkTexture(general.png_uri);
        yield return StartCoroutine(nt.Execture());
        texPic.mainTexture=nt.texture;
    }

    void OnDestroy()
    {
        // Releases the downloaded texture when the card is destroyed.
        if (nt != null)
        {
            nt.Dispose();
            nt = null;
        }
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
      
        base.OnDragDropRelease(surface);
        UpdatePosition();
        SpringPosition p=SpringPosition.Begin(this.gameObject, centerPosition, 15);
        TeamPositionDropItem item = surface != null ? surface.GetComponent<TeamPositionDropItem>() : null;
        if (item != null)
        {
            // The card that was hit takes the original slot, and its position is rewritten too, so
            // both generals carry their new index before Save.
            surface.transform.parent = orgParent;
            SpringPosition.Begin(surface, centerPosition, 15);
            item.UpdatePosition();
        }
        TeamPositionSetting setting = NGUITools.FindInParents<TeamPositionSetting>(this.transform);
        if (setting != null)
        {
            setting.Save();
        }
    }

    public void UpdatePosition()
    {
        TeamPositionDragDropContainer p=NGUITools.FindInParents<TeamPositionDragDropContainer>(this.transform);
        // Reads the index from the nearest container above the card.
        general.position = p.position;
    }
}
