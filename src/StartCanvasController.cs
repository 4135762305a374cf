/*
 * Drives the start-menu canvas. On start it reads shared state from the DataManager singleton,
 * fills the score, coin and gift labels, requests ads for non-paying users and shows the main
 * node. Button handlers switch between the main, guns, levels and coin-shop nodes and record the
 * current one in screenState, so Escape either returns to the main node or, from the main node,
 * closes open popups or quits. A free-gift countdown seeded from TimeManager runs in Update and
 * makes the gift claimable at zero. Coin changes animate the counter label toward dm.curCoins and
 * fly coin icons to it. Starting a game cancels ads, closes the splash and loads the Game scene
 * after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ELBELIA.AdsManagerSingleton;
using ELBELIA.TimeManagerSingleton;

public class StartCanvasController : MonoBehaviour{
	/// <summary>
	/// Menu means the main node is showing; Window means a full-screen node (guns, levels or coin
	/// shop) has replaced it. BackButtonPressed branches on this value.
	/// </summary>
	private enum ScreenState{
		Undefined,Menu,Window
	}

	private ScreenState screenState;

	/// <summary>
	/// Singleton references cached in Awake; every other method assumes they are set.
	/// </summary>
	DataManager dm;
	AudioController ac;
	InAppManager iap;
	GlobalSplash gs;
	[SerializeField] UIAnimController animController;

	/// <summary>
	/// Gun table indexed by skin slot; UpdGunsSettings overwrites its stats from DataManager
	/// strings during Start.
	/// </summary>
	[SerializeField] Guns guns;
//Nodes...................................
		[Header("Nodes")]
		[SerializeField] GameObject mainNode;
		[SerializeField] GameObject gunsNode;
		[SerializeField] GameObject coinsShopNode;
		[SerializeField] GameObject gunsBtnNode;
		[SerializeField] GameObject lvlsNode;
		[SerializeField] RectTransform giftBtnNode;
		[SerializeField] Button adsBtnNode;
		[SerializeField] Image adsBtnNodeImg;
		[SerializeField] ScrollRect lvlsScroll;
		[SerializeField] VerticalLayoutGroup vlGroup;
		//Gift............................
			[Header("Gift")]
			[SerializeField] GameObject giftNotif;
			[SerializeField] GameObject giftNotifText;
		//Coins...........................
			[Header("COINS")]
			[SerializeField] GameObject coinAddBtn;
			[SerializeField] GameObject coinAddIcon;
			[SerializeField] Text coinsAddText;
			[SerializeField] Transform[] shopCoinsBtn;
			[SerializeField] Text[] shopCoinsText;
			[SerializeField] Text[] shopCoinsCostText;
			[SerializeField] GameObject adsShopNode;
			[SerializeField] HorizontalLayoutGroup shopGroup;
		//Main............................
			[Header("Main")]
			[SerializeField] GameObject logo;
			[SerializeField] GameObject bestScore;
			[SerializeField] GameObject curScore;
			[SerializeField] Text bestScoreText;
			[SerializeField] Text curScoreText;
			[SerializeField] GameObject bestScoreCap;
			[SerializeField] GameObject screenShotNode;
			[SerializeField] Image screenShotImg;
			[SerializeField] GameObject fbBtnNode;
			[SerializeField] Text videoRewardText;
	//Guns Node...............................
		[SerializeField] LevelUIController levelUIController;
			[Header("GUNS")]
			[SerializeField] Text gunName;
			[SerializeField] Text gunBullets;
			[SerializeField] GameObject buyBtn;
			[SerializeField] GameObject selectBtn;
			[SerializeField] GameObject selectedBtn;
			[SerializeField] Text gunBuyCostText;
			[SerializeField] GameObject[] gunsBtnRefs;
			[SerializeField] GunUIController gunUIController;
	//Settings................................
		[Header("SETTINGS")]
		[SerializeField] GameObject soundNode;
		[SerializeField] GameObject musicNode;
		[SerializeField] GameObject notifNode;
		[SerializeField] GameObject fbNode;
		[SerializeField] GameObject rateNode;
		[SerializeField] GameObject howNode;
		[SerializeField] GameObject settingsCloser;
		[SerializeField] Image soundIcon;
		[SerializeField] Image musicIcon;
		[SerializeField] Image notifIcon;
		[SerializeField] Image fbIcon;
		[SerializeField] Sprite[] settingsIcons;
	//Gift....................................
		[Header("GIFT")]
		[SerializeField] GameObject giftReadyNode;
		[SerializeField] GameObject giftWaitNode;
		[SerializeField] Image giftBtnImg;
		[SerializeField] Text giftTimeText;
		[SerializeField] GameObject coinsIconPrefab;	
		[SerializeField] Color giftReadyColor;
		[SerializeField] Color giftWaitColor;
		/// <summary>
		/// Seconds left until the free gift; Update counts it down only while it is positive.
		/// </summary>
		float timeToGift;
		/// <summary>
		/// Starts at -1, a value the rounded countdown never produces, so the first countdown frame
		/// redraws the timer text.
		/// </summary>
		int timeToGiftInt=-1;

	/// <summary>
	/// Decoded screenshot of the last run, kept so ShareResultPressed can share it.
	/// </summary>
	Texture2D ScreenShotTex;
	/// <summary>
	/// Read by BackButtonPressed to close popups before it would quit.
	/// </summary>
	bool coinsOpened;
	bool settingsOpened;
	/// <summary>
	/// Index of the gun shown in the guns node; RentGun and SelectGun act on it.
	/// </summary>
	int curViewGun;

	/// <summary>
	/// Calls JustClose on the splash here; Start calls OpenSplash after the menu is built.
	/// </summary>
	void Awake(){
		dm = DataManager.instance;
		ac = AudioController.instance;
		iap = InAppManager.instance;
		gs = GlobalSplash.instance;
		gs.JustClose ();
	}
	void Start () {
		screenState = ScreenState.Menu;
		// Paying users get no ads. Game-over placements are used when a score was just made, or
		// when the score is zero but the player is heading to the levels list; otherwise the
		// return-to-menu placements.
		if(!dm.userPaying)
		{
			if(dm.curScore==0 && dm.fromHomeToLevels)
			{
				AdsManager.Instance.StartAdAtPlace("p_corner_game_over");
				AdsManager.Instance.StartAdAtPlace("p_game_over");
			}else if(dm.curScore>0)
			{
				AdsManager.Instance.StartAdAtPlace("p_corner_game_over");
				AdsManager.Instance.StartAdAtPlace("p_game_over");
			}
			else
			{
				AdsManager.Instance.StartAdAtPlace("p_corner_main_menu");
				AdsManager.Instance.StartAdAtPlace("p_return_main");
			}
		}
		ac.MusicToMain ();
		coinsAddText.text = dm.curCoins.ToString();
		bestScoreText.text = dm.bestScore.ToString();
		// The coroutine hides the score block for a zero score, or loads the screenshot and counts
		// the label up.
		StartCoroutine(UpdateCurScore());
		UpdateCurScore ();
		// SwitchMain may go straight on to the levels node when dm.fromHomeToLevels is set.
		SwitchMain ();
		RefreshGiftAndRewards ();
		animController.PlayTag (UIAnimController.AnimNodeTag.Start);
		gs.OpenSplash ();
		UpdGunsSettings ();
		CheckFB ();
		// The banner is requested one second later, after the other placements above.
		StartCoroutine (TryShowBanner ());
	}

	IEnumerator TryShowBanner()
	{
		yield return new WaitForSeconds (1f);
		// Skipped when the user is paying or a banner is already on screen.
		if (!dm.userPaying && !AdsManager.Instance.BannerOnScreen)
			AdsManager.Instance.StartAdAtPlace ("p_banner");
	}
	void CheckFB(){
		if (dm.userFBLogged) {
			fbBtnNode.SetActive (false);
		} else {
			fbBtnNode.SetActive (true);
		}
		// Disabling and re-enabling the layout group makes it lay out again after the FB button's
		// visibility changed.
		vlGroup.enabled = false;
		vlGroup.enabled = true;
		UpdateSettings ();
	}
	void UpdGunsSettings(){
		UpdGunSettings (0,dm.Glock_GUN);
		UpdGunSettings (1,dm.Revolver_GUN);
		UpdGunSettings (2,dm.Uzi_GUN);
		UpdGunSettings (3,dm.Shotgun_GUN);
		UpdGunSettings (4,dm.Fnp_GUN);
		UpdGunSettings (5,dm.Mp5_GUN);
		UpdGunSettings (6,dm.Aka_GUN);
		UpdGunSettings (7,dm.Desert_GUN);
		UpdGunSettings (8,dm.Ump_GUN);
		UpdGunSettings (9,dm.Muskete_GUN);
		UpdGunSettings (10,dm.Stricker_GUN);
		UpdGunSettings (11,dm.Blaster_GUN);
	}
	/// <summary>
	/// settings is a comma list of shoot force, bullets, shoot speed and buy cost: "10,12,0.5,300"
	/// gives force 10, 12 bullets, speed 0.5 and cost 300. Fewer than four fields leaves the gun
	/// unchanged and extra fields are ignored. Speed is parsed with the invariant culture so a dot
	/// decimal works on any device locale. A non-numeric field throws, leaving the fields before it
	/// already assigned.
	/// </summary>
	void UpdGunSettings(int i, string settings){
		string[] values = settings.Split (',');
		if (values.Length >= 4) {
				guns.guns[i].shootForce = int.Parse (values [0]);
				guns.guns[i].bullets = int.Parse (values [1]);
				guns.guns[i].shootSpeed = float.Parse(values [2], System.Globalization.CultureInfo.InvariantCulture);
				guns.guns[i].buyCost = int.Parse (values [3]);
			}
	}
	/// <summary>
	/// Subscriptions mirror OnDisable, so a disabled or destroyed menu receives no callbacks.
	/// </summary>
	void OnEnable(){
		InAppManager.OnBoughtCoins += BuyCoinsFromShop;
		DataManager.OnUserLoggedChanged += CheckFB;
		ParseManager.OnUserProgressUpdated += UpdateAfterParse;
		InAppManager.OnBoughtAds += UpdShop;
	}
	void OnDisable(){
		InAppManager.OnBoughtCoins -= BuyCoinsFromShop;
		DataManager.OnUserLoggedChanged -= CheckFB;
		ParseManager.OnUserProgressUpdated -= UpdateAfterParse;
		InAppManager.OnBoughtAds -= UpdShop;
	}
	/// <summary>
	/// On resume the countdown is recomputed from the stored timestamp, since Update did not run
	/// while the app was paused.
	/// </summary>
	void OnApplicationPause(bool pauseStatus){
		if (!pauseStatus) {
			RefreshGiftAndRewards ();
		}
	}
	/// <summary>
	/// With a stored timestamp, the remaining time comes from TimeManager using giftFreeTime, and
	/// zero or less marks the gift ready. With no timestamp a new countdown is started.
	/// </summary>
	void RefreshGiftAndRewards(){
		if (TimeManager.Instance.HasKey (DefaultSettings.KEY_NONGAME_LOOTBOX_FREE_TIME)) {		
		timeToGift = TimeManager.Instance.FireTimeWithTimeInterval (DefaultSettings.giftFreeTime, DefaultSettings.KEY_NONGAME_LOOTBOX_FREE_TIME);
			if (timeToGift <= 0)
				GiftReady ();
			else
				UpdateGift ();
		} else {
			RunNewFreeLootBox ();
		}

		if(!IsADAvaliable())
		{
			adsBtnNode.interactable = false;
			adsBtnNodeImg.color = giftWaitColor;
		}
		// Assumes shopCoinsText has at least as many entries as dm.allCoinsAmmount.
		for(int i =0;i< dm.allCoinsAmmount.Count;i++)
		{
			shopCoinsText[i].text = dm.allCoinsAmmount [i].ToString ();
		}
		videoRewardText.text = dm.videoRewardAmmount.ToString ();
	}
	public void PlayButtonSound(){
		ac.PlayButton ();
	}
	public void PlayPopUpSound(){
		ac.PlayPopUpUp ();
	}
	public void PlayPopDownSound(){
		ac.PlayPopUpUp ();
	}
	public void ConnectToFB(){
		FBHelper.instance.LoginToFB ();
	}
	public void SwitchMain(){
		screenState = ScreenState.Menu;
		mainNode.SetActive (true);
		gunsNode.SetActive (false);
		coinsShopNode.SetActive (false);
		gunsBtnNode.SetActive (true);
		lvlsNode.SetActive (false);
		UpdateGuns ();
		if (dm.fromHomeToLevels) {
			// Before the levels node opens, a native review is requested when dm.curLvl is 2 and
			// allLvls[3] is below zero, or when it is 19 and allLvls[20] is below zero.
			if ((dm.curLvl == 2 && dm.allLvls [3] < 0) || (dm.curLvl == 19 && dm.allLvls [20] < 0)){
				dm.MakeNativeReview();
			}
			// Cleared before SwitchLvls, so a later SwitchMain shows the main node instead of
			// jumping to levels again.
			dm.fromHomeToLevels = false;
			SwitchLvls ();
		}
	}
	public void SwitchGuns(){
		screenState = ScreenState.Window;
		DataManager.instance.LogEvent(LogKeys.GunsShopPressed);
		mainNode.SetActive (false);
		gunsNode.SetActive (true);
		coinsShopNode.SetActive (false);
		gunsBtnNode.SetActive (false);
		gunUIController.SwitchOnGuns ();
		UpdateGun (dm.curSkin);
	}
	public void SwitchLvls(){
		screenState = ScreenState.Window;
		mainNode.SetActive (false);
		gunsNode.SetActive (false);
		coinsShopNode.SetActive (false);
		gunsBtnNode.SetActive (false);
		lvlsNode.SetActive (true);
		levelUIController.UpdateLvls ();
		ScrollToLvl ();
	}
	public void BackToMain(){
		screenState = ScreenState.Menu;
		gunUIController.SwitchOffGuns ();
		lvlsNode.SetActive (false);
		mainNode.SetActive (true);
		gunsNode.SetActive (false);
		coinsShopNode.SetActive (false);
		gunsBtnNode.SetActive (true);
		UpdateGuns ();
	}

	void UpdateAfterParse(){
		gunUIController.UpdateGuns ();
		levelUIController.UpdateLvls ();
	}

	public void LvlBtnPressed(LevelUI lvl){
		// LevelUI numbers start at 1 and dm.curLvl starts at 0: level 5 stores 4.
		dm.curLvl = lvl.levelNumber - 1;
		dm.playLvl = true;
		DataManager.instance.LogEventWithParams (LogKeys.ChallengeModeRun, dm.curLvl.ToString ());
		StartCoroutine (PlayGameRoutine ());
	}

	/// <summary>
	/// Finds the highest index in dm.allLvls with a value of at least 1; the loop stops before
	/// index 0, so 0 is used when none match. Rows hold five levels: index 12 gives row
	/// ceil(13/5)-1 = 2. The offset 256*(row-1) is divided by the scrollable height (content height
	/// minus 1465) and subtracted from 1, because 1 is the top. A 2489-high content and row 2 give
	/// 1 - 256/1024 = 0.75. Row 0 yields a value above 1, which is clamped.
	/// </summary>
	void ScrollToLvl(){
		int lvl = 0;
		for (int i = dm.allLvls.Count - 1; i > 0; i--){
			if (dm.allLvls [i] >= 1) {
				lvl = i;
				break;
			}
		}
		int row = Mathf.CeilToInt ((lvl + 1) / 5f) - 1;

		float totalH = (lvlsScroll.content.rect.height - 1465f);
		float curH = 1 - (28 * (row - 1) + (256-28) * (row - 1)) / totalH;
		if (curH > 1)
			curH = 1;
		if (curH < 0)
			curH = 0;
		lvlsScroll.verticalNormalizedPosition = curH;
	}

	//Actions.................................................................
	void UpdateGift(){
		// A positive giftFree shows the ready node in the ready color, otherwise the waiting node
		// in the wait color.
		if (dm.giftFree > 0) {
			giftReadyNode.SetActive (true);
			giftWaitNode.SetActive (false);

			giftBtnImg.color = giftReadyColor;
		} else {
			giftReadyNode.SetActive (false);
			giftWaitNode.SetActive (true);

			giftBtnImg.color = giftWaitColor;
		}
	}
	/// <summary>
	/// Splits seconds into hours, minutes and seconds: 3725 shows "1H 2MIN" and 125 shows "2M
	/// 5SEC". Negative input is treated as 0. timeToGiftInt is left holding the seconds part.
	/// </summary>
	void UpdateGiftTimer(int time){
		timeToGiftInt = time < 0 ? 0 : time;
		int h = timeToGiftInt / (60 * 60);
		timeToGiftInt = timeToGiftInt % (60 * 60);
		int m = timeToGiftInt / 60;
		timeToGiftInt = timeToGiftInt % (60);
		int s = timeToGiftInt;
		if (h > 0) {
			giftTimeText.text = h + "H " + m + "MIN";
		} else {
			giftTimeText.text = m + "M " + s + "SEC";
		}
	}
	void GiftReady(){
		dm.giftFree = 1;
		UpdateGift ();
	}
	/// <summary>
	/// giftFree is cleared before RunNewFreeLootBox, so that call resets the timestamp and restarts
	/// the countdown.
	/// </summary>
	public void GetGift(){
		if (dm.giftFree > 0) {
			dm.giftFree = 0;
			GetCoinsFromGift (dm.freeGiftAmmount);
			RunNewFreeLootBox ();
			dm.LogEventWithParams (LogKeys.FreeGiftPressed, "READY");
			// If notifications were muted, they are unmuted after a one-second delay.
			if (dm.notifyMute)
				StartCoroutine (AskUserNotif ());
		} else {
			dm.LogEventWithParams (LogKeys.FreeGiftPressed, "WAIT");
		}
	}
	IEnumerator AskUserNotif(){
		yield return new WaitForSeconds(1f);
		dm.notifyMute = false;
	}
	void GetCoinsFromGift(int ammount){
		// The old total is captured before adding so the label counts up from it. The one-second
		// label delay matches when the first flying coin icon arrives.
		int curCoinsAmm = dm.curCoins;
		dm.curCoins += ammount;
		StartCoroutine(TextLabelUpdate(coinsAddText,curCoinsAmm,dm.curCoins,1.0f));
		MakeCoins (giftBtnNode.transform.position);
	}
	/// <summary>
	/// Resets the TimeManager timestamp and the local countdown only while no gift is waiting, then
	/// refreshes the gift button in every case.
	/// </summary>
	void RunNewFreeLootBox(){
		if (dm.giftFree <= 0) {
			timeToGift = DefaultSettings.giftFreeTime;
			TimeManager.Instance.ResetTimeStampForKey (DefaultSettings.KEY_NONGAME_LOOTBOX_FREE_TIME, 0);
		}
		UpdateGift ();
	}

	/// <summary>
	/// When the countdown reaches zero it is pinned at 0 and GiftReady runs once, after which this
	/// block stops running. Adding 0.5 before rounding makes 4.2 seconds left display as 5.
	/// </summary>
	void Update () {
		if (timeToGift > 0) {
			timeToGift -= Time.deltaTime;
			if (timeToGift <= 0) {
				timeToGift = 0;
				GiftReady ();
			}
			int totalSeconds = Mathf.RoundToInt (timeToGift+0.5f);
			if (timeToGiftInt != totalSeconds && timeToGift > 0) {
				UpdateGiftTimer (totalSeconds);
			}
		}
		if (Input.GetKeyDown (KeyCode.Escape)) {
			BackButtonPressed ();
		}
	}


	/// <summary>
	/// In a Window state Escape returns to main. On the main menu it closes the coin shop and
	/// settings if either is open, and quits only when neither is.
	/// </summary>
	void BackButtonPressed(){
		if (screenState == ScreenState.Window) {
			BackToMain ();
		} else if (screenState == ScreenState.Menu) {
			if(coinsOpened || settingsOpened){
				CloseCoins();
				CloseSettings();
				settingsOpened = false;
			}else{
				Application.Quit ();
			}
		}
	}

	/// <summary>
	/// A zero score shows the logo and ends here. Otherwise the stored screenshot bytes are
	/// decoded; LoadImage resizes the 528x528 texture to the image's own size. The label then
	/// counts up from 0, and a best score adds a scale punch and a sound.
	/// </summary>
	IEnumerator UpdateCurScore(){
		if (dm.curScore == 0) {
			curScore.SetActive (false);
			screenShotNode.SetActive (false);
			logo.SetActive (true);
			yield break;
		} else {
			curScore.SetActive (true);
			logo.SetActive (false);
			screenShotNode.SetActive (true);
		}

		var screen = dm.curScreenShot;
		ScreenShotTex = new Texture2D (528, 528);
		ScreenShotTex.LoadImage (screen);
		screenShotImg.sprite = Sprite.Create(ScreenShotTex,new Rect(0,0,ScreenShotTex.width,ScreenShotTex.height),new Vector2(0.5f,0.5f));

		yield return StartCoroutine (TextLabelUpdate (curScoreText, 0, dm.curScore));
		if (dm.curBestScore == true) {
			bestScoreCap.SetActive (true);
			curScore.transform.DOScale (1.3f, 0.1f);
			curScore.transform.DOScale (1f, 1f).SetDelay(0.1f).SetEase (Ease.OutElastic);
			ac.PlayBestScore ();
		}
	}
	//Shop.................................................
	public void OpenCoins(){
		// Sets Window, so Escape leaves the shop through BackToMain.
		coinsOpened = true;
		screenState = ScreenState.Window;
		coinsShopNode.SetActive (true);
		DataManager.instance.LogEvent(LogKeys.CoinsAddPressed);
		// Prices are filled only once store info has arrived; otherwise the labels keep their
		// previous text.
		if (iap.InfoRecieved) {
			shopCoinsCostText [0].text = iap.GetNumberPriceForCoinsInApp (0) + " " + iap.GetISOForCoinsInApp (0);
			shopCoinsCostText [1].text = iap.GetNumberPriceForCoinsInApp (1) + " " + iap.GetISOForCoinsInApp (1);
			shopCoinsCostText [2].text = iap.GetNumberPriceForCoinsInApp (2) + " " + iap.GetISOForCoinsInApp (2);
			shopCoinsCostText [3].text = iap.GetNumberPriceForAdsInApp () + " " + iap.GetISOForCoinsInApp (2);
		}
		UpdShop ();
	}
	/// <summary>
	/// Paying users lose the ad-removal offer and the banner. Toggling the layout group lays the
	/// row out again after the change.
	/// </summary>
	void UpdShop(){
		if(dm.userPaying){
			adsShopNode.SetActive (false);
			AdsManager.Instance.CancelBanner();
		} else {
			adsShopNode.SetActive (true);
		}
		shopGroup.enabled = false;
		shopGroup.enabled = true;
	}
	public void CloseCoins(){
		coinsOpened = false;
		coinsShopNode.SetActive (false);
	}
	/// <summary>
	/// Runs after the coins were already added elsewhere, so the label animates from curCoins minus
	/// the amount. Coin icons fly from every pack button whose amount equals the bought amount.
	/// </summary>
	void BuyCoinsFromShop(int ammount){
		int curCoinsAmm = dm.curCoins-ammount;
		StartCoroutine(TextLabelUpdate(coinsAddText,curCoinsAmm,dm.curCoins,1.0f));
		ac.PlayBuyBtn ();
		for (int i = 0; i < dm.allCoinsAmmount.Count; i++) {
			if(ammount == dm.allCoinsAmmount[i])
				MakeCoins (shopCoinsBtn[i].position);
		}
	}
	/// <summary>
	/// Ignored until store info has arrived.
	/// </summary>
	public void BuyCoins(int index){
		if (iap.InfoRecieved) {
			iap.BuyCoinsByInAppIndex (index);
		}
	}
	public void BuyAdsRemove(){
		if (iap.InfoRecieved) {
			iap.BuyAdsByInApp ();
		}
	}
	public void RestorePurcases(){
		if (iap.InfoRecieved) {
			iap.RestorePurchases();
		}
	}
	/// <summary>
	/// Flips settingsOpened and shows or hides the settings buttons to match.
	/// </summary>
	public void SettingsPressed(){
		settingsOpened = !settingsOpened;
		if (settingsOpened) {
			OpenSettings ();
		} else {
			CloseSettings ();
		}
	}
	void OpenSettings(){
		DataManager.instance.LogEvent(LogKeys.SettingsBtnPressed);
		soundNode.SetActive (true);
		musicNode.SetActive (true);
		notifNode.SetActive (true);
		fbNode.SetActive (true);
		rateNode.SetActive (true);
		howNode.SetActive (true);
		settingsCloser.SetActive (true);
		UpdateSettings ();
	}
	void CloseSettings(){
		soundNode.SetActive (false);
		musicNode.SetActive (false);
		notifNode.SetActive (false);
		fbNode.SetActive (false);
		rateNode.SetActive (false);
		howNode.SetActive (false);
		settingsCloser.SetActive (false);
	}
	public void SoundPressed(){
		dm.soundMute = !dm.soundMute;
		UpdateSettings ();
	}
	public void HowToPlayPressed(){
		dm.LogEvent(LogKeys.HowToPlayPressed);
	}
	public void MusicPressed(){
		dm.musicMute = !dm.musicMute;
		UpdateSettings ();
	}
	public void FbPressed(){
		if (dm.userFBLogged) {
			FBHelper.instance.LoginOutFB ();
		} else {
			FBHelper.instance.LoginToFB ();
		}
	}
	public void NotifPressed(){
		dm.notifyMute = !dm.notifyMute;
		UpdateSettings ();
	}
	public void RatePressed(){
		DataManager.instance.LogEvent(LogKeys.ReviewPressed);
		dm.MakeReview ();
	}
	/// <summary>
	/// settingsIcons is used in pairs: 0/1 sound on/off, 2/3 music, 4/5 notifications, 6 when
	/// logged in to FB and 7 otherwise, so it needs at least eight sprites.
	/// </summary>
	void UpdateSettings(){
		soundIcon.sprite = !dm.soundMute? settingsIcons [0] : settingsIcons [1];
		musicIcon.sprite = !dm.musicMute? settingsIcons [2] : settingsIcons [3];
		notifIcon.sprite = !dm.notifyMute? settingsIcons [4] : settingsIcons [5];
		fbIcon.sprite = dm.userFBLogged? settingsIcons [6] : settingsIcons [7];
	}
	//Game.........................................
	public void PlayLvlPressed(){
		SwitchLvls ();
	}
	public void PlayPressed(){
		DataManager.instance.LogEvent(LogKeys.ArcadeModeRun);
		dm.playLvl = false;
		StartCoroutine (PlayGameRoutine ());
	}

	/// <summary>
	/// Ads are cancelled and the splash closes before the half-second wait, then the Game scene
	/// loads asynchronously.
	/// </summary>
	IEnumerator PlayGameRoutine(){
		AdsManager.Instance.CancelAllAds ();
		DataManager.instance.LogEventWithParams (LogKeys.GunPlay, dm.curSkin.ToString ());
		gs.CloseSplash ();
		yield return new WaitForSeconds (0.5f);
		SceneManager.LoadSceneAsync ("Game");
		yield return 0;
	}
	//Guns..............
	public void UpdateGun(int index){
		curViewGun = index;
		gunName.text = guns.guns [index].name;
		gunBullets.text = guns.guns [index].bullets.ToString();
		gunBuyCostText.text = guns.guns [index].buyCost.ToString();
		if (dm.allGuns [guns.guns [index].globalIndex - 1] > 0 && dm.curSkin == index) {
			buyBtn.SetActive (false);
			selectBtn.SetActive (false);
			selectedBtn.SetActive (true);
		} else if(dm.allGuns [guns.guns [index].globalIndex - 1] > 0 && dm.curSkin != index){
			buyBtn.SetActive (false);
			selectBtn.SetActive (true);
			selectedBtn.SetActive (false);
		} else if (dm.allGuns [guns.guns [index].globalIndex - 1] <= 0 && dm.curSkin != index) {
			buyBtn.SetActive (true);
			selectBtn.SetActive (false);
			selectedBtn.SetActive (false);
		}
	}
	/// <summary>
	/// Without enough coins the coin shop opens instead. The gun is marked owned and the list is
	/// written back to dm.allGuns. Coins are deducted before SpendCoins, so its label animates down
	/// from the old total. After selecting the gun, a native review is requested when the allGuns
	/// entries sum to exactly 2.
	/// </summary>
	public void RentGun(){
		if (dm.curCoins >= guns.guns [curViewGun].buyCost) {
			List<int> gunList = dm.allGuns;
			gunList [guns.guns [curViewGun].globalIndex-1] = 1;
			dm.allGuns = gunList;
			ac.PlayBuyBtn ();
			dm.curCoins -= guns.guns [curViewGun].buyCost;
			SpendCoins (guns.guns [curViewGun].buyCost);
			UpdateGun (curViewGun);
			gunUIController.GunBtnTouched (curViewGun);
			ParseManager.instance.UpdUserProgress ();
			DataManager.instance.LogEventWithParams (LogKeys.GunBuyComplete, curViewGun.ToString ());
			SelectGun();
			int ownedGuns = 0;
			for(int i = 0; i< gunList.Count; i++)
			{
				ownedGuns += gunList[i];
			}
			if(ownedGuns == 2)
				dm.MakeNativeReview();
		}else{
			OpenCoins ();
		}
	}
	/// <summary>
	/// Only an owned gun becomes the current skin; the view and buttons refresh either way.
	/// </summary>
	public void SelectGun(){
		if (dm.allGuns [guns.guns [curViewGun].globalIndex - 1] > 0 && dm.curSkin != curViewGun) {
			dm.curSkin = curViewGun;
		}
		UpdateGun (curViewGun);
		gunUIController.GunBtnTouched (curViewGun);
		gunUIController.FlashGun (curViewGun);
	}
	/// <summary>
	/// Falls back to skin 0 when the current skin is not owned, then shows only that skin's button.
	/// </summary>
	void UpdateGuns(){
		if (dm.allGuns [guns.guns [dm.curSkin].globalIndex - 1] <= 0) {
			dm.curSkin = 0;
		}
		UpdateGunsBtn ();
	}
	void UpdateGunsBtn(){
		for (int i = 0; i < gunsBtnRefs.Length; i++) {
			gunsBtnRefs [i].SetActive (false);
		}
		gunsBtnRefs [dm.curSkin].SetActive (true);
	}
	//Ads...............
	public bool IsADAvaliable(){
		return AdsManager.Instance.IsAdAvailable ("p_watch_video");
	}
	/// <summary>
	/// Subscribes before starting the ad. The handler unsubscribes only when the finished place is
	/// p_watch_video.
	/// </summary>
	public void WatchRewardAD(){
		if (IsADAvaliable ()) {
			AdsManager.Instance.OnPlaceFinished += WatchRewardADFinished;
			AdsManager.Instance.StartAdAtPlace ("p_watch_video");
		} else {
			adsBtnNode.interactable = false;	
			adsBtnNodeImg.color = giftWaitColor;
		}
	}
	void WatchRewardADFinished(string placeId){
		if(placeId == "p_watch_video")
		{
			dm.LogEventWithParams (LogKeys.WatchedVideo, "COINS");
			AdsManager.Instance.OnPlaceFinished -= WatchRewardADFinished;
			GetCoinsFromVideo (dm.videoRewardAmmount);
		}
		// The button is disabled when no further video is available.
		if (!IsADAvaliable()) {
			adsBtnNode.interactable = false;	
			adsBtnNodeImg.color = giftWaitColor;
		}
	}
	void GetCoinsFromVideo(int ammount){
		int curCoinsAmm = dm.curCoins;
		dm.curCoins += ammount;
		StartCoroutine(TextLabelUpdate(coinsAddText,curCoinsAmm,dm.curCoins,1.0f));
		MakeCoins (adsBtnNode.transform.position);
	}
	/// <summary>
	/// Called after dm.curCoins was already lowered, so the old total is curCoins plus the amount.
	/// The label animates without a delay.
	/// </summary>
	void SpendCoins(int ammount){
		int curCoinsAmm = dm.curCoins+ammount;
		StartCoroutine(TextLabelUpdate(coinsAddText,curCoinsAmm,dm.curCoins));
	}
	/// <summary>
	/// Spawns ten icons under coinAddBtn at pos. Offsets accumulate, so each icon lands up to about
	/// 50 units per axis further from the previous one before flying to the counter icon; icon i
	/// arrives at 1.0 + 0.1*i seconds. Each arrival destroys the icon, kills running tweens on the
	/// counter icon and scales it back from 1.1 to 1.
	/// </summary>
	public void MakeCoins(Vector3 pos){
		Vector3 endScale = new Vector3 (1.1f, 1.1f, 1.1f);
		Vector3 offset = Vector3.zero;
		for (int i = 0; i < 10; i++) {
			GameObject newCoins = Instantiate (coinsIconPrefab,coinAddBtn.transform);
			newCoins.transform.position = pos;
			offset.x += Random.Range (-50.5f, 50.5f);
			offset.y += Random.Range (-50.5f, 50.5f);
			newCoins.transform.DOMove (pos+offset, 0.5f).SetEase (Ease.OutSine);
			newCoins.transform.DOMove (coinAddIcon.transform.position, 0.5f).SetEase (Ease.InSine).SetDelay (0.5f+0.1f*i).OnComplete(
				delegate {
					Destroy(newCoins);
					coinAddIcon.transform.DOKill(false);
					coinAddIcon.transform.localScale = endScale;
						coinAddIcon.transform.DOScale(1f,0.2f);
					ac.PlayPickUPCoin();
				}
			);
			newCoins.transform.localScale = Vector3.one;
		}
	}
	/// <summary>
	/// Waits delay seconds, then eases the label from 'from' to 'to' over one second with
	/// SmoothStep, truncated to int. On the last frame t/time is at least 1 and SmoothStep clamps
	/// it, so the label ends on 'to'.
	/// </summary>
	IEnumerator TextLabelUpdate(Text label, int from, int to,float delay = 0){
		yield return new WaitForSeconds(delay);
		float t = 0.0f;
		float time = 1f;
		while (t < time) {
			t += Time.deltaTime;
			label.text = string.Empty + (int)Mathf.SmoothStep (from, to, t/time);
			yield return 0;
		}
	}
	/// <summary>
	/// ScreenShotTex is created only when the last score was non-zero.
	/// </summary>
	public void ShareResultPressed(){
		DataManager.instance.LogEvent(LogKeys.SharingPressed);
		dm.ShareWithImage (ScreenShotTex);
	}
	//Google_Play.................
	public void ShowGC(){
		DataManager.instance.LogEvent(LogKeys.CupBtnPressed);
		dm.ShowLeaderboard();
	}
	public void NativeReview(){
		dm.MakeReview ();
	}
	public void FBConnect(){
		FBHelper.instance.LoginToFB();
	}

}
