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
            GameObject canvas = Root("SplashCanvas", typeof(RectTransform), typeof(SplashController));
            Assets.Set(canvas.GetComponent<SplashController>(), "toColor", Color.white);
            Assets.Set(canvas.GetComponent<SplashController>(), "fromColor", new Color(1, 1, 1, 0));
            Wire(splash, fb, parse, iap, audio, canvas);
        }

        // Start: the menu with its nodes, the gun shop, the level list and the gun carousel.
        static void Start()
        {
            GameObject canvas = Root("StartCanvas", typeof(RectTransform), typeof(StartCanvasController));
            GameObject lvls = Root("LevelList", typeof(RectTransform));
            var levelUIs = new LevelUI[Assets.Shared<Maps>().Lvls.Length];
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
            GameObject events = Root("EventSystem", typeof(EventSystem));
            Wire(canvas, lvls, carousel, gunUI, anim, buttons, fix, events);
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
            GameObject complete = Root("CompletePanel", typeof(RectTransform), typeof(CompleteController));
            GameObject tutor = Root("Tutor", typeof(RectTransform), typeof(TutorController));
            GameObject gira = Root("GiraNotif", typeof(GiraNotif));
            GameObject shot = Root("ScreenShot", typeof(ScreenShotScript));
            Wire(rig, controller, canvas, lg, cont, complete, tutor, gira, shot);
        }
    }
}
