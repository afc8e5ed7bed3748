// The start: does Unity's part around the scripts. It gives the build list, loads MainMenu, presses Start,
// hosts the game as Mirror's HUD button would, then sends the player's input from stdin, one action a line,
// and clicks the menus' buttons and drags their sliders as Unity's UI would.
using System;
using System.Collections.Generic;
using System.Globalization;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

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
                else if (words[0] == "click") GameObject.Find(words[1])?.SendMessage(words[2]);
                else if (words[0] == "slide") Slide(GameObject.Find(words[1])?.GetComponent<Slider>(), words[2]);
                else InputSystem.Send(NetworkClient.localPlayer.gameObject, words[0], Value(words));
                Engine.Frame();
            }
            var parts = new List<string>();
            if (NetworkClient.localPlayer != null)
            {
                var text = GameObject.FindGameObjectWithTag("UIManager").GetComponent<TMP_Text>().text;
                parts.Add($"player at {NetworkClient.localPlayer.transform.position}, text \"{text}\"");
            }
            // The escape menu's open panel, while the menu is open.
            foreach (var panel in new[] { "EscapePanel", "SettingsPanel" })
                if (GameObject.Find(panel) != null) parts.Add("menu " + panel);
            if (parts.Count > 0) Console.WriteLine(string.Join(", ", parts));
        }
    }

    // What dragging a UI Slider does: sets its value.
    static void Slide(Slider slider, string value)
    {
        if (slider != null) slider.value = float.Parse(value, CultureInfo.InvariantCulture);
    }

    // `Move 0 1` and `Look 10 0` carry a Vector2, `Sprint 1` a float, a plain button 1.
    static object Value(string[] words)
    {
        float At(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        return words.Length >= 3 ? new Vector2(At(1), At(2)) : words.Length == 2 ? At(1) : (object)1f;
    }
}
