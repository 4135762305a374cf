/*
 * Runs the star-chest popup: the chest stays locked, with star images lit for each star collected,
 * until curChestStars reaches 10. Opening logs an analytics event and plays the same 2.35s tween
 * timeline as the free chest. AppearGift spends 10 stars and follows a repeating StarChestRaw
 * schedule to give either a coin-priced skin the player lacks or coins from StarGiftAmmount.
 * ClaimGift passes the resulting giftState and coinsAmmount to GetStarsGift. Unlike the free
 * chest, it has no countdown or ads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ChestStarOpener : MonoBehaviour {

	[SerializeField]
	StartCanvasController startCanvasController;

    [SerializeField]
    Guns guns;

    [SerializeField]
    MeshFilter gunMF;

    [SerializeField]
	Image chestShadowImg, chestImg, gunImg, flashImg;

	[SerializeField]
	Button closerBtn;

	[SerializeField]
	RectTransform pattern;

	[SerializeField]
	Text nameText, giftCoinsText;

	[SerializeField]
	GameObject openBtnGO, lockedBtnGO, claimBtnGO, giftCoinsGO, closeGO, sharingAddGO;

    [SerializeField]
    Material gunChestMat;

	[SerializeField]
	Image[] stars;

	[SerializeField]
	Color starReadyColor, starWaitColor;

	/// <summary>
	/// Set to 0 by ResetNode and to 1 or 2 by AppearGift; ClaimGift reads only whether it equals 2.
	/// </summary>
	int giftState; // 0 - nothing, 1 - gun skin, 2 - coins
	int coinsAmmount;
	string gunString;

	void Start(){
	}

	void OnEnable () {
		DataManager.instance.popupOpened = true;
		DataManager.instance.screenState = DataManager.ScreenState.Menu;
		ResetNode ();
		closerBtn.interactable = true;
		AudioController.instance.PlayPopUpUp ();
	}

	void OnDisable () {
		AudioController.instance.PlayPopUpDown ();
	}

	/// <summary>
	/// Ends with UpdateStars, so the locked or open button always matches the current star count
	/// after a reset.
	/// </summary>
	void ResetNode () {
		giftState = 0;
		closerBtn.interactable = false;
        nameText.text = "STAR BOX";
        pattern.sizeDelta = new Vector2(768, 112);
        giftCoinsGO.SetActive (false);
		gunImg.gameObject.SetActive (false);
		closeGO.SetActive (true);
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
		UpdateStars ();
	}

	/// <summary>
	/// Below 10 stars, every image gets the wait colour and then the first curChestStars are lit,
	/// for example 7 gives stars 0 to 6 ready and the rest waiting; at 10 or more only the buttons
	/// switch and the star colours stay as they were.
	/// </summary>
	public void UpdateStars () {
		if(DataManager.instance.curChestStars < 10){
            lockedBtnGO.SetActive(true);
            openBtnGO.SetActive(false);
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i].color = starWaitColor;
            }
            for (int i = 0; i < DataManager.instance.curChestStars; i++)
            {
                stars[i % 10].color = starReadyColor;
            }
        }
        else
        {
            lockedBtnGO.SetActive(false);
            openBtnGO.SetActive(true);
        }
	}

	public void OpenChest () {
		// Logs starChestCount + 1, the number this opening will get, before AppearGift increments
		// the counter.
		Singleton<AnalyticsManager>.Instance.LogHMGameEvent(LogKeys.StarChestOpened, (DataManager.instance.starChestCount + 1).ToString());
		ResetNode ();
		StartCoroutine (OpenChestRoutine ());
	}

	/// <summary>
	/// Hides both locked and open buttons so the chest cannot be opened again during the animation;
	/// the reward is chosen at 2.05s.
	/// </summary>
	IEnumerator OpenChestRoutine () {
		AudioController.instance.PlayChestOpen ();
		lockedBtnGO.SetActive(false);
		openBtnGO.SetActive (false);
		claimBtnGO.SetActive (false);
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

	public void ClaimGift () {
		startCanvasController.GetStarsGift (claimBtnGO.transform, giftState == 2 ? true : false, coinsAmmount);
	}

	void AppearGift () {
		// Stars are spent at reveal, for example 13 stars leave 3, and the star display is
		// refreshed right away.
		DataManager.instance.curChestStars -= 10;
		startCanvasController.UpdateChestStars();
        nameText.text = "REWARD";
        pattern.sizeDelta = new Vector2(898, 112);
        closeGO.SetActive (false);
		claimBtnGO.SetActive (true);
        // random gun
        int rawLen = RSettings.GetIntArray("StarChestRaw").Length;
        // Same cycle rule as the free chest, but indexed by starChestCount: with {2,1} and count
        // 2, index 0 gives value 2 and a skin attempt.
        int rawVal = RSettings.GetIntArray("StarChestRaw")[DataManager.instance.starChestCount % rawLen];
        DataManager.instance.starChestCount++;

        if (rawVal == 2) {
			List<string> availGuns = new List<string> ();
			for (int i = 0; i < guns.guns.Length; i++) {
				int globalIndex = guns.guns [i].globalIndex;
				string[] skinPrices = RSettings.GetString (guns.guns [i].name + "_SKINS").Split (',');
				for (int j = 0; j < guns.guns [i].skins.Length; j++) {
					// Only unowned skins whose price entry contains "coins" are candidates, keyed
					// by the local gun index and the skin index.
					if (skinPrices [j].Contains ("coins") && DataManager.instance.GetGunSkin (globalIndex, j) == 0)
						availGuns.Add (i + "-" + j);
				}
			}
			// An empty candidate list leaves giftState at 0, which sends the reward to the coin
			// branch.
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
				gunMF.transform.DORotate (new Vector3 (0, 360 * 5 + 25, 0), 4, RotateMode.LocalAxisAdd).SetEase (Ease.OutElastic, 1, 1);
				gunChestMat.SetFloat ("_Fade", 1);
				gunChestMat.DOFloat (0, "_Fade", 4);
                // Ownership is saved under globalIndex, while the notification and tempGunOpen
                // keep the local index.
                DataManager.instance.SetGunSkin(guns.guns [gunIndex].globalIndex, skinIndex, 1);
                AddToNotif(gunIndex, skinIndex);
                DataManager.instance.tempGunOpen = gunIndex;
            }
		}
		if (giftState == 0) {
			// Coins come from a random StarGiftAmmount entry and are added to curCoins as soon as
			// they are revealed.
			coinsAmmount = RSettings.GetIntArray ("StarGiftAmmount") [UnityEngine.Random.Range (0, RSettings.GetIntArray ("StarGiftAmmount").Length)];
			DataManager.instance.curCoins += coinsAmmount;
			giftState = 2;
			giftCoinsGO.SetActive (true);
			giftCoinsText.text = coinsAmmount.ToString ();
		}
    }

	/// <summary>
	/// Appends one "gun-skin" entry by copying into a longer array, then asks the canvas to refresh
	/// its gun notification.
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
