/*
 * Small equipment icon used in lists and suit rows. Start caches its child objects and draws the
 * markers, border and picture from equip, so equip must be set before Start runs; the picture is
 * fetched over the network with a loading marker shown meanwhile. A click opens the item
 * introduction for fragments or the equipment detail popup for other equipment, unless
 * OpenDetailOnClick is false.
 */
using UnityEngine;
using System.Collections;

public class EquipmentIcon : MonoBehaviour
{

    public EquipmentModel equip;
    GameObject goFragment;
    GameObject goTexture;
    GameObject goBorder;
    GameObject goLoading;
    GameObject taoSprite;
    UITexture texture;
    UISprite	spBorder;
	public bool			checkHave;

    NetworkTexture nt;

    public bool isPiece {
        get {
            if (equip == null) {
                return false;
            }
            return equip is EquipmentPieceModel;
        }
    }
    public bool OpenDetailOnClick = true;
     void Start() {
        Transform tran = transform;
        goFragment = tran.FindChild("fragment").gameObject;
        goTexture = tran.FindChild("texture").gameObject;
        goBorder = tran.FindChild("border").gameObject;
        goLoading = tran.FindChild("loading").gameObject;
        taoSprite = tran.FindChild("taoSprite").gameObject;

        texture = goTexture.GetComponent<UITexture>();
        spBorder = goBorder.GetComponent<UISprite>();

        UpdateContent();
    }


     void UpdateContent() {
        if (isPiece) {
            goFragment.SetActive(true);
        }
        if(equip.hasSuite){
            taoSprite.SetActive(true);
        }

		// With checkHave set, equipment that is not owned gets a grey shader and a neutral border;
		// otherwise the border comes from the model's grade.
		if (checkHave && !equip.is_have) {
			texture.shader = Shader.Find("Unlit/Transparent Colored Gray");
			spBorder.spriteName = "outbox_items";

		} else {
			spBorder.spriteName = equip.borderSmallSpriteName;
		}
		StartCoroutine(LoadTexture());
	}

    IEnumerator LoadTexture() {
        // Any earlier network texture is disposed first so a reload does not keep the old one
        // alive.
        DisposeTexture();

        goLoading.SetActive(true);
        nt = new NetworkTexture(equip.smallPic);
        yield return StartCoroutine(nt.Execture());

        texture.mainTexture = nt.texture;

        goLoading.SetActive(false);
        goTexture.SetActive(true);
    }

    void DisposeTexture() {
        if (nt != null) {
            nt.Dispose();
            nt = null;
        }
    }

     void OnDestroy() {
        DisposeTexture();
    }

     void OnClick() {
        if (OpenDetailOnClick) {
            if (equip == null) {
                return;
            }
            if (isPiece) {
                ItemIntroduction.Show(new DropItemModel(equip));
            }
            else {
                EquipmentDetail.Open(equip);
            }
        }
    }
}
