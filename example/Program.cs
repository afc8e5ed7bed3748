// The start: does Unity's part around the scripts. It gives the build list, loads MainMenu, presses Start,
// hosts the game as Mirror's HUD button would, then sends the player's input from stdin, one action a line.
using System;
using System.Globalization;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

static class Program
{
    static void Main()
    {
        Engine.Start(("MainMenu", Scenes.MainMenu), ("Level1", Scenes.Level1));
        Physics.IgnoreLayerCollision(Scenes.SensorLayer, Scenes.TriggerLayer);
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("Loaded scene " + scene.name);
        UnityEngine.Object.FindObjectOfType<MainMenu>().startGame();
        Engine.Frame();
        NetworkManager.singleton.StartHost();
        Engine.Frame();

        string line;
        while (Engine.running && (line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "wait") Engine.Frame(int.Parse(words[1]));
            else
            {
                if (words[0] == "`") Keyboard.current.backquoteKey.Press();
                else InputSystem.Send(NetworkClient.localPlayer.gameObject, words[0], Value(words));
                Engine.Frame();
            }
            var text = GameObject.FindGameObjectWithTag("UIManager").GetComponent<TMP_Text>().text;
            Console.WriteLine($"player at {NetworkClient.localPlayer.transform.position}, text \"{text}\"");
        }
    }

    // `Move 0 1` and `Look 10 0` carry a Vector2, `Sprint 1` a float, a plain button 1.
    static object Value(string[] words)
    {
        float At(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        return words.Length >= 3 ? new Vector2(At(1), At(2)) : words.Length == 2 ? At(1) : (object)1f;
    }
}
