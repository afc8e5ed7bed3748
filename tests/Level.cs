using System;
using Mirror;
using UnityEngine;
using Xunit;
using static Scenes;
using static UnityEngine.Engine;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds test levels as their scene files would hold them, on the stand-in engine.
static class Level
{
    // Starts the engine on these scenes, with the project's layer collision matrix.
    public static void Start(params (string, Action)[] scenes)
    {
        Engine.Start(scenes);
        // Sensors never collide with triggers.
        Physics.IgnoreLayerCollision(SensorLayer, TriggerLayer);
    }

    // A one-scene level, the base of every level and what `build` adds, hosted by Mirror after its first frame
    // as the start does; returns the local player.
    public static GameObject Host(Action build = null)
    {
        Start(("Level", () => { Base(); build?.Invoke(); }));
        Frame();
        NetworkManager.singleton.StartHost();
        Frame();
        return NetworkClient.localPlayer.gameObject;
    }

    /// <summary>
    /// A kinematic, gravity-free enemy with empty waypoint and delay arrays. The tests read
    /// useGravity turning true as frozen.
    /// </summary>
    public static FlyingDrone Drone(string name, Vector3 position)
    {
        var g = Solid(name, position, "Enemy", true);
        g.GetComponent<Rigidbody>().isKinematic = true;
        g.GetComponent<Rigidbody>().useGravity = false;
        var drone = g.AddComponent<FlyingDrone>();
        drone.waypoints = new Transform[0];
        drone.delayAtWaypointSecs = new float[0];
        drone.animator = g.AddComponent<Animator>();
        drone.moving = drone.notMoving = drone.startStop = Audio(g);
        return drone;
    }

    /// <summary>
    /// Passes only when the distance is strictly below the tolerance, 0.05 by default.
    /// </summary>
    public static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, was {actual}");

    // What Debug wrote while `act` ran: Log to stdout, or warnings and errors to stderr.
    public static string Logged(Action act, bool errors = false)
    {
        var saved = errors ? Console.Error : Console.Out;
        var log = new System.IO.StringWriter();
        if (errors) Console.SetError(log); else Console.SetOut(log);
        // The finally restores the console even when act throws, so later output goes to the real
        // stream again.
        try { act(); }
        finally { if (errors) Console.SetError(saved); else Console.SetOut(saved); }
        return log.ToString();
    }
}
