/*
 * Switches the main menu between four panels: each Show method activates exactly one panel and
 * hides the other three, and Start opens the main panel. All four panel fields must be assigned,
 * because every method calls SetActive on each of them.
 */
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    [Header("Panels")]
    [SerializeField] private GameObject MenuPanel;
    [SerializeField] private GameObject SkinsPanel;
    [SerializeField] private GameObject MapPanel;
    [SerializeField] private GameObject MultiplayerPanel;

    private void Start()
    {
        ShowMenuPanel();
    }

    public void ShowSkinsPanel()
    {
        MenuPanel.SetActive(false);
        SkinsPanel.SetActive(true);
        MapPanel.SetActive(false);
        MultiplayerPanel.SetActive(false);
    }

    public void ShowMapPanel()
    {
        MenuPanel.SetActive(false);
        SkinsPanel.SetActive(false);
        MapPanel.SetActive(true);
        MultiplayerPanel.SetActive(false);
    }

    public void ShowMenuPanel()
    {
        MenuPanel.SetActive(true);
        SkinsPanel.SetActive(false);
        MapPanel.SetActive(false);
        MultiplayerPanel.SetActive(false);
    }

    public void ShowMultiplayerPanel()
    {
        MenuPanel.SetActive(false);
        SkinsPanel.SetActive(false);
        MapPanel.SetActive(false);
        MultiplayerPanel.SetActive(true);
    }
}
