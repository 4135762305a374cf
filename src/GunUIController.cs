/*
 * Styles a row of gun buttons and one preview mesh from DataManager's allGuns and curSkin.
 * curTouchGunIndex is the focused button. It is seeded from curSkin in Start and SwitchOnGuns and
 * set by GunBtnTouched, which also forwards the choice to StartCanvasController. UpdateBtns
 * restyles every button and, for the focused one, swaps the preview mesh, material and height. The
 * button, icon, sprite, material, mesh and height arrays are read by allGuns index, so each needs
 * at least allGuns.Count entries.
 */
using UnityEngine;
using EasyButtons;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class GunUIController : MonoBehaviour {
    private DataManager dm;

    [SerializeField] private StartCanvasController scc;

    [SerializeField] private Sprite spriteBtnNormal;
    [SerializeField] private Sprite spriteBtnSelect;

    [SerializeField] private Image[] gunBtnImg;
    [SerializeField] private Image[] gunIconImg;
    [SerializeField] private Sprite[] gunBtnSprOn;
    [SerializeField] private Sprite[] gunBtnSprOff;
    [SerializeField] private Material[] gunMats;
    [SerializeField] private Mesh[] gunMesh;
    [SerializeField] private MeshFilter gunMeshFilter;
    [SerializeField] private MeshRenderer gunMeshRenderer;
    [SerializeField] private int[] gunPosY;
    [SerializeField] private Color spriteBtnColorOn;
    [SerializeField] private Color spriteBtnColorOff;
    [SerializeField] private Color spriteBtnColorSelect;

    private int curTouchGunIndex;

    private int btnWidthNormal = 196;
    private int btnWidthSelect = 252;

    /// <summary>
    /// This is the shared preview position. Only y is replaced per gun; x 0 and z -535 are kept.
    /// </summary>
    private Vector3 gPos = new Vector3(0,0,-535);

    // Use this for initialization
    void Start () {
        // The focused button starts on the equipped skin.
        dm = DataManager.instance;

        curTouchGunIndex = dm.curSkin;
    }

    public void SwitchOffGuns() {
        gunMeshFilter.gameObject.SetActive(false);
    }

    public void SwitchOnGuns() {
        // SwitchOnGuns can run before Start has cached dm, so the manager is fetched on demand.
        if (dm == null) {
            dm = DataManager.instance;
        }
        gunMeshFilter.gameObject.SetActive(true);
        curTouchGunIndex = dm.curSkin;
        UpdateBtns();
    }

    public void GunBtnTouched(int index) {
        curTouchGunIndex = index;
        scc.UpdateGun(index);
        UpdateBtns();
    }

    /// <summary>
    /// Sets _Fade to 1 and tweens it back to 0 over half a second. The change is on the material
    /// object in gunMats, which UpdateBtns also assigns to the preview renderer.
    /// </summary>
    public void FlashGun(int index) {
        gunMats[index].SetFloat("_Fade", 1f);
        gunMats[index].DOFloat(0f, "_Fade", 0.5f);
    }

    public void UpdateGuns() {
        UpdateBtns();
    }

    /// <summary>
    /// If curTouchGunIndex matches no index, the preview keeps its previous mesh and material.
    /// </summary>
    private void UpdateBtns() {
        if (dm == null) {
            dm = DataManager.instance;
        } 
        for (int i = 0; i < dm.allGuns.Count; i++)
        {
            // A value of 0 gets the Off icon and Off colour. Any other value gets the On set and
            // can carry the equipped highlight below.
            if (dm.allGuns[i] == 0) {
                if (curTouchGunIndex == i) {
                    gunBtnImg[i].sprite = spriteBtnSelect;
                    gunBtnImg[i].color = spriteBtnColorSelect;
                    gunIconImg[i].sprite = gunBtnSprOff[i];
                    gunBtnImg[i].rectTransform.sizeDelta = new Vector2(btnWidthSelect, btnWidthSelect);
                    // Only the focused gun moves the preview. Its height comes from gunPosY at the
                    // same index.
                    gPos.y = gunPosY[i];
                    gunMeshRenderer.transform.localPosition = gPos;
                    gunMeshRenderer.material = gunMats[i];
                    gunMeshFilter.mesh = gunMesh[i];
                } else {
                    gunBtnImg[i].sprite = spriteBtnNormal;
                    gunBtnImg[i].color = spriteBtnColorOff;
                    gunIconImg[i].sprite = gunBtnSprOff[i];
                    gunBtnImg[i].rectTransform.sizeDelta = new Vector2(btnWidthNormal, btnWidthNormal);
                }
                
            } else {
                if (curTouchGunIndex == i) {
                    gunBtnImg[i].sprite = spriteBtnSelect;
                    gunBtnImg[i].color = spriteBtnColorSelect;
                    gunIconImg[i].sprite = gunBtnSprOn[i];
                    gunBtnImg[i].rectTransform.sizeDelta = new Vector2(btnWidthSelect, btnWidthSelect);
                    gPos.y = gunPosY[i];
                    gunMeshRenderer.transform.localPosition = gPos;
                    gunMeshRenderer.material = gunMats[i];
                    gunMeshFilter.mesh = gunMesh[i];
                } else {
                    gunBtnImg[i].sprite = spriteBtnNormal;
                    gunBtnImg[i].color = spriteBtnColorOn;
                    gunIconImg[i].sprite = gunBtnSprOn[i];
                    gunBtnImg[i].rectTransform.sizeDelta = new Vector2(btnWidthNormal, btnWidthNormal);
                }
                // The equipped gun keeps the select colour even when it is not focused. It still
                // has the normal sprite and size, which tell it apart from the focused button.
                if (dm.curSkin == i) {
                    gunBtnImg[i].color = spriteBtnColorSelect;
                }
                
            }
        }
    }

    
}
