/*
 * Drives the Start menu through App commands and checks the state it leaves in DataManager and in
 * the notification, sharing and game-service bindings. The areas covered are the gun shop and
 * carousel against coins and ownership, the timed free gift, the settings toggles and the escape
 * key, reminders scheduled on focus loss, and sharing plus the leaderboard after a run. Several
 * tests restart on the same data folder to prove values persist. The last tests call TimeManager,
 * the SPlayerPrefs store and the score events directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ELBELIA.TimeManagerSingleton;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using Xunit;

namespace Game.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// These properties read the singletons on every access rather than caching them, so after
        /// App.Boot they return whatever instance is current.
        /// </summary>
        static DataManager Dm { get { return DataManager.instance; } }
        static TimeManager Tm { get { return TimeManager.Instance; } }
        static List<CrossPlatformNotification> Scheduled { get { return NPBinding.NotificationService.Scheduled; } }

        static T Get<T>(object target, string field)
        {
            // Matches public and non-public instance fields; a wrong name makes GetField return
            // null and the cast call throw.
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        /// <summary>
        /// Returns the first loaded object of type T, or null when none exists.
        /// </summary>
        static T Scene<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

        // A fresh first run in the menu; returns its data folder.
        static string Menu()
        {
            string dir = App.Fresh();
            App.Run("wait 6");
            return dir;
        }

        static void Restart(string dir)
        {
            App.Boot(dir);
            App.Run("wait 6");
        }

        /// <summary>
        /// The name Console hides the System.Console class, hence the full qualification; the
        /// previous writer is restored in finally even if action throws.
        /// </summary>
        static string Console(Action action)
        {
            TextWriter was = System.Console.Out, output = new StringWriter();
            System.Console.SetOut(output);
            try { action(); } finally { System.Console.SetOut(was); }
            return output.ToString();
        }

        [Fact]
        public void GunShopBuysASelectedGunThatTheNextRunBuilds()
        {
            Menu();
            App.Run("click StartCanvasController.SwitchGuns", "click StartCanvasController.UpdateGun 3");
            string shop = App.Screen();
            // Gun index 3 is the Shotgun, with 5 bullets and a cost of 1500; it is not owned, so
            // the buy button shows.
            foreach (string line in new[] { "text gunName: Shotgun", "text gunBullets: 5", "text gunBuyCostText: 1500", "button buyBtn" })
                Assert.Contains(line, shop);
            App.Run("click StartCanvasController.RentGun", "click StartCanvasController.BackToMain");
            // 10000 minus 1500 leaves 8500; buying also marks the gun owned (allGuns[3] is 1) and
            // makes it the current skin.
            Assert.Equal(8500, Dm.curCoins);
            Assert.Equal(1, Dm.allGuns[3]);
            Assert.Equal(3, Dm.curSkin);
            Assert.Contains("button gunsBtnRefs_3", App.Screen());
            App.Run("click StartCanvasController.PlayPressed", "wait 3");
            // The next run builds the equipped gun, so bulletsText shows the shotgun's 5 rounds.
            Assert.Contains("text bulletsText: 5/5", App.Screen());
        }

        [Fact]
        public void GunShopStatesFollowOwnershipCoinsGunStringsAndTheCarousel()
        {
            string dir = Menu();
            Dm.Shotgun_GUN = "16,7,0.6,1200";   // the menu reads gun stats from these strings when it opens
            Dm.curCoins = 1300;
            // Reloading the scene applies the edited string and coins; 1300 coins cover the 1200
            // price and leave 100.
            SceneManager.LoadScene("Start");
            App.Run("wait 1", "click StartCanvasController.SwitchGuns");
            // The shop opens on the gun in use, gun 0 on a first run, so its button reads
            // selected.
            Assert.Contains("button selectedBtn", App.Screen());
            App.Run("click StartCanvasController.UpdateGun 3");
            string shop = App.Screen();
            Assert.Contains("text gunBullets: 7", shop);
            Assert.Contains("text gunBuyCostText: 1200", shop);
            Assert.Contains("button buyBtn", shop);
            Assert.DoesNotContain("button selectedBtn", shop);

            App.Run("click StartCanvasController.RentGun");
            Assert.Equal(100, Dm.curCoins);
            Assert.Contains("button selectedBtn", App.Screen());
            GunUIController ui = Scene<GunUIController>();
            Image[] buttons = Get<Image[]>(ui, "gunBtnImg");
            // Assert.Same compares sprite references: the bought gun's button gets the select
            // sprite and gun 0 goes back to normal.
            Assert.Same(Get<Sprite>(ui, "spriteBtnSelect"), buttons[3].sprite);
            Assert.Same(Get<Sprite>(ui, "spriteBtnNormal"), buttons[0].sprite);

            App.Run("click StartCanvasController.UpdateGun 0");
            // An owned gun that is not current shows selectBtn; SelectGun makes it current and the
            // button turns to selectedBtn.
            Assert.Contains("button selectBtn", App.Screen());
            App.Run("click StartCanvasController.SelectGun");
            Assert.Equal(0, Dm.curSkin);
            Assert.Contains("button selectedBtn", App.Screen());

            // Revolver costs 500, more than the 100 coins left: the coin shop opens instead.
            App.Run("click StartCanvasController.UpdateGun 1", "click StartCanvasController.RentGun");
            Assert.Equal(100, Dm.curCoins);
            Assert.Equal(0, Dm.allGuns[1]);
            Assert.True(Get<GameObject>(Scene<StartCanvasController>(), "coinsShopNode").activeSelf);

            // The carousel selects the gun it stands on only when owned, and shows the current gun at start.
            HorizontalScroll scroll = Scene<HorizontalScroll>();
            // Per the asserts, -1 leaves curSkin at 0 because gun 1 was not bought, while -3
            // switches to the owned gun 3.
            scroll.locationIndex = -1;
            App.Run("click HorizontalScroll.SelectPressed");
            Assert.Equal(0, Dm.curSkin);
            scroll.locationIndex = -3;
            App.Run("click HorizontalScroll.SelectPressed");
            Assert.Equal(3, Dm.curSkin);
            Restart(dir);
            // Commands.Find locates the Gun_3 model by name; its parent being the carousel's
            // transform shows the gun is placed in it.
            Assert.Same(Scene<HorizontalScroll>().transform, Commands.Find("Gun_3", null).transform.parent);
        }

        [Fact]
        public void FreeGiftPaysThenCountsDownAcrossARestartUntilReadyAgain()
        {
            string dir = Menu();
            Assert.True(Dm.notifyMute);
            App.Run("click StartCanvasController.GetGift");
            // The gift pays 50 on top of the 10000 seed and starts a three-hour countdown;
            // pressing again while it counts pays nothing but turns off the reminder mute that a
            // first run starts with.
            Assert.Equal(10050, Dm.curCoins);
            Assert.Contains("text giftTimeText: 3H 0MIN", App.Screen());
            App.Run("wait 2");
            Assert.Contains("text giftTimeText: 2H 59MIN", App.Screen());
            App.Run("click StartCanvasController.GetGift");
            Assert.Equal(10050, Dm.curCoins);
            Assert.False(Dm.notifyMute);

            // 65 seconds of the gift time left, then a restart on the same data: minutes and seconds.
            Tm.ResetTimeStampForKey(DefaultSettings.KEY_NONGAME_LOOTBOX_FREE_TIME, 65 - DefaultSettings.giftFreeTime);
            Restart(dir);
            // With under an hour left, the timer switches from hours and minutes to minutes and
            // seconds.
            Assert.Matches(@"text giftTimeText: 1M \d+SEC", App.Screen());
            // Seventy seconds outlast the remaining time, so the timer text goes away and the gift
            // pays again, bringing coins to 10100.
            App.Run("wait 70");
            Assert.DoesNotContain("giftTimeText", App.Screen());
            App.Run("click StartCanvasController.GetGift");
            Assert.Equal(10100, Dm.curCoins);

            // The whole gift time passed while the player was closed: ready at start.
            Tm.ResetTimeStampForKey(DefaultSettings.KEY_NONGAME_LOOTBOX_FREE_TIME, -DefaultSettings.giftFreeTime);
            // A stamp a full giftFreeTime in the past leaves nothing to count when the menu loads.
            Restart(dir);
            Assert.DoesNotContain("giftTimeText", App.Screen());
            App.Run("click StartCanvasController.GetGift");
            Assert.Equal(10150, Dm.curCoins);
        }

        [Fact]
        public void SettingsToggleAndSurviveARestartAndEscapeClosesThenQuits()
        {
            string dir = Menu();
            App.Run("click StartCanvasController.SettingsPressed");
            Assert.Contains("button soundNode", App.Screen());
            // Each toggle flips its first-run state: sound and music go from unmuted to muted, and
            // notifications from muted to unmuted.
            App.Run("click StartCanvasController.SoundPressed", "click StartCanvasController.MusicPressed", "click StartCanvasController.NotifPressed");
            // RatePressed writes the link it opens to standard output, which Console captures for
            // the assert.
            string url = Console(() => App.Run("click StartCanvasController.RatePressed", "click StartCanvasController.HowToPlayPressed"));
            Assert.Contains("[url] https://goo.gl/0fGlCC", url);
            Assert.Equal("how_to_play_pressed", Facebook.Unity.FB.LoggedEvents.Last());
            Assert.True(Get<AudioSource>(AudioController.instance, "musicSource").mute);

            Restart(dir);
            StartCanvasController scc = Scene<StartCanvasController>();
            Assert.Equal(new[] { true, true, false }, new[] { Dm.soundMute, Dm.musicMute, Dm.notifyMute });
            // After the restart the icon sprites follow the restored flags, so the panel matches
            // the saved values.
            Assert.Equal("settingsIcons_1 settingsIcons_3 settingsIcons_4",
                string.Join(" ", new[] { "soundIcon", "musicIcon", "notifIcon" }.Select(f => Get<Image>(scc, f).sprite.name)));
            AudioSource music = Get<AudioSource>(AudioController.instance, "musicSource");
            // Muted music keeps playing; MusicPressed only unmutes the source.
            Assert.True(music.mute && music.isPlaying);
            App.Run("click StartCanvasController.MusicPressed");
            Assert.False(music.mute);

            // Escape backs out one layer per press: from the gun panel back to settings, then
            // settings closed, and only from the bare menu does it quit.
            App.Run("click StartCanvasController.SettingsPressed", "click StartCanvasController.SwitchGuns", "key escape");
            Assert.Contains("button gunsBtnRefs_0", App.Screen());
            Assert.Contains("button soundNode", App.Screen());
            App.Run("key escape");
            Assert.DoesNotContain("button soundNode", App.Screen());
            Assert.False(Application.HasQuit);
            App.Run("key escape");
            Assert.True(Application.HasQuit);
        }

        [Fact]
        public void LeavingSchedulesGiftAndComeBackRemindersAndReturningCancelsThem()
        {
            Menu();
            App.Run("click StartCanvasController.GetGift", "wait 1.5", "focus off");
            // With the gift taken, losing focus schedules six reminders, three for the gift and
            // three come-back ones; regaining focus cancels all of them.
            Assert.Equal(6, Scheduled.Count);
            App.Run("focus on");
            Assert.Empty(Scheduled);
        }

        [Fact]
        public void RemindersNeedAlertPermissionAndNoMuteAndGiftRemindersARunningTimer()
        {
            Menu();
            App.Run("focus off");
            Assert.Empty(Scheduled);                          // muted, as at a first run
            App.Run("focus on", "click StartCanvasController.NotifPressed", "focus off");
            // Gift ready: only the come-back reminders, at 2 days, then a week and two weeks later.
            Assert.Equal(new[] { 2, 9, 16 }, Scheduled.Select(n => (int)Math.Round((n.FireDate - DateTime.Now).TotalDays)));
            Assert.All(Scheduled, n => Assert.Contains(n.AlertBody, DefaultSettings.ReturnNotifText));
            App.Run("focus on", "click StartCanvasController.GetGift", "wait 1", "focus off");
            Assert.Equal(6, Scheduled.Count);
            // The first gift reminder fires when the countdown ends, giftFreeTime minus the second
            // already waited, with slack for run time; the next two come about 1 and 7 days out.
            Assert.InRange((Scheduled[0].FireDate - DateTime.Now).TotalSeconds, DefaultSettings.giftFreeTime - 5, DefaultSettings.giftFreeTime);
            Assert.Equal(new[] { 1, 7 }, Scheduled.Skip(1).Take(2).Select(n => (int)Math.Round((n.FireDate - DateTime.Now).TotalDays)));
            Assert.All(Scheduled.Take(3), n => Assert.Contains(n.AlertBody, DefaultSettings.FreeGiftNotifText));
            // Registering without the Alert type removes the permission reminders need, so nothing
            // is scheduled even though the gift timer runs.
            NPBinding.NotificationService.RegisterNotificationTypes(NotificationType.Badge | NotificationType.Sound);
            App.Run("focus on", "focus off");
            Assert.Empty(Scheduled);                          // alerts not allowed
        }

        [Fact]
        public void AfterARunShareSendsTheScoreWithTheScreenshotAndTheLeaderboardGetsTheNewBest()
        {
            Menu();
            Assert.True(NPBinding.GameServices.LocalUser.IsAuthenticated);
            Dm.showTutor = false;
            // With the tutorial off, the single tap starts a run that ends on its own; the loop
            // polls up to 30 seconds for the Start scene.
            App.Run("click StartCanvasController.PlayPressed", "wait 2", "tap");
            for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != "Start"; i++)
                App.Run("wait 0.5");
            int score = Dm.curScore;
            Assert.True(score > 0);
            App.Run("click StartCanvasController.ShareResultPressed", "click StartCanvasController.ShowGC");
            ShareSheet sheet = NPBinding.Sharing.Shared.Last();
            // The share text starts with the run's score and carries the screenshot; the
            // HIGH_SCORE board has received that same score as the new best.
            Assert.StartsWith("I’ve got " + score + " point", sheet.Text);
            Assert.NotNull(sheet.Image);
            Assert.Equal(new[] { "HIGH_SCORE" }, NPBinding.GameServices.ShownLeaderboards);
            Assert.Equal(new long[] { score }, NPBinding.GameServices.ReportedScores["HIGH_SCORE"]);
        }

        [Fact]
        public void TimeManagerCountsElapsedAndFireTimesFromStoredStamps()
        {
            string dir = App.Fresh();
            Assert.Equal(-1, Tm.ElapsedTimeForKey("k"));      // before the time source answers
            // Until the time source answers, this returns the interval plus one, 301 for 300.
            Assert.Equal(301, Tm.FireTimeWithTimeInterval(300, "k"));
            App.Run("wait 2");
            Assert.True(Tm.IsReady());
            Assert.Equal(0, Tm.FireTimeWithTimeInterval(300, "k"));    // never stamped: long past
            // A stamp 100 seconds back gives 100 elapsed and 300-100=200 left, while an interval
            // of 100 has run out and gives 0, not a negative number.
            Tm.ResetTimeStampForKey("k", -100);
            Assert.InRange(Tm.ElapsedTimeForKey("k"), 100, 101);
            Assert.InRange(Tm.FireTimeWithTimeInterval(300, "k"), 199, 200);
            Assert.Equal(0, Tm.FireTimeWithTimeInterval(100, "k"));
            // A positive offset stamps in the future: 50 ahead plus an interval of 300 gives about
            // 350.
            Tm.ResetTimeStampForKey("later", 50);
            Assert.InRange(Tm.FireTimeWithTimeInterval(300, "later"), 349, 350);
            App.Boot(dir);
            App.Run("wait 2");
            // The stamp survives a reboot on the same folder; elapsed grows only by the seconds
            // the reboot takes.
            Assert.InRange(Tm.ElapsedTimeForKey("k"), 100, 102);
            Tm.RemoveKey("k");
            Assert.False(Tm.HasKey("k"));
        }

        // With no time server the manager runs on device time after its timeout; after a sync its clock runs on
        // from the server's time.
        [Fact]
        public void TimeManagerRunsOnDeviceTimeWithoutItsServerAndOnFromASyncWithIt()
        {
            App.Fresh();
            App.Run("wait 3");
            Assert.True(Tm.IsReady());
            // Without the server, the difference is measured against device UTC: a time 100
            // seconds ahead reads 99 to 101.
            Assert.InRange(Tm.GetDifferenceTime(DateTime.UtcNow.AddSeconds(100)), 99, 101);

            Tm.UpdateNow();
            int now = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // ParseAndSaveServerTime is private, so reflection feeds it a Unix time 1000 seconds
            // behind; 1.1 seconds later the clock reads that time plus about one second.
            typeof(TimeManager).GetMethod("ParseAndSaveServerTime", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Tm, new object[] { (now - 1000).ToString() });
            System.Threading.Thread.Sleep(1100);
            Assert.InRange(Tm.GetTime(), now - 999, now - 998);
        }

        [Fact]
        public void SPlayerPrefsKeepValuesAndFallBackToDefaults()
        {
            App.Fresh();
            SPlayerPrefs.SetInt("i", 42);
            SPlayerPrefs.SetBool("b", true);
            SPlayerPrefs.SetFloat("f", 2.5f);
            SPlayerPrefs.SetString("s", "a");
            SPlayerPrefs.SetStringArray("sa", new[] { "1-100", "2-350" });
            SPlayerPrefs.SetIntArray("ia", new List<int> { 3, 0, 7 });
            SPlayerPrefs.SetListIntArray("li", new List<List<int>> { new List<int> { 1, 2 }, new List<int>(), new List<int> { 5 } });
            Assert.Equal(42, SPlayerPrefs.GetInt("i", 0));
            Assert.True(SPlayerPrefs.GetBool("b", false));
            Assert.Equal(2.5f, SPlayerPrefs.GetFloat("f", 0));
            Assert.Equal("a", SPlayerPrefs.GetString("s"));
            Assert.Equal(new[] { "1-100", "2-350" }, SPlayerPrefs.GetStringArray("sa"));
            Assert.Equal(new[] { 3, 0, 7 }, SPlayerPrefs.GetIntArray("ia", "9"));
            // The empty middle list round-trips as an empty entry, giving 1,2||5.
            Assert.Equal("1,2||5", string.Join("|", SPlayerPrefs.GetListIntArray("li", "").Select(l => string.Join(",", l))));

            // Missing keys give the defaults, the game's own included.
            Assert.Equal(7, SPlayerPrefs.GetInt("none", 7));
            // A missing string array yields a single "0" entry.
            Assert.Equal(new[] { "0" }, SPlayerPrefs.GetStringArray("none"));
            Assert.Equal(new[] { 1, 2 }, SPlayerPrefs.GetIntArray("none", "1,2"));
            // These are the game's first-run defaults: one free gift, and reminders muted.
            Assert.Equal(1, Dm.giftFree);
            Assert.True(Dm.notifyMute);

            // A stored value that fails to decrypt, or decrypts to something else, gives the default.
            PlayerPrefs.SetString("bad", "not a cipher text");
            SPlayerPrefs.SetString("word", "abc");
            // Text that does not decrypt falls back to the default for int, string and int array
            // alike, and a stored "abc" read as bool or int falls back too.
            Assert.Equal(5, SPlayerPrefs.GetInt("bad", 5));
            Assert.Equal("d", SPlayerPrefs.GetString("bad", "d"));
            Assert.Equal(new[] { 4 }, SPlayerPrefs.GetIntArray("bad", "4"));
            Assert.True(SPlayerPrefs.GetBool("word", true));
            Assert.Equal(3, SPlayerPrefs.GetInt("word", 3));
        }

        [Fact]
        public void EachScoreIsSentGroupedByTens()
        {
            App.Fresh();
            // Scores round to tens with halves going to the even ten, so 45 gives 40, 47 gives 50
            // and 95 gives 100; 150 is sent as is and 151 as OVER.
            var sent = new Dictionary<int, string> { { 0, "0" }, { 47, "50" }, { 45, "40" }, { 95, "100" }, { 123, "120" }, { 150, "150" }, { 151, "OVER" } };
            foreach (KeyValuePair<int, string> s in sent)
            {
                // Assigning curScore is itself what logs the event, so the last logged event is
                // checked after each assignment.
                Dm.curScore = s.Key;
                Assert.Equal("game_score {fb_content_id=" + s.Value + ", fb_success=1}", Facebook.Unity.FB.LoggedEvents.Last());
            }
        }
    }
}
