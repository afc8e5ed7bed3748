using System;
using Mirror;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds test levels as their scene files would hold them, on the stand-in engine.
static class Level
{
    // Starts the engine on these scenes, with the project's layer collision matrix.
    public static void Start(params (string, Action)[] scenes)
    {
        Engine.Start(scenes);
        Physics.IgnoreLayerCollision(Scenes.SensorLayer, Scenes.TriggerLayer);
    }

    // A one-scene level (AllSystems, camera, floor, spawn point, network manager) hosted by Mirror,
    // with what `build` adds; returns the local player, or null without one.
    public static GameObject Host(Action build = null, bool player = true)
    {
        Start(("Level", () => Standard(build, player)));
        NetworkManager.singleton.StartHost();
        Engine.Frame();
        return player ? NetworkClient.localPlayer.gameObject : null;
    }

    public static void Standard(Action build, bool player = true)
    {
        Scenes.Systems();
        Scenes.Box(Scenes.Make("Floor", new Vector3(0, -0.5f, 0)), new Vector3(60, 1, 60));
        Scenes.Make("SpawnPoint", new Vector3(0, 1, 0)).tag = "SpawnPoint";
        if (player) Scenes.Make("NetworkManager", Vector3.zero).AddComponent<BN_NetworkManager>().playerPrefab = Scenes.PlayerPrefab();
        else Scenes.Make("NetworkManager", Vector3.zero).AddComponent<NetworkManager>();
        build?.Invoke();
    }

    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, was {actual}");

    // What Debug wrote while `act` ran: Log to stdout, or warnings and errors to stderr.
    public static string Logged(Action act, bool errors = false)
    {
        var saved = errors ? Console.Error : Console.Out;
        var log = new System.IO.StringWriter();
        if (errors) Console.SetError(log); else Console.SetOut(log);
        try { act(); }
        finally { if (errors) Console.SetError(saved); else Console.SetOut(saved); }
        return log.ToString();
    }
}
