/*
 * Tests drive the game through App: Fresh resets it, Run plays script commands (wait, tap, click,
 * trigger) and returns text, and Screen lists every shown text as "text name: value". Play and
 * FallUntilOver give the shared start and end of a run, and Get reads private fields of the
 * controller or menu. Each test begins with App.Fresh and the 6 s wait before any menu press.
 * Assertions combine scene names, GameController state, screen text and DataManager fields.
 */
using System.Linq;
using System.Reflection;
using Player;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class EndlessTests
    {
        /// <summary>
        /// Read from GameController.instance on every access, so after a scene reload it yields the
        /// new controller; PanelTimerRestartAndHomeLeaveTheRun relies on this.
        /// </summary>
        static GameController Gc { get { return GameController.instance; } }

        static T Get<T>(object target, string field)
        {
            // Reads a non-public instance field by name via reflection; a wrong name makes
            // GetField return null and this line throw, and a wrong T fails the cast.
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        // A fresh first run, the tutorial on or off, then Endless from the menu.
        static void Play(bool tutor)
        {
            App.Fresh();
            App.Run("wait 6");
            // Set after the menu's wait but before PlayPressed, so the value is in place when the
            // Game scene starts; Play(true) is what leaves the run in the Wait state.
            DataManager.instance.showTutor = tutor;
            App.Run("click StartCanvasController.PlayPressed", "wait 2");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
        }

        static void FallUntilOver()
        {
            // Polls at most 100 times at 0.1 s, about 10 s of game time, stopping as soon as the
            // run is over; a slower fall fails the assertion below.
            for (int i = 0; i < 100 && Gc.gState != GameController.GameState.GameOver; i++)
                App.Run("wait 0.1");
            Assert.Equal(GameController.GameState.GameOver, Gc.gState);
        }

        [Fact]
        public void EndlessRunShootsClimbsStreamsWallsThrowsStonesAndEndsOnAFall()
        {
            Play(false);
            Assert.Equal(GameController.GameState.Playing, Gc.gState);
            // Run's result is used as the text lines that changed during its commands: a counter
            // that did not change is absent from it, while Screen lists everything.
            Assert.Contains("text bulletsText: 8/8", App.Screen());
            Assert.DoesNotContain("continueCostText", App.Screen());
            // The tap fires and the gun climbs, so one of 8 bullets is spent and the score already
            // reads 2 after 0.3 s.
            string shot = App.Run("tap", "wait 0.3");
            Assert.Contains("text bulletsText: 7/8", shot);
            Assert.Contains("text scoreText: 2", shot);
            // The lowest wall height at the start; the checks below compare it with later walls to
            // show the low walls were replaced by new ones above.
            float lowWall = Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("Wall_")).Min(t => t.position.y);
            bool stone = false;
            // Up to 39 taps 0.5 s apart, stopping once any object named Stone exists; every fifth
            // tap fires a BulletBox pickup so the gun has ammunition.
            for (int i = 1; i < 40 && !stone; i++)
            {
                App.Run("tap", "wait 0.5");
                if (i % 5 == 0)
                    App.Run("trigger BulletBox");
                stone |= Object.FindObjectsOfType<Transform>().Any(t => t.name.StartsWith("Stone"));
            }
            Assert.True(stone);
            Assert.True(Gc.PlayerGun.transform.position.y > 40);
            // gameScore is a private float; the shown score is its whole part minus 2, for example
            // 45.7 gives 45 - 2 = 43.
            Assert.Contains("text scoreText: " + ((int)Get<float>(Gc, "gameScore") - 2), App.Screen());
            var walls = Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("Wall_")).Select(t => t.position.y).ToList();
            Assert.True(walls.Min() > lowWall && walls.Max() > Gc.PlayerGun.transform.position.y);
            // Only three to five walls exist at a time however high the gun climbs.
            Assert.InRange(walls.Count, 3, 5);

            // Empty the magazine: a tap on it does not shoot.
            for (int i = 0; i < 12; i++)
                App.Run("tap");
            Assert.Contains("text bulletsText: 0/8", App.Screen());
            Assert.DoesNotContain("bulletsText", App.Run("tap"));

            FallUntilOver();
            App.Run("wait 1");
            // The cost is kept negative; the panel shows it once the run has been over for 1 s.
            Assert.Contains("text continueCostText: -50", App.Screen());
        }

        // A revive before the first stone leaves one stone loop: stones keep at least 5 s apart.
        [Fact]
        public void AReviveKeepsASingleStoneLoop()
        {
            Play(false);
            App.Run("tap", "wait 1");
            // GameOver is called directly, so the run ends before any stone has appeared.
            Gc.GameOver();
            App.Run("wait 1", "click ContinueController.Buy", "wait 0.5", "tap");
            // Kinematic so the gun cannot fall and end the run during the 100 s of polling.
            Gc.PlayerGun.rb.isKinematic = true;
            // Instance ids count each stone once, at the first poll that sees it.
            var seen = new System.Collections.Generic.HashSet<int>();
            var times = new System.Collections.Generic.List<float>();
            for (int i = 0; i < 200; i++)
            {
                App.Run("wait 0.5");
                foreach (Transform t in Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("Stone")))
                    if (seen.Add(t.GetInstanceID()))
                        times.Add(Time.time);
            }
            Assert.Equal(GameController.GameState.Playing, Gc.gState);
            Assert.True(times.Count >= 9);
            // Zip pairs each sighting with the next. Sightings are up to 0.5 s late, so a true 5 s
            // gap can read as 4.5 s; the bound 4.4 allows for that, while a second loop would give
            // much shorter gaps.
            Assert.All(times.Zip(times.Skip(1), (a, b) => b - a), gap => Assert.True(gap > 4.4f, gap.ToString()));
        }

        [Fact]
        public void PickupsAddACoinRefillOrTopUpTheMagazineAndAJumperPushes()
        {
            Play(false);
            // 10001 is the fresh bank plus the run's one coin.
            Assert.Contains("text coinsText: 10001", App.Run("trigger Coin"));
            App.Run("tap");
            Assert.Contains("text bulletsText: 7/8", App.Screen());
            Assert.Contains("text bulletsText: 8/8", App.Run("trigger BulletBox"));
            Assert.Contains("text bulletsText: 9/8", App.Run("trigger BulletBox"));
            // Zeroed so the speed checked after the trigger comes from the jumper alone.
            Gc.PlayerGun.rb.velocity = Vector3.zero;
            App.Run("trigger Jumper");
            Assert.True(Gc.PlayerGun.rb.velocity.magnitude > 10);
        }

        // Hits within 0.1 s give no push; the sixth hit in a row on one jumper pushes with 30, not 20.
        [Fact]
        public void JumperDebouncesAndPushesHarderAfterRepeatedHits()
        {
            Play(false);
            App.Run("tap");
            Maps maps = Assets.Shared<Maps>();
            Jumper one = Object.Instantiate(maps.jumper), two = Object.Instantiate(maps.jumper);
            one.name = "TestJumperOne";
            two.name = "TestJumperTwo";
            // Both jumpers sit at one spot; only the triggers below touch them.
            one.transform.position = two.transform.position = new Vector3(50, 0, 0);
            one.gameObject.SetActive(true);
            two.gameObject.SetActive(true);
            App.Run("wait 0.2");
            one.index = -1;
            two.index = -2;
            // Hits are 0.15 s apart, past the 0.1 s window. The vertical speed is rounded to tens,
            // so 19.6 gives 20. Six hits on One give 20 five times, then 30. The hit on Two breaks
            // the row, so the next hit on One gives 20 again.
            float[] pushes = new[] { "One", "One", "One", "One", "One", "One", "Two", "One" }.Select(name =>
            {
                Gc.PlayerGun.rb.velocity = Vector3.zero;
                App.Run("trigger TestJumper" + name);
                float vy = Gc.PlayerGun.rb.velocity.y;
                App.Run("wait 0.15");
                return Mathf.Round(vy / 10) * 10;
            }).ToArray();
            Assert.Equal(new float[] { 20, 20, 20, 20, 20, 30, 20, 20 }, pushes);

            Gc.PlayerGun.rb.velocity = Vector3.zero;
            // Two triggers in one Run with no wait: the second falls inside 0.1 s and adds
            // nothing, so the speed stays one push rather than two.
            App.Run("trigger TestJumperOne", "trigger TestJumperOne");
            Assert.InRange(Gc.PlayerGun.rb.velocity.y, 10, 30);
            Gc.PlayerGun.rb.velocity = Vector3.zero;
            // Still within 0.1 s of the previous hits, so no push at all.
            App.Run("trigger TestJumperOne");
            Assert.True(Gc.PlayerGun.rb.velocity.y < 1);
        }

        [Fact]
        public void ContinueRevivesOnceThenTheRunEndsWithScoreScreenshotAndBest()
        {
            Play(false);
            App.Run("trigger Coin", "tap");
            FallUntilOver();
            App.Run("wait 1");
            Assert.Contains("text continueCostText: -50", App.Screen());
            // The height reached before the fall; the revive below puts the gun back there.
            float best = Get<float>(Gc, "gameScore");
            string revived = App.Run("click ContinueController.Buy", "wait 1");
            // One run coin and 49 from the bank pay the cost of 50: 10000 + 1 - 50 = 9951.
            Assert.Contains("text coinsText: 9951", revived);
            Assert.Contains("text bulletsText: 8/8", revived);
            Assert.DoesNotContain("continueCostText", App.Screen());
            Assert.Equal(GameController.GameState.Playing, Gc.gState);
            Assert.Equal(best, Gc.PlayerGun.transform.position.y, 2);
            // The revived gun stays kinematic until the next tap.
            Assert.True(Gc.PlayerGun.rb.isKinematic);
            Assert.Equal(9951, DataManager.instance.curCoins);

            App.Run("tap");
            FallUntilOver();
            // Read at the second game over, before the run's data is carried to the menu.
            int score = (int)Get<float>(Gc, "gameScore") - 2;
            App.Run("wait 0.5");
            // No panel with a cost appears this time, since a run can be revived only once.
            Assert.DoesNotContain("continueCostText", App.Screen());
            App.Run("wait 4");
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
            Assert.Contains("text curScoreText: " + score, App.Screen());
            // With fresh data, any score is higher than the stored best, so it becomes the best.
            Assert.Equal(score, DataManager.instance.bestScore);
            Assert.NotEmpty(DataManager.instance.curScreenShot);
            var start = Object.FindObjectOfType<StartCanvasController>();
            Assert.True(Get<GameObject>(start, "screenShotNode").activeSelf);
            Assert.True(Get<GameObject>(start, "bestScoreCap").activeSelf);
        }

        // A second press while the panel leaves (or after its timer ran out) ends the run only once.
        [Theory]
        [InlineData("ClosePressed")]
        [InlineData("HomePressed")]
        public void ASecondPressOnTheLeavingPanelBanksTheCoinsOnce(string button)
        {
            Play(false);
            App.Run("trigger Coin", "tap");
            Gc.GameOver();
            // The second press comes 0.2 s after the first, while the panel is leaving.
            App.Run("wait 1", "click ContinueController." + button, "wait 0.2", "click ContinueController." + button, "wait 3");
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
            // The run's one coin is added to the 10000 bank exactly once.
            Assert.Equal(10001, DataManager.instance.curCoins);
        }

        [Fact]
        public void PanelTimerRestartAndHomeLeaveTheRun()
        {
            Play(false);
            App.Run("tap");
            FallUntilOver();
            // No button is pressed; the panel's timer alone returns to the menu.
            App.Run("wait 7");
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
            Assert.True(DataManager.instance.curScore > 0);
            Assert.True(DataManager.instance.gameMusicSeconds > 0);

            App.Run("click StartCanvasController.PlayPressed", "wait 2");
            GameController first = Gc;
            first.GameOver();
            App.Run("wait 1", "click ContinueController.RestartPressed", "wait 2");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            // Unity's == treats a destroyed object as null, so this shows the old controller was
            // destroyed and a new one replaced it.
            Assert.True(first == null && Gc != null);
            Assert.Equal(GameController.GameState.Playing, Gc.gState);

            Gc.GameOver();
            App.Run("wait 1", "click ContinueController.HomePressed", "wait 2");
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
        }
            [Fact]
        public void TutorialWaitsForItsTapsThenLaterRunsPlayAtOnce()
        {
            Play(true);
            Assert.Equal(GameController.GameState.Wait, Gc.gState);
            Assert.Contains("text tutorText: Tap to shoot", App.Screen());
            // During the tutorial a plain tap does not shoot; only the tutorial button does.
            Assert.DoesNotContain("bulletsText", App.Run("tap"));
            Assert.Contains("text bulletsText: 7/8", App.Run("click TutorController.TutorPressed", "wait 0.5"));
            Assert.Contains("text bulletsText: 6/8", App.Run("click TutorController.TutorPressed", "wait 0.1"));
            Assert.Equal(GameController.GameState.Playing, Gc.gState);
            // The flag is cleared at the tutorial's end, so the next run below starts in Playing
            // at once.
            Assert.False(DataManager.instance.showTutor);
            // Time runs at normal speed once the tutorial is over.
            Assert.Equal(1f, Time.timeScale);
            Assert.DoesNotContain("tutorText", App.Screen());

            Gc.GameOver();
            App.Run("wait 1", "click ContinueController.HomePressed", "wait 2", "click StartCanvasController.PlayPressed", "wait 2");
            Assert.Equal(GameController.GameState.Playing, Gc.gState);
            Assert.DoesNotContain("tutorText", App.Screen());
            Assert.Contains("text bulletsText: 7/8", App.Run("tap"));
        }

        // The score is the whole units the gun rose above its start height 2; a run's score becomes the
        // best only when higher.
        [Theory]
        [InlineData(7.6f, 5, 0)]
        [InlineData(7.6f, 5, 5)]
        [InlineData(4.9f, 2, 8)]
        public void ScoreCountsWholeUnitsAboveTheStartAndOnlyAHigherScoreIsBest(float y, int score, int bestBefore)
        {
            App.Fresh();
            App.Run("wait 6");
            if (bestBefore > 0)
                DataManager.instance.UpdateBestScore(bestBefore);
            App.Run("click StartCanvasController.PlayPressed", "wait 2");
            // 7.6 gives 7 - 2 = 5 and 4.9 gives 4 - 2 = 2.
            Gc.PlayerGun.transform.position = new Vector3(0, y, 0);
            Assert.Contains("text scoreText: " + score, App.Run("wait 0.1"));
            // A new height within the same whole unit, for example 7.95, leaves the score
            // unchanged, so no scoreText line appears.
            Gc.PlayerGun.transform.position = new Vector3(0, (int)y + 0.95f, 0);
            Assert.DoesNotContain("scoreText", App.Run("wait 0.1"));
            App.Run("click ContinueController.ClosePressed", "wait 2");
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
            Assert.Equal(score, DataManager.instance.curScore);
            Assert.Equal(System.Math.Max(score, bestBefore), DataManager.instance.bestScore);
            // The best flag is set only for a strictly higher score; with 5 against a best of 5 it
            // is false.
            Assert.Equal(score > bestBefore, DataManager.instance.curBestScore);
        }

        // The first band whose from..to holds the wall index gives the section; the last band also takes
        // every later index. Percents are cumulative: the roll 1..100 takes the first entry at or above it.
        [Fact]
        public void SectionsFollowTheirBandAndCumulativePercents()
        {
            App.Fresh();
            App.Run("wait 6");
            // Replaced before PlayPressed so the new run builds its walls from these bands.
            Assets.Shared<Sections>().sectionSettings = new[]
            {
                new SectionSettings { from = 1, to = 1, bulletRow = 1, sectionsArray = new[] { 1, 2 }, percentsArray = new[] { 100, 100 } },
                new SectionSettings { from = 2, to = 2, bulletRow = 1, sectionsArray = new[] { 1, 2 }, percentsArray = new[] { 0, 100 } },
                new SectionSettings { from = 3, to = 3, bulletRow = 1, sectionsArray = new[] { 3 }, percentsArray = new[] { 100 } },
            };
            App.Run("click StartCanvasController.PlayPressed", "wait 2");
            System.Func<int[]> types = () => Get<System.Collections.Generic.List<Section>>(Gc, "sectionsInUse").Select(x => x.sectionIndex).ToArray();
            // Wall 1 uses band 1; a roll of 1..100 is at most 100, so the first entry, section 1,
            // is taken.
            Assert.Equal(new[] { 1 }, types());
            Gc.PlayerGun.transform.position = new Vector3(0, 14, 0);
            App.Run("wait 0.5");
            // Wall 2's percents are 0 and 100; no roll is 0 or lower, so the second entry, section
            // 2, is taken. Wall 3 uses band 3.
            Assert.Equal(new[] { 1, 2, 3 }, types());
            Gc.PlayerGun.transform.position = new Vector3(0, 20, 0);
            App.Run("wait 0.5");
            // Wall 4 lies beyond every band, so the last band gives section 3.
            Assert.Equal(new[] { 1, 2, 3, 3 }, types());
        }

        // A revive costs -continueCost: the run's coins pay first, the bank the rest; with too few coins
        // in all, Buy does not revive.
        [Theory]
        [InlineData(10000, -1, 2, 10000, "10001")]
        [InlineData(10000, -50, 1, 9951, "9951")]
        [InlineData(20, -50, 1, 20, null)]
        public void ReviveTakesTheCostFromTheRunsCoinsThenFromTheBank(int bank, int cost, int picked, int bankAfter, string label)
        {
            Play(false);
            // Set after the run starts, overriding the fresh bank and cost.
            DataManager.instance.curCoins = bank;
            DataManager.instance.continueCost = cost;
            for (int i = 0; i < picked; i++)
                App.Run("trigger Coin");
            Gc.GameOver();
            App.Run("wait 1");
            // Case one: the 2 run coins pay the cost of 1, the bank keeps 10000 and the screen
            // shows 10001. Case two: 1 run coin and 49 from the bank pay 50, leaving 9951. Case
            // three: 20 + 1 is short of 50, so no revive.
            string after = App.Run("click ContinueController.Buy", "wait 0.5");
            Assert.Equal(bankAfter, DataManager.instance.curCoins);
            if (label == null)
                Assert.Equal(GameController.GameState.GameOver, Gc.gState);
            else
                Assert.Contains("text coinsText: " + label, after + App.Screen());
        }
    }
}
