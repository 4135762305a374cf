// The three scenes of the build (0 Splash, 1 Start, 2 Game) as the Unity editor saved them: the objects
// each holds, with the game's real components; every reference a builder does not set is wired by Fill.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Player
{
    public static class Scenes
    {
        public static void Register()
        {
            UnityEngine.SceneManagement.SceneManager.RegisterScene(0, "Splash", Splash);
            UnityEngine.SceneManagement.SceneManager.RegisterScene(1, "Start", Start);
            UnityEngine.SceneManagement.SceneManager.RegisterScene(2, "Game", Game);
        }

        static GameObject Root(string name, params Type[] components)
        {
            return new GameObject(name, components);
        }

        static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Fill.Child(parent, name).AddComponent<T>();
        }

        static void Wire(params GameObject[] roots)
        {
            foreach (GameObject root in roots)
                Fill.Tree(root);
        }

        // Splash: the logo, and the objects that live on across scenes.
        static void Splash()
        {
            GameObject splash = Root("GlobalSplash", typeof(RectTransform), typeof(GlobalSplash));
            GameObject fb = Root("FBHelper", typeof(FBHelper));
            GameObject parse = Root("ParseManager", typeof(ParseManager));
            GameObject iap = Root("InAppManager", typeof(InAppVerifier), typeof(InAppManager));
            GameObject audio = Root("AudioController", typeof(AudioController));
            AudioSource music = Add<AudioSource>(audio, "musicSource");
            music.loop = true;
            Assets.Set(audio.GetComponent<AudioController>(), "musicSource", music);
            GameObject canvas = Root("SplashCanvas", typeof(RectTransform), typeof(SplashController));
            Assets.Set(canvas.GetComponent<SplashController>(), "toColor", Color.white);
            Assets.Set(canvas.GetComponent<SplashController>(), "fromColor", new Color(1, 1, 1, 0));
            Wire(splash, fb, parse, iap, audio, canvas);
        }

        // Start: the menu with its nodes, the gun shop, the level list and the gun carousel.
        static void Start()
        {
            GameObject canvas = Root("StartCanvas", typeof(RectTransform), typeof(StartCanvasController));
            StartMenu(canvas.GetComponent<StartCanvasController>());
            // The best-score cap is hidden until a run ends with a new best score.
            GameObject bestScoreCap = Fill.Child(canvas, "bestScoreCap");
            bestScoreCap.SetActive(false);
            Assets.Set(canvas.GetComponent<StartCanvasController>(), "bestScoreCap", bestScoreCap);
            // The main screen's Facebook connect button (hidden while logged in).
            Assets.Set(canvas.GetComponent<StartCanvasController>(), "fbBtnNode", Add<UnityEngine.UI.Button>(canvas, "fbBtnNode").gameObject);
            // The level list: lvlsNode holds the scroll view, whose content (rows of 5 buttons) holds one
            // LevelUI per map.
            GameObject lvlsNode = Fill.Child(canvas, "lvlsNode");
            var lvlsScroll = Add<UnityEngine.UI.ScrollRect>(lvlsNode, "lvlsScroll");
            ((RectTransform)lvlsScroll.transform).sizeDelta = new Vector2(1080, 1465);
            GameObject lvls = Fill.Child(lvlsScroll.gameObject, "LevelList");
            lvlsScroll.content = (RectTransform)lvls.transform;
            Assets.Set(canvas.GetComponent<StartCanvasController>(), "lvlsNode", lvlsNode);
            Assets.Set(canvas.GetComponent<StartCanvasController>(), "lvlsScroll", lvlsScroll);
            var levelUIs = new LevelUI[Assets.Shared<Maps>().Lvls.Length];
            lvlsScroll.content.sizeDelta = new Vector2(1080, Mathf.Ceil(levelUIs.Length / 5f) * 256);
            for (int i = 0; i < levelUIs.Length; i++)
            {
                levelUIs[i] = Add<LevelUI>(lvls, "Level_" + (i + 1));
                levelUIs[i].levelNumber = i + 1;
            }
            Assets.Set(lvls.AddComponent<LevelUIController>(), "lvls", levelUIs);
            GameObject carousel = Root("GunsCarousel", typeof(RectTransform));
            HorizontalScroll scroll = carousel.AddComponent<HorizontalScroll>();
            scroll.mainNode = Fill.Child(carousel, "GunsNode", true);
            for (int i = 0; i < 12; i++)
                Add<GunScrollScript>(scroll.mainNode, "Gun_" + i);
            GameObject gunUI = Root("GunButtons", typeof(RectTransform), typeof(GunUIController));
            GameObject anim = Root("UIAnim", typeof(UIAnimController));
            GameObject buttons = Root("UIButtonManager", typeof(UIButtonManager));
            GameObject fix = Root("iPhoneXFix", typeof(RectTransform), typeof(iPhoneXFix));
            // iPhoneXFix moves the menu's bottom bar, 150 px higher over a bottom banner (layouts saved in the editor).
            Type fixEntry = typeof(iPhoneXFix).Assembly.GetType("iPhoneXFixObjects");
            object bottomBar = Activator.CreateInstance(fixEntry, true);
            RectTransform barRT = (RectTransform)Fill.Child(fix, "bottomBar", true).transform;
            Assets.Set(bottomBar, "rt", barRT);
            Array fixObjects = Array.CreateInstance(fixEntry, 1);
            fixObjects.SetValue(bottomBar, 0);
            Assets.Set(fix.GetComponent<iPhoneXFix>(), "objects", fixObjects);
            fix.GetComponent<iPhoneXFix>().SaveForNormal();
            fix.GetComponent<iPhoneXFix>().SaveFix();
            barRT.anchoredPosition = new Vector2(0, 150);
            fix.GetComponent<iPhoneXFix>().SaveForNormalWithBanner();
            fix.GetComponent<iPhoneXFix>().SaveFixWithBanner();
            barRT.anchoredPosition = Vector2.zero;
            GameObject events = Root("EventSystem", typeof(EventSystem));
            Wire(canvas, carousel, gunUI, anim, buttons, fix, events);
        }

        // The menu's gun shop, gift button and settings, nested as the scene holds them: the gun texts and the
        // buy / select / selected buttons in gunsNode, one button per gun in gunsBtnNode, the gift button in
        // mainNode with its countdown under giftWaitNode, the settings buttons (closed at start) with their icons.
        static void StartMenu(StartCanvasController scc)
        {
            GameObject canvas = scc.gameObject;
            GameObject main = Fill.Child(canvas, "mainNode");
            GameObject guns = Fill.Child(canvas, "gunsNode");
            GameObject gunsBtn = Fill.Child(canvas, "gunsBtnNode");
            Assets.Set(scc, "mainNode", main);
            Assets.Set(scc, "gunsNode", guns);
            Assets.Set(scc, "gunsBtnNode", gunsBtn);
            foreach (string f in new[] { "gunName", "gunBullets", "gunBuyCostText" })
                Assets.Set(scc, f, Add<UnityEngine.UI.Text>(guns, f));
            foreach (string f in new[] { "buyBtn", "selectBtn", "selectedBtn" })
                Assets.Set(scc, f, Add<UnityEngine.UI.Button>(guns, f).gameObject);
            var refs = new GameObject[Fill.Lengths["gunsBtnRefs"]];
            for (int i = 0; i < refs.Length; i++)
                refs[i] = Add<UnityEngine.UI.Button>(gunsBtn, "gunsBtnRefs_" + i).gameObject;
            Assets.Set(scc, "gunsBtnRefs", refs);
            UnityEngine.UI.Button gift = Add<UnityEngine.UI.Button>(main, "giftBtnNode");
            Assets.Set(scc, "giftBtnNode", gift.transform);
            Assets.Set(scc, "giftBtnImg", gift.gameObject.AddComponent<UnityEngine.UI.Image>());
            Assets.Set(scc, "giftReadyNode", Fill.Child(gift.gameObject, "giftReadyNode"));
            GameObject giftWait = Fill.Child(gift.gameObject, "giftWaitNode");
            Assets.Set(scc, "giftWaitNode", giftWait);
            Assets.Set(scc, "giftTimeText", Add<UnityEngine.UI.Text>(giftWait, "giftTimeText"));
            foreach (string node in new[] { "sound", "music", "notif", "fb", "rate", "how", "settingsCloser" })
            {
                GameObject button = Add<UnityEngine.UI.Button>(canvas, node == "settingsCloser" ? node : node + "Node").gameObject;
                button.SetActive(false);
                Assets.Set(scc, button.name, button);
                if (node != "rate" && node != "how" && node != "settingsCloser")
                    Assets.Set(scc, node + "Icon", Add<UnityEngine.UI.Image>(button, node + "Icon"));
            }
            // The coin shop (closed at start): one button per pack with its amount and price, the no-ads offer.
            GameObject shop = Fill.Child(canvas, "coinsShopNode");
            shop.SetActive(false);
            Assets.Set(scc, "coinsShopNode", shop);
            Assets.Set(scc, "shopGroup", shop.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>());
            Assets.Set(scc, "adsShopNode", Add<UnityEngine.UI.Button>(shop, "adsShopNode").gameObject);
            int packs = Fill.Lengths["shopCoinsBtn"];
            var packButtons = new Transform[packs];
            var amounts = new UnityEngine.UI.Text[packs];
            var prices = new UnityEngine.UI.Text[packs];
            for (int i = 0; i < packs; i++)
            {
                packButtons[i] = Add<UnityEngine.UI.Button>(shop, "shopCoinsBtn_" + i).transform;
                amounts[i] = Add<UnityEngine.UI.Text>(packButtons[i].gameObject, "shopCoinsText_" + i);
                prices[i] = Add<UnityEngine.UI.Text>(packButtons[i].gameObject, "shopCoinsCostText_" + i);
            }
            Assets.Set(scc, "shopCoinsBtn", packButtons);
            Assets.Set(scc, "shopCoinsText", amounts);
            Assets.Set(scc, "shopCoinsCostText", prices);
        }

        // Game: the camera rig, the game controller and its panels.
        static void Game()
        {
            GameObject rig = Root("CameraRig");
            GameObject camera = Fill.Child(rig, "Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            GameObject controller = Root("GameController", typeof(GameController));
            Assets.Set(controller.GetComponent<GameController>(), "cameraTR", rig.transform);
            Assets.Set(controller.GetComponent<GameController>(), "stonePrefab", Assets.Stone());
            GameObject canvas = Root("GameCanvas", typeof(RectTransform), typeof(UIGameController));
            GameObject lg = Root("LevelGenerator", typeof(LevelGenerator));
            GameObject cont = Root("ContinuePanel", typeof(RectTransform), typeof(ContinueController));
            // The continue panel waits left of the canvas until ContinueController slides it in (rt: the panel itself).
            Assets.Set(cont.GetComponent<ContinueController>(), "rt", cont.transform);
            ((RectTransform)cont.transform).anchoredPosition = new Vector2(-2500, 0);
            GameObject complete = Root("CompletePanel", typeof(RectTransform), typeof(CompleteController));
            // The complete panel waits left of the canvas too, until a finished level slides it in.
            Assets.Set(complete.GetComponent<CompleteController>(), "rt", complete.transform);
            ((RectTransform)complete.transform).anchoredPosition = new Vector2(-2500, 0);
            GameObject tutor = Root("Tutor", typeof(RectTransform), typeof(TutorController));
            UnityEngine.UI.Text tutorText = Add<UnityEngine.UI.Text>(tutor, "tutorText");
            tutorText.text = "Tap to shoot";
            Assets.Set(tutor.GetComponent<TutorController>(), "tutorText", tutorText.gameObject);
            // The stone warning rides in front of the camera: GiraNotif places its icon and line in the
            // camera's frame (local z = its distance, x/y within the view).
            GameObject gira = Add<GiraNotif>(camera, "GiraNotif").gameObject;
            GameObject shot = Root("ScreenShot", typeof(ScreenShotScript));
            Wire(rig, controller, canvas, lg, cont, complete, tutor, gira, shot);
        }
    }
}
