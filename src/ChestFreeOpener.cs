/*
 * Runs the free-chest popup: each time it is shown, it resets to a dark, closed chest. It then
 * shows either an open button (when giftFree is positive) or a countdown with a rewarded-video or
 * no-video button. Opening, directly or after a rewarded ad, plays a timed tween sequence and then
 * calls AppearGift. AppearGift uses a repeating FreeChestRaw schedule to decide between a
 * coin-priced skin the player lacks and coins, then starts the next free box. giftState and
 * coinsAmmount, written by AppearGift, are what ClaimGift later hands to StartCanvasController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ChestFreeOpener : MonoBehaviour {

	[SerializeField]
	StartCanvasController startCanvasController;

	[SerializeField]
	Guns guns;

	[SerializeField]
	MeshFilter gunMF;

	[SerializeField]
	Image chestShadowImg, chestImg, gunImg, flashImg, closerImg;

	[SerializeField]
	Button closerBtn, closeBtn;

	[SerializeField]
	RectTransform pattern;

	[SerializeField]
	Text nameText, chestTimeText, giftCoinsText;

	[SerializeField]
	GameObject chestTimeNodeGO, videoOpenBtnGO, noVideoOpenBtnGO, openBtnGO, claimBtnGO, giftCoinsGO, sharingAddGO;

    [SerializeField]
    Material gunChestMat;

	[SerializeField]
	Color normalCloserColor;

	/// <summary>
	/// ResetNode sets this back to 0 and AppearGift sets 1 or 2, so a ClaimGift before any opening
	/// reports a non-coin reward.
	/// </summary>
	int giftState; // 0 - nothing, 1 - gun skin, 2 - coins
	/// <summary>
	/// Written only on the coins branch; after a skin reward it keeps an older value, but ClaimGift
	/// then passes the coin flag as false.
	/// </summary>
	int coinsAmmount;
	string gunString;

	DataManager dm;

	void Awake () {
		dm = DataManager.instance;
	}

	void OnEnable () {
		dm.screenState = DataManager.ScreenState.Menu;
		dm.popupOpened = true;
		// ResetNode disables closerBtn, so it must run before closerBtn is re-enabled on the next
		// line.
		ResetNode ();
		closerBtn.interactable = true;
		closerImg.color = normalCloserColor;
		AudioController.instance.PlayPopUpUp ();
	}

	void OnDisable () {
		AudioController.instance.PlayPopUpDown ();
	}

	/// <summary>
	/// Switches to video-only mode: the countdown is hidden, the outer closer is darkened and
	/// disabled, and only the close and video buttons remain usable.
	/// </summary>
	public void OpenAsAd () {
		closerImg.color = Color.black;
		chestTimeNodeGO.SetActive (false);
		closerBtn.interactable = false;
		closeBtn.interactable = true;
		closeBtn.gameObject.SetActive (true);
		videoOpenBtnGO.SetActive (true);
		noVideoOpenBtnGO.SetActive (false);
	}

	/// <summary>
	/// When run as a coroutine, it reveals and enables the close button three seconds later.
	/// </summary>
	IEnumerator CloseAppear () {
		yield return new WaitForSeconds (3);
		closeBtn.gameObject.SetActive (true);
		closeBtn.interactable = true;
	}

	/// <summary>
	/// Running tweens are killed before scale, rotation and colour are reset, so a tween left from
	/// an earlier opening cannot overwrite them; the black chest images are the closed-chest look
	/// that OpenChestRoutine fades to white.
	/// </summary>
	void ResetNode () {
		giftState = 0;
		closerBtn.interactable = false;
		nameText.text = "FREE BOX";
        pattern.sizeDelta = new Vector2(768, 112);
        giftCoinsGO.SetActive (false);
		gunImg.gameObject.SetActive (false);
		closeBtn.gameObject.SetActive (true);
		closeBtn.interactable = true;
		flashImg.gameObject.SetActive (false);
		chestShadowImg.gameObject.SetActive (true);
		flashImg.color = Color.white;
		chestImg.DOKill ();
		chestShadowImg.DOKill ();
		chestShadowImg.transform.DOKill ();
		chestShadowImg.transform.localScale = Vector3.one;
		chestShadowImg.transform.eulerAngles = Vector3.zero;
		chestShadowImg.color = Color.black;
		chestImg.color = Color.black;
		claimBtnGO.SetActive (false);
		// A non-positive giftFree means no free chest is ready: the countdown is shown and the
		// video button appears only when there is internet and a rewarded ad for "p_open_chest";
		// otherwise the no-video button appears.
		if (DataManager.instance.giftFree <= 0) {
			chestTimeNodeGO.SetActive (true);
			openBtnGO.SetActive (false);
			if (DataManager.instance.IsInternetAvailable () && ELBELIA.AdsManager.Instance.IsRewardedAdAvailable("p_open_chest")) {
				videoOpenBtnGO.SetActive (true);
				noVideoOpenBtnGO.SetActive (false);
			} else {
				videoOpenBtnGO.SetActive (false);
				noVideoOpenBtnGO.SetActive (true);
			}
		} else {
			chestTimeNodeGO.SetActive (false);
			videoOpenBtnGO.SetActive (false);
			openBtnGO.SetActive (true);
			noVideoOpenBtnGO.SetActive (false);
		}
	}

	public void OpenChest () {
		ResetNode ();
		StartCoroutine (OpenChestRoutine ());
	}

	/// <summary>
	/// Offline it returns with no change; the ad callback opens the chest only when rewardReceived
	/// is true.
	/// </summary>
	public void WatchVideo () {
		if (!DataManager.instance.IsInternetAvailable ()) {
			return;
		}
		ELBELIA.AdsManager.Instance.StartRewardedAd("p_open_chest", (adPlace, rewardReceived) => {
			if(rewardReceived){
                pattern.sizeDelta = new Vector2(898, 112);
                closeBtn.gameObject.SetActive (true);
                OpenChest ();
            }
		});
	}

	/// <summary>
	/// Timeline: at 0s the chest and shadow start a 5s fade to white while the shadow shrinks to
	/// 0.7 and shakes; at 2s the shadow pops toward scale 2; at 2.05s the flash appears, the shadow
	/// hides and the reward is chosen; at 2.35s the flash fades out over 1s.
	/// </summary>
	IEnumerator OpenChestRoutine () {
		AudioController.instance.PlayChestOpen ();
		closeBtn.interactable = true;
		closerBtn.interactable = true;
		videoOpenBtnGO.SetActive (false);
		openBtnGO.SetActive (false);
		claimBtnGO.SetActive (false);
		noVideoOpenBtnGO.SetActive (false);
		chestTimeNodeGO.SetActive (false);
		chestImg.DOColor (Color.white, 5);
		chestShadowImg.DOColor (Color.white, 5);
		chestShadowImg.transform.DOScale (0.7f, 2);
		chestShadowImg.transform.DOShakeRotation (2, 30, 10, 30, true);
		yield return new WaitForSeconds (2);
		chestShadowImg.transform.DOScale (2, 0.2f).SetEase (Ease.OutSine);
		yield return new WaitForSeconds (0.05f);
		flashImg.gameObject.SetActive (true);
		chestShadowImg.gameObject.SetActive(false);
		AppearGift ();
		yield return new WaitForSeconds (0.3f);
		flashImg.DOColor (new Color(1, 1, 1, 0), 1);
		yield return 0;
	}

	public void UpdateTime (string time) {
		chestTimeText.text = time;
	}

	/// <summary>
	/// A visible claim button means a revealed reward is still unclaimed, so it is claimed before
	/// the node switches to its open-button state.
	/// </summary>
	public void GiftReady () {
		if (claimBtnGO.activeInHierarchy)
			ClaimGift ();
		
		videoOpenBtnGO.SetActive (false);
		openBtnGO.SetActive (true);
		claimBtnGO.SetActive (false);
		chestTimeNodeGO.SetActive (false);
	}

	public void ClaimGift () {
		startCanvasController.GetGift (claimBtnGO.transform, giftState == 2 ? true : false, coinsAmmount);
	}

	void AppearGift () {
		nameText.text = "REWARD";
        pattern.sizeDelta = new Vector2(898, 112);
        closeBtn.gameObject.SetActive (false);
		claimBtnGO.SetActive (true);
	    // random gun
        int rawLen = RSettings.GetIntArray("FreeChestRaw").Length;
        int rawVal = RSettings.GetIntArray("FreeChestRaw")[DataManager.instance.freeChestCount % rawLen];
        DataManager.instance.freeChestCount ++;

		if (rawVal == 2) {
			List<string> availGuns = new List<string> ();
			for (int i = 0; i < guns.guns.Length; i++) {
				int globalIndex = guns.guns [i].globalIndex;
				// A skin is a candidate when its entry in the gun's "_SKINS" price list contains
				// "coins" and GetGunSkin returns 0; it is stored as "gunIndex-skinIndex" and
				// parsed back after the random pick.
				string[] skinPrices = RSettings.GetString (guns.guns [i].name + "_SKINS").Split (',');
				for (int j = 0; j < guns.guns [i].skins.Length; j++) {
					if (skinPrices [j].Contains ("coins") && DataManager.instance.GetGunSkin (globalIndex, j) == 0)
						availGuns.Add (i + "-" + j);
				}
			}
			// With no candidates giftState stays 0, so the coin branch below runs instead.
			if (availGuns.Count > 0) {
				giftState = 1;
				int randomIndex = UnityEngine.Random.Range (0, availGuns.Count);
				int gunIndex = int.Parse (availGuns [randomIndex].Split ('-') [0]);
				int skinIndex = int.Parse (availGuns [randomIndex].Split ('-') [1]);
				Debug.Log (guns.guns [gunIndex].name + "_" + guns.guns [gunIndex].skins [skinIndex].index);
				gunMF.mesh = guns.guns [gunIndex].mesh;
				gunChestMat.mainTexture = guns.guns [gunIndex].skins [skinIndex].skin;
				gunChestMat.SetTexture ("_ToonMask", guns.guns [gunIndex].materialMask);
				sharingAddGO.gameObject.SetActive (false);
				gunImg.gameObject.SetActive (true);
				gunMF.transform.eulerAngles = Vector3.zero;
				// After the yaw is zeroed, it adds five full turns plus 25 degrees over 4s with an
				// elastic ease, ending at 25 degrees.
				gunMF.transform.DORotate (new Vector3 (0, 360 * 5 + 25, 0), 4, RotateMode.LocalAxisAdd).SetEase (Ease.OutElastic, 1, 1);
				gunChestMat.SetFloat ("_Fade", 1);
				gunChestMat.DOFloat (0, "_Fade", 4);
                // Ownership is stored under the gun's globalIndex, while the notification and
                // tempGunOpen use the local array index.
                DataManager.instance.SetGunSkin(guns.guns [gunIndex].globalIndex, skinIndex, 1);
                AddToNotif(gunIndex, skinIndex);
                DataManager.instance.tempGunOpen = gunIndex;
            }
		}
		if (giftState == 0) {
			// Picks a uniformly random entry from FreeGiftAmmount and credits it to curCoins here,
			// at reveal time.
			coinsAmmount = RSettings.GetIntArray ("FreeGiftAmmount") [UnityEngine.Random.Range (0, RSettings.GetIntArray ("FreeGiftAmmount").Length)];
			DataManager.instance.curCoins += coinsAmmount;
			giftState = 2;
			giftCoinsGO.SetActive (true);
			giftCoinsText.text = coinsAmmount.ToString ();
		}
		// With giftFree at 0, ResetNode takes the countdown branch until giftFree becomes positive
		// again.
		DataManager.instance.giftFree = 0;
		startCanvasController.RunNewFreeLootBox ();
    }

	/// <summary>
	/// Arrays have fixed length, so the stored list is copied into one slot longer with "gun-skin"
	/// appended; duplicates are not checked.
	/// </summary>
	void AddToNotif(int gunIndex, int skinIndex)
    {
        string[] notifs = DataManager.instance.gunsSkinsNotifs;
        string[] newNotifs = new string[notifs.Length + 1];
        for (int i = 0; i < notifs.Length; i++)
        {
            newNotifs[i] = notifs[i];
        }
        newNotifs[notifs.Length] = gunIndex + "-" + skinIndex;
        DataManager.instance.gunsSkinsNotifs = newNotifs;
        startCanvasController.UpdGunNotif();
    }

}
