/*
 * Checks start-up from a fresh data folder: the splash scene gives way to the Start menu within
 * six seconds, and a first run seeds 10000 coins, a zero best score and the tutorial flag. It then
 * reboots on the same folder and checks that coins changed afterwards are kept.
 */
using System.Globalization;
using Player;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void FirstRunSeedsCoinsAndTheMenuKeepsThemAcrossARestart()
        {
            string dir = App.Fresh();
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);
            App.Run("wait 6");
            Assert.Equal("Start", SceneManager.GetActiveScene().name);
            Assert.Contains("text coinsAddText: 10000", App.Screen());
            Assert.Contains("text bestScoreText: 0", App.Screen());
            Assert.True(DataManager.instance.showTutor);

            DataManager.instance.curCoins = 9000;
            // Booting on the folder returned by App.Fresh means the 9000 shown must come from
            // stored data, not from the 10000 first-run seed.
            App.Boot(dir);
            App.Run("wait 6");
            Assert.Contains("text coinsAddText: 9000", App.Screen());
        }

        // On a phone whose numbers use a decimal comma, the gun settings and stored floats read as written.
        [Fact]
        public void NumbersReadTheSameUnderADecimalCommaLocale()
        {
            CultureInfo before = CultureInfo.CurrentCulture;
            // The finally block puts the old culture back, so a failing assert cannot leave later
            // tests parsing numbers with a comma.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                App.Fresh();
                App.Run("wait 6");
                Assert.Equal(0.3f, Assets.Shared<Guns>().guns[0].shootSpeed);
                SPlayerPrefs.SetFloat("test_float", 1.5f);
                Assert.Equal(1.5f, SPlayerPrefs.GetFloat("test_float"));
            }
            finally { CultureInfo.CurrentCulture = before; }
        }
    }
}
