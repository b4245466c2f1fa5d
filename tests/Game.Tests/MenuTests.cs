using UnityEngine;
using Xunit;
using static Game.Tests.World;

namespace Game.Tests
{
    public class MenuTests
    {
        [Fact]
        public void Job1_PanelsSwitchCoinsShowAndResetAndLevelButtonsLoad()
        {
            Start("Menu");
            MenuManager menu = Get<MenuManager>();
            Assert.True(Named("MenuPanel").activeSelf);
            Assert.False(Named("SkinsPanel").activeSelf);

            menu.ShowSkinsPanel();
            Assert.True(Named("SkinsPanel").activeSelf);
            Assert.False(Named("MenuPanel").activeSelf);
            menu.ShowMultiplayerPanel();
            Assert.True(Named("MultiplayerPanel").activeSelf);
            menu.ShowMapPanel();
            Assert.True(Named("MapPanel").activeSelf);
            Assert.False(Named("MultiplayerPanel").activeSelf);
            menu.ShowMenuPanel();

            Assert.Equal("Monety: 0", Text("CoinsText"));
            CoinBank.AddCoins(7);
            MenuCoinsCounter counter = Get<MenuCoinsCounter>();
            counter.UpdateCoinsText();
            Assert.Equal("Monety: 7", Text("CoinsText"));
            counter.ResetCoins();
            Assert.Equal("Monety: 0", Text("CoinsText"));
            Assert.Equal(0, CoinBank.TotalCoins);

            LevelButtonLoader empty = new GameObject("EmptyButton").AddComponent<LevelButtonLoader>();
            string log = Console(() => { empty.LoadLevel(); Engine.Step(); });
            Assert.Contains("Nie wpisano nazwy sceny levelu", log);
            Assert.Equal("Menu", Scene);

            Time.timeScale = 0f;
            Get<UnityEngine.UI.Button>("LevelEditorButton").onClick.Invoke();
            Engine.Step();
            Assert.Equal("LevelEditor", Scene);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
