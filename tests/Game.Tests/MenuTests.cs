/*
 * Tests the main menu scene: switching panels, the coin counter and its reset, level buttons, and
 * the skin shop with buying and choosing, plus how a skin's id and the chosen skin fall back.
 * ShopItem and ItemText read the shop's generated rows under Content by index and the named text
 * inside a row. The shop tests check both the UI text and the stored state in CoinBank and
 * PlayerPrefs.
 */
using Example;
using UnityEngine;
using UnityEngine.UI;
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

            // Each Show method activates one panel and hides the one shown before.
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
            // The text is checked only after UpdateCoinsText, so the test does not rely on the
            // counter reacting to AddCoins by itself.
            MenuCoinsCounter counter = Get<MenuCoinsCounter>();
            counter.UpdateCoinsText();
            Assert.Equal("Monety: 7", Text("CoinsText"));
            counter.ResetCoins();
            Assert.Equal("Monety: 0", Text("CoinsText"));
            Assert.Equal(0, CoinBank.TotalCoins);

            // A fresh loader with no scene name; Console captures the log while it tries to load,
            // and the scene must stay Menu.
            LevelButtonLoader empty = new GameObject("EmptyButton").AddComponent<LevelButtonLoader>();
            string log = Console(() => { empty.LoadLevel(); Engine.Step(); });
            Assert.Contains("Nie wpisano nazwy sceny levelu", log);
            Assert.Equal("Menu", Scene);

            // timeScale is set to 0 before the editor button; the load must restore 1 so the next
            // scene is not frozen.
            Time.timeScale = 0f;
            Get<UnityEngine.UI.Button>("LevelEditorButton").onClick.Invoke();
            Engine.Step();
            Assert.Equal("LevelEditor", Scene);
            Assert.Equal(1f, Time.timeScale);
        }
    
        private static Transform ShopItem(int index)
        {
            return Named("Content").transform.GetChild(index);
        }

        private static string ItemText(int index, string part)
        {
            // includeInactive true also finds texts on hidden children; if no text has that name,
            // Find returns null and reading text throws.
            return System.Array.Find(ShopItem(index).GetComponentsInChildren<TMPro.TMP_Text>(true), text => text.name == part).text;
        }

        [Fact]
        public void Job2_TheShopListsSkinsBuysWithCoinsRefusesTooFewAndChoosesOwnedOnes()
        {
            Start("Menu");
            // 10 coins are enough for the skin priced 5 but not for the third one.
            CoinBank.AddCoins(10);
            Get<MenuManager>().ShowSkinsPanel();
            // A step lets the shop build its rows before they are counted.
            Engine.Step();
            Assert.Equal(3, Named("Content").transform.childCount);
            // Row 0 is the default skin, owned and selected, so its button is disabled.
            Assert.Equal("Kupione", ItemText(0, "Price"));
            Assert.Equal("Wybrany", ItemText(0, "Label"));
            Assert.False(ShopItem(0).GetComponentInChildren<Button>().interactable);
            Assert.True(ShopItem(0).Find("Selected").gameObject.activeSelf);
            Assert.Equal("Cena: 5", ItemText(1, "Price"));
            Assert.Equal("Kup", ItemText(1, "Label"));
            Assert.False(ShopItem(1).Find("Selected").gameObject.activeSelf);
            Assert.Equal("Monety: 10", Text("ShopCoinsText"));

            // Buying row 1 takes its price of 5, leaving 5, and selects it at once.
            ShopItem(1).GetComponentInChildren<Button>().onClick.Invoke();
            Engine.Step();
            Assert.Equal(5, CoinBank.TotalCoins);
            Assert.Equal("Kupiono skina: Czerwony", Text("ShopStatusText"));
            Assert.Equal("Wybrany", ItemText(1, "Label"));
            Assert.Equal("Wybierz", ItemText(0, "Label"));
            Assert.Equal("Monety: 5", Text("ShopCoinsText"));

            // The third skin costs more than the 5 left, so it is refused, no coins are taken and
            // "red" stays selected.
            ShopItem(2).GetComponentInChildren<Button>().onClick.Invoke();
            Engine.Step();
            Assert.Equal("Za mało monet!", Text("ShopStatusText"));
            Assert.Equal(5, CoinBank.TotalCoins);
            Assert.Equal("Kup", ItemText(2, "Label"));
            Assert.Equal("red", PlayerPrefs.GetString("SelectedSkinId"));

            // Choosing the owned default costs nothing and moves the selection back.
            ShopItem(0).GetComponentInChildren<Button>().onClick.Invoke();
            Engine.Step();
            Assert.Equal("Wybrano skina: Domyślny", Text("ShopStatusText"));
            Assert.Equal(5, CoinBank.TotalCoins);
            Assert.Equal("Wybrany", ItemText(0, "Label"));
            Assert.Equal("Wybierz", ItemText(1, "Label"));
        }

        [Fact]
        public void AnUnknownOrEmptyChosenSkinFallsBackToTheDefaultAndIsWrittenBack()
        {
            Start("Menu");

            // Both an unknown id and an empty one resolve to "default", which is then written back
            // into PlayerPrefs.
            foreach (string chosen in new[] { "ghost", "" })
            {
                PlayerPrefs.SetString("SelectedSkinId", chosen);
                Assert.Equal("default", SkinStorage.GetSelectedSkin(Assets.Skins).GetId());
                Assert.Equal("default", PlayerPrefs.GetString("SelectedSkinId"));
            }
        }

        [Fact]
        public void ASkinIdFallsBackThroughItsNameAndPrefabAndTheDefaultToTheFirstSkin()
        {
            // A blank id falls back to the name, no id or name falls back to the prefab's name,
            // and an entry with none of these gives "Skin".
            Assert.Equal("Zloty", new SkinEntry { skinId = " ", skinName = "Zloty" }.GetId());
            Assert.Equal("Skin_red", new SkinEntry { skinPrefab = Assets.Skins.skins[1].skinPrefab }.GetId());
            Assert.Equal("Skin", new SkinEntry().GetId());

            SkinDatabase database = ScriptableObject.CreateInstance<SkinDatabase>();
            database.skins.Add(new SkinEntry { skinId = "a" });
            database.skins.Add(new SkinEntry { skinId = "b" });
            // With no entry owned by default the first one is the default; once another is, that
            // one wins. The id lookup is case sensitive, so "A" does not match "a".
            Assert.Equal("a", database.GetDefaultSkin().GetId());
            database.skins[1].ownedByDefault = true;
            Assert.Equal("b", database.GetDefaultSkin().GetId());
            Assert.Null(database.GetSkinById("A"));
        }
    }
}
