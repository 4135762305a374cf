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
            App.Boot(dir);
            App.Run("wait 6");
            Assert.Contains("text coinsAddText: 9000", App.Screen());
        }
    }
}
