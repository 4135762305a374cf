// Levels mode: the level list, a level built from its map, the complete panel, saved stars and coins.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LevelsTests
    {
        /// <summary>
        /// Field&lt;T&gt; reads private instance fields with this, such as LevelUI.lvlBtn and
        /// CompleteController.stars.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static DataManager Dm { get { return DataManager.instance; } }

        // Boots to the menu with the tutorial done (it is not the subject here), optionally with saved levels.
        static string Menu(string lvls = null)
        {
            string dir = App.Fresh();
            App.Run("wait 6");
            Dm.showTutor = false;
            if (lvls != null)
                Dm.allLvls = lvls.Split(',').Select(int.Parse).ToList();
            return dir;
        }

        static LevelGenerator Play(int level)
        {
            // Opens the list and presses the button named Level_N; if the Game scene is not active
            // two seconds later, the assert fails before the generator is looked up.
            App.Run("click StartCanvasController.PlayLvlPressed", "click StartCanvasController.LvlBtnPressed Level_" + level, "wait 2");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            return Object.FindObjectOfType<LevelGenerator>();
        }

        /// <summary>
        /// GetField returns null for a wrong name, so a misspelt field throws here instead of
        /// yielding a default.
        /// </summary>
        static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, Private).GetValue(o); }

        // The open level list as a player sees it: active, locked or opened with its lit stars.
        static string List()
        {
            // Sorting by levelNumber keeps the string in level order whatever order
            // FindObjectsOfType returns. A sprite that is neither btnSpriteActive nor btnSpriteOff
            // counts as opened, and only then is the lit star count shown.
            return string.Join(", ", Object.FindObjectsOfType<LevelUI>().OrderBy(u => u.levelNumber).Select(u =>
            {
                string btn = Field<Image>(u, "lvlBtn").sprite.name;
                int lit = Field<Image[]>(u, "stars").Count(s => s.sprite.name == "starSpriteActive");
                return btn == "btnSpriteActive" ? "active" : btn == "btnSpriteOff" ? "locked" : "opened " + lit;
            }));
        }

        static string Saved() { return string.Join(",", Dm.allLvls); }

        [Fact]
        public void LevelOnePlaysToCompleteNextPlaysLevelTwoHomeShowsProgressAndReplayKeepsTakenCoinGone()
        {
            string dir = Menu();
            string list = App.Run("click StartCanvasController.PlayLvlPressed");
            // The list reports four levels, matching the four entries used by List() and the saved
            // strings.
            Assert.Contains("text levelNum: 4", list);
            Assert.Equal("active, locked, locked, locked", List());

            LevelGenerator lg = Play(1);
            Assert.Equal(7, lg.coinsOnLevel.Count);
            Assert.DoesNotContain(lg.levelObjects, t => t.name.StartsWith("Star") && t.gameObject.activeSelf);
            // One tap and 0.4 seconds of play bring the star inside the walls window, the same
            // rule the visibility test below checks.
            App.Run("tap", "wait 0.4");
            Assert.Contains(lg.levelObjects, t => t.name.StartsWith("Star") && t.gameObject.activeSelf);
            App.Run("trigger Coin(Clone)", "trigger Star(Clone)");
            // Taking a coin and the star does not finish the level; only the Exit trigger brings
            // up the complete panel with levelNumText.
            Assert.DoesNotContain("levelNumText", App.Screen());
            App.Run("trigger Exit", "wait 4");
            Assert.Contains("text levelNumText: 1", App.Screen());
            Image[] stars = Field<Image[]>(Object.FindObjectOfType<CompleteController>(), "stars");
            // One star of three taken lights only the first image, and the single coin adds one to
            // the seeded 10000.
            Assert.Equal(new[] { true, false, false }, stars.Select(s => s.sprite != null && s.sprite.name == "starComplite"));
            Assert.Equal(10001, Dm.curCoins);

            App.Run("click CompleteController.NextPressed", "wait 3");
            // After Next, curLvl is 1 for the second level and the generator builds its map, which
            // contains Rotator_3 pieces.
            Assert.Equal(1, Dm.curLvl);
            lg = Object.FindObjectOfType<LevelGenerator>();
            Assert.Contains(lg.levelObjects, t => t.name.StartsWith("Rotator_3"));
            App.Run("trigger Exit", "wait 4", "click CompleteController.HomePressed", "wait 3");
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
            // Level 1 is opened with its one star, level 2 is opened with none because Exit was
            // reached without a star, and level 3 becomes active.
            Assert.Equal("opened 1, opened 0, active, locked", List());
            // Taken coin indices per level: coin 7 for level 1, none for level 2.
            Assert.Equal(new[] { "7", "" }, Dm.lvlsCoins.Select(c => string.Join(",", c)));

            App.Boot(dir);
            App.Run("wait 6");
            lg = Play(1);
            // After the reboot the coin with index 7 is not rebuilt, so level 1 spawns six of its
            // seven coins.
            Assert.Equal(6, lg.coinsOnLevel.Count);
            Assert.DoesNotContain(lg.coinsOnLevel, c => c.coinIndex == 7);
        }

        /// <summary>
        /// Each row gives the saved stars, the list shown and the saved string after the list
        /// opens; opening the list rewrites a skipped -1 before a finished level to 0, e.g.
        /// 2,-1,1,-1 becomes 2,0,1,-1.
        /// </summary>
        [Theory]
        [InlineData("-1,-1,-1,-1", "active, locked, locked, locked", "-1,-1,-1,-1")]
        [InlineData("1,-1,-1,-1", "opened 1, active, locked, locked", "1,-1,-1,-1")]
        [InlineData("3,1,-1,-1", "opened 3, opened 1, active, locked", "3,1,-1,-1")]
        // A level skipped before a finished one opens with no stars; the last level, once reached, is the active one.
        [InlineData("2,-1,1,-1", "opened 2, opened 0, opened 1, active", "2,0,1,-1")]
        [InlineData("3,3,-1,2", "opened 3, opened 3, opened 0, opened 2", "3,3,0,2")]
        public void LevelListShowsActiveOpenedAndLockedLevels(string saved, string shown, string after)
        {
            Menu(saved);
            App.Run("click StartCanvasController.PlayLvlPressed");
            Assert.Equal(shown, List());
            Assert.Equal(after, Saved());
        }

        /// <summary>
        /// Level 1 is finished with one star each time: -1 rises to 1, 1 stays 1, and a stored 2 is
        /// not lowered.
        /// </summary>
        [Theory]
        [InlineData("-1,-1,-1,-1", "1,-1,-1,-1")]
        [InlineData("1,-1,-1,-1", "1,-1,-1,-1")]
        [InlineData("2,-1,-1,-1", "2,-1,-1,-1")]
        public void StarsAreSavedOnlyWhenNotFewerThanBefore(string saved, string after)
        {
            Menu(saved);
            Play(1);
            App.Run("tap", "wait 0.4", "trigger Star(Clone)", "trigger Exit", "wait 2");
            Assert.Equal(after, Saved());
        }

        [Fact]
        public void LevelObjectsShowOnlyInsideTheWallsWindow()
        {
            Menu();
            LevelGenerator lg = Play(1);
            // Level 1 spans y 6..20; at the start the walls reach y 6.
            Assert.All(lg.levelObjects, t => Assert.Equal(t.position.y <= 6, t.gameObject.activeSelf));
            // Seven taps, each followed by 0.4 seconds, lift the gun above y 25.
            for (int i = 0; i < 7; i++)
                App.Run("tap", "wait 0.4");
            Assert.True(GameController.instance.PlayerGun.transform.position.y > 25);
            // High up, the lowest walls are gone and the objects by them hidden again.
            Assert.All(lg.levelObjects, t => Assert.Equal(t.position.y >= 19, t.gameObject.activeSelf));
        }

        [Fact]
        public void AMapShowsAtMostThreeStars()
        {
            Menu();
            // A grid 3 tiles wide and 8 high, zero everywhere except the exit at row 2 and stars
            // in rows 3 to 6 of the middle column (index 3*row+1), so four stars are written and
            // only three may appear.
            var data = new List<int>(new int[3 * 8]);
            data[3 * 2 + 1] = MapLayers.Exit;
            foreach (int row in new[] { 3, 4, 5, 6 })
                data[3 * row + 1] = MapLayers.Star;
            // Replaces level 1's map in the shared Maps asset before Play builds it; the second
            // layer carries an empty object list.
            Player.Assets.Shared<Maps>().Lvls[0] = new TextAsset("{\"layers\":[{\"width\":3,\"height\":8,\"data\":[" + string.Join(",", data)
                + "]},{\"objects\":[]}]}");
            LevelGenerator lg = Play(1);
            Assert.Equal(3, lg.levelObjects.Count(t => t.name.StartsWith("Star")));
        }

        [Fact]
        public void NextOnTheLastLevelGoesHomeToTheLevelList()
        {
            // Levels 1 to 3 are done and level 4 is active; finishing it without a star saves 0
            // for it.
            Menu("3,2,1,-1");
            Play(4);
            App.Run("trigger Exit", "wait 4", "click CompleteController.NextPressed", "wait 3");
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
            Assert.Equal("opened 3, opened 2, opened 1, opened 0", List());
        }

        [Fact]
        public void FallingInALevelShowsTheContinuePanelWithTheLevelAndEndsWithoutAScore()
        {
            Menu("2,-1,-1,-1");
            Play(2);
            // A single tap followed by four seconds ends in GameOver, and the continue panel names
            // level 2.
            App.Run("tap", "wait 4");
            Assert.Equal(GameController.GameState.GameOver, GameController.instance.gState);
            Assert.Contains("text levelNumText: 2", App.Screen());
            // With no continue taken, eight more seconds return to the menu; the level run adds no
            // score and leaves the saved stars unchanged.
            App.Run("wait 8");
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
            Assert.Equal("opened 2, active, locked, locked", List());
            Assert.Equal(0, Dm.curScore);
            Assert.Equal(0, Dm.bestScore);
            Assert.Equal("2,-1,-1,-1", Saved());
        }
    }
}
