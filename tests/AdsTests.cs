using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ELBELIA;
using ELBELIA.AdsManagerSingleton;
using ELBELIA.TimeManagerSingleton;
using Player;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AdsTests
    {
        static AudioSource Music() { return Commands.Find("musicSource", null).GetComponent<AudioSource>(); }

        static string CatchConsole(Action a)
        {
            var sw = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(sw);
            try { a(); } finally { Console.SetOut(old); }
            return sw.ToString();
        }

        static void Picture(string name)
        {
            Directory.CreateDirectory(AdsManager.Instance.basePath);
            File.WriteAllBytes(AdsManager.Instance.basePath + name, new Texture2D(8, 8).EncodeToPNG());
        }

        static List<HMImageController> Shown()
        {
            App.Run("wait 0.02");
            return UnityEngine.Object.FindObjectsOfType<HMImageController>().ToList();
        }

        // The bundled settings with the video place served by facebook only (no video in this build).
        static string NoVideoSettings(bool resign)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "ELBELIA", "AdsManagerSingleton", "ads_settings.txt");
            string text = File.ReadAllText(path).Replace("p_watch_video\tvideo\tunity\tgoogle\tfacebook", "p_watch_video\tvideo\tfacebook");
            if (!resign)
                return text;
            var lines = text.Split('\n').Where(l => !l.StartsWith("timestamp")).ToList();
            const string key = "SIGNATURE_SECRET_PLACEHOLDER";
            string body = string.Concat(lines.Where(l => l.Length > 0 && !l.Trim().StartsWith("#")));
            return "timestamp\t" + StringExt.Md5Sum(key + body + key) + "\n" + string.Join("\n", lines);
        }

        [Fact]
        public void VideoForCoinsMutesMusicWhilePlayingAndPaysTheReward()
        {
            App.Fresh();
            App.Run("wait 9");
            Assert.False(Music().mute);
            Commands.Click("StartCanvasController.WatchRewardAD", null);
            Assert.True(Music().mute);
            App.Run("wait 2");
            Assert.False(Music().mute);
            Assert.Contains("text coinsAddText: 10100", App.Screen());
            Assert.Contains("button adsBtnNode\n", App.Screen());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CachedSettingsApplyOnlyWithAGoodSignature(bool signed)
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "ads_settings.txt"), NoVideoSettings(signed));
            App.Boot(dir);
            App.Run("wait 9", "click StartCanvasController.WatchRewardAD", "wait 2");
            if (signed)
            {
                Assert.Contains("button adsBtnNode (disabled)", App.Screen());
                Assert.Contains("coins 10000", App.Screen());
            }
            else
            {
                Assert.Contains("button adsBtnNode\n", App.Screen());
                Assert.Contains("coins 10100", App.Screen());
            }
        }

        [Fact]
        public void ContinueByVideoRevivesTheGun()
        {
            App.Fresh();
            App.Run("wait 9");
            DataManager.instance.showTutor = false;
            App.Run("click StartCanvasController.PlayPressed", "wait 3", "tap", "wait 6");
            Assert.Equal(GameController.GameState.GameOver, GameController.instance.gState);
            App.Run("click ContinueController.WatchAD", "wait 1");
            Assert.Equal(GameController.GameState.Playing, GameController.instance.gState);
            Assert.True(GameController.instance.PlayerGun.gameObject.activeSelf);
            Assert.Contains("text bulletsText: 8/8", App.Screen());
        }

        [Fact]
        public void BannerStateFollowsTheNetworksAndMovesTheLayout()
        {
            App.Fresh();
            App.Run("wait 9");
            AdsManager am = AdsManager.Instance;
            RectTransform bar = (RectTransform)Commands.Find("bottomBar", null).transform;
            var canvas = new List<string>();
            am.OnCanvasChanged += (on, share) => canvas.Add(on + " " + share);

            Assert.True(am.StartAdAtPlace("p_banner"));
            Assert.True(am.BannerOnScreen);
            Assert.Equal(150f, bar.anchoredPosition.y);
            am.CancelBanner();
            Assert.False(am.BannerOnScreen);
            Assert.Equal(0f, bar.anchoredPosition.y);
            Assert.Equal(new[] { "True " + 150f / 1920, "False 0" }, canvas);

            Picture("hm_corner.png");
            am.StartAdAtPlace("p_banner");
            Assert.True(am.StartAdAtPlace("p_corner_main_menu"));
            am.CancelAllAds();
            Assert.False(am.BannerOnScreen);
            Assert.Empty(Shown());
        }

        [Fact]
        public void PlacesUseTheirFirstAvailableSourceAndReportStartAndFinish()
        {
            App.Fresh();
            App.Run("wait 9");
            AdsManager am = AdsManager.Instance;
            var log = new List<string>();
            am.OnPlaceStarted += p => log.Add("+" + p);
            am.OnPlaceFinished += p => log.Add("-" + p);
            Picture("hm_more_games.png");
            Picture("hm_corner.png");

            // first run: the in-house image waits for runs=2, the next source (unity) shows an image
            Assert.True(am.StartAdAtPlace("p_game_over"));
            Assert.Empty(Shown());
            Assert.Equal(new[] { "+p_game_over", "-p_game_over" }, log);
            Assert.False(Music().mute);

            // second run: the in-house image, music muted until it is tapped (its url opens)
            log.Clear();
            Assert.True(am.StartAdAtPlace("p_game_over"));
            HMImageController image = Shown().Single();
            Assert.Equal("hm_more_games", image.imageData["hmItemId"]);
            Assert.Equal(new[] { "+p_game_over" }, log);
            Assert.True(Music().mute);
            Assert.Contains("[url] https://store.example/app?id=0001", CatchConsole(image.BtnImagePressed));
            Assert.Equal(new[] { "+p_game_over", "-p_game_over" }, log);
            Assert.False(Music().mute);

            // a corner: no started event, it closes itself after c_time seconds
            log.Clear();
            Assert.True(am.StartAdAtPlace("p_corner_main_menu"));
            Assert.Equal("HMCorner", Shown().Single().name);
            App.Run("wait 8");
            Assert.Empty(Shown());
            Assert.Empty(log);
            Assert.False(am.StartAdAtPlace("p_unknown"));
        }

        // A Google image or video that failed to load is asked for again, so a later check finds one.
        [Fact]
        public void AFailedGoogleAdIsLoadedAgain()
        {
            App.Fresh();
            var google = new ELBELIA.AdsManagerSingleton.NetworkGoogle(new[] { new NetworkParams("image", new[] { "app", "unit-i" }), new NetworkParams("video", new[] { "app", "unit-v" }) });
            google.ImageFailedToLoad(null, new GoogleMobileAds.Api.AdFailedToLoadEventArgs { Message = "no fill" });
            google.VideoFailedToLoad(null, new GoogleMobileAds.Api.AdFailedToLoadEventArgs { Message = "no fill" });
            Assert.True(google.IsAdAvailable("p_game_over", AdsManager.kAdsSettingsTypeImage));
            Assert.True(google.IsAdAvailable("p_watch_video", AdsManager.kAdsSettingsTypeVideo));
        }

        // A destroyed extra instance of a singleton leaves the singleton in service.
        [Fact]
        public void ASingletonOutlivesADestroyedExtraInstance()
        {
            App.Fresh();
            App.Run("wait 6");
            UnityEngine.Object.Destroy(new GameObject("extra").AddComponent<TimeManager>().gameObject);
            App.Run("wait 0.1");
            Assert.True(Singleton<TimeManager>.Instance != null);
        }

        // Tracking reads its revenue multiplier with a dot decimal on any locale, and logs event values of any type.
        [Fact]
        public void TrackingReadsItsMultiplierOnAnyLocaleAndLogsEventValuesOfAnyType()
        {
            App.Fresh();
            App.Run("wait 6");
            CultureInfo before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var unity = new NetworkUnity(new[] { new NetworkParams("tracking", new[] { "0.5" }) });
                Assert.True(unity.TrackPurchase("coins_1", 2f, "USD"));
                Assert.Equal("transaction coins_1 1 USD", UnityEngine.Analytics.Analytics.Recorded.Last());
            }
            finally { CultureInfo.CurrentCulture = before; }
            var facebook = new NetworkFacebook(AdsManager.Instance.gameObject, new[] { new NetworkParams("tracking", new[] { "1" }) });
            Assert.True(facebook.TrackEvent("level_done", new Dictionary<string, object> { { "stars", 3 } }));
            Assert.Equal("level_done 0 {stars=3}", Facebook.Unity.FB.LoggedEvents.Last());
        }

        static NetworkRalnolor Happy(Dictionary<string, string> settings, params string[] items)
        {
            var data = new Dictionary<string, List<Dictionary<string, string>>> { { "image", new List<Dictionary<string, string>>() } };
            foreach (string item in items)
            {
                var d = item.Split('|').ToDictionary(kv => kv.Split('=')[0], kv => kv.Substring(kv.IndexOf('=') + 1));
                data["image"].Add(d);
                Picture(d["pic"]);
            }
            return new NetworkRalnolor(settings ?? new Dictionary<string, string>(), data, new NetworkParams[0]);
        }

        // One run at a place: counts the run, shows what is due and closes it; returns the item shown.
        static string Run(NetworkRalnolor net, string place)
        {
            if (!net.IsAdAvailable(place, "image", true) || !net.PlayAd(place, "image"))
                return "-";
            HMImageController shown = Shown().Single();
            shown.BtnClosePressed();
            return shown.imageData["hmItemId"];
        }

        [Fact]
        public void InHouseItemsFollowChanceRunsMaxPlacesAndVersion()
        {
            App.Fresh();
            // chance: a shows twice, then b once, then the round starts again (priority fixes the order)
            NetworkRalnolor net = Happy(null, "hmItemId=a|pic=a.png|action=close|chance=2|priority=1", "hmItemId=b|pic=b.png|action=close|chance=1");
            Assert.Equal("a a b a", string.Join(" ", Enumerable.Range(0, 4).Select(i => Run(net, "p_game_over"))));

            // runs: from the 3rd run of its place; max: 2 shows in all
            net = Happy(null, "hmItemId=r|pic=r.png|action=close|chance=1|runs=3|max=2");
            Assert.Equal("- - r r -", string.Join(" ", Enumerable.Range(0, 5).Select(i => Run(net, "p_startup"))));

            // places: a + list names the only places, a - list excludes; version (the app is 1.0) likewise
            net = Happy(null, "hmItemId=p|pic=p.png|action=close|chance=1|places=+p_game_over +p_alert");
            Assert.Equal("p p -", Run(net, "p_game_over") + " " + Run(net, "p_alert") + " " + Run(net, "p_return_main"));
            net = Happy(null, "hmItemId=m|pic=m.png|action=close|chance=1|places=-p_alert");
            Assert.Equal("m -", Run(net, "p_game_over") + " " + Run(net, "p_alert"));
            Assert.Equal("v", Run(Happy(null, "hmItemId=v|pic=v.png|action=close|chance=1|version=+1.0 +1.1"), "p_game_over"));
            Assert.Equal("-", Run(Happy(null, "hmItemId=w|pic=w.png|action=close|chance=1|version=-1.0"), "p_game_over"));
            Assert.Equal("-", Run(Happy(null, "hmItemId=z|pic=z.png|action=close|chance=0"), "p_game_over"));
        }

        [Fact]
        public void InHouseCloseAndTapActions()
        {
            App.Fresh();
            App.Run("wait 9");
            // close actions: close shows again next run, delay waits 3 runs, disable never again
            NetworkRalnolor net = Happy(null, "hmItemId=c|pic=c.png|action=close|close=close|chance=1");
            Assert.Equal("c c", Run(net, "p_game_over") + " " + Run(net, "p_game_over"));
            net = Happy(null, "hmItemId=d|pic=d.png|action=close|close=delay|chance=1");
            Assert.Equal("d - - d", string.Join(" ", Enumerable.Range(0, 4).Select(i => Run(net, "p_alert"))));
            net = Happy(null, "hmItemId=x|pic=x.png|action=close|close=disable|chance=1");
            Assert.Equal("x - -", string.Join(" ", Enumerable.Range(0, 3).Select(i => Run(net, "p_startup"))));

            // tap actions: url opens (with the affiliate token) then waits the delay setting's runs
            net = Happy(new Dictionary<string, string> { { "delay", "2" }, { "affTkn", "T1" } },
                "hmItemId=u|pic=u.png|action=url:https://store.example/u?id=1|chance=1",
                "hmItemId=i|pic=i.png|action=image:u|chance=1|places=p_alert",
                "hmItemId=g|pic=g.png|action=place:p_watch_video|chance=1|disable=1|places=p_return_main");
            net.IsAdAvailable("p_game_over", "image", true);
            net.PlayAd("p_game_over", "image");
            Assert.Contains("[url] https://store.example/u?id=1&at=T1", CatchConsole(Shown().Single().BtnImagePressed));
            Assert.Equal("- u", Run(net, "p_game_over") + " " + Run(net, "p_game_over"));

            // image: shows the named item; place: starts that place's ad, then disable=1 retires the item
            net.IsAdAvailable("p_alert", "image", true);
            net.PlayAd("p_alert", "image");
            HMImageController shown = Shown().Single();
            Assert.Equal("i", shown.imageData["hmItemId"]);
            shown.BtnImagePressed();
            Assert.Equal("u", Shown().Single().imageData["hmItemId"]);
            Shown().Single().BtnClosePressed();

            var started = new List<string>();
            AdsManager.Instance.OnPlaceStarted += p => started.Add(p);
            net.IsAdAvailable("p_return_main", "image", true);
            net.PlayAd("p_return_main", "image");
            Shown().Single().BtnImagePressed();
            Assert.Equal(new[] { "p_watch_video" }, started);
            Assert.Equal("-", Run(net, "p_return_main"));
        }
    }
}
