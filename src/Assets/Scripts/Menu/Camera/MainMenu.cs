/*
 * Starts the game by loading the next scene in build order, or quits.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    public void startGame() 
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

    public void quitGame() 
    {
        Debug.Log("Game Quit");
        Application.Quit();
    }
}
