/*
 * Drives the in-game escape menu's panels and saves the music and effect volumes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EscapeMenu : MonoBehaviour
{
    public GameObject escapeMenu;
    public GameObject settingsMenu;
    public Slider musicSlider;
    public Slider sfxSlider;

    private void Start()
    {
        gameObject.SetActive(false);
    }

    public void returnToMenu() 
    {
        // Loads scene index 0 in the build order.
        SceneManager.LoadScene(0);
    }

    public void closeMenu() 
    {
        gameObject.SetActive(false);
    }

    public void openSettings() 
    {
        escapeMenu.SetActive(false);
        settingsMenu.SetActive(true);
    }

    public void closeSettings() 
    {
        escapeMenu.SetActive(true);
        settingsMenu.SetActive(false);
    }

    public void save() 
    {
        // Volumes persist in PlayerPrefs and are broadcast as types 0 and 1 before the menu
        // returns to the escape panel.
        PlayerPrefs.SetFloat("Volume0", musicSlider.value);
        PlayerPrefs.SetFloat("Volume1", sfxSlider.value);
        CustomEventManager.current.onNewVolume(0, musicSlider.value);
        CustomEventManager.current.onNewVolume(1, sfxSlider.value);
        closeSettings();
    }

}
