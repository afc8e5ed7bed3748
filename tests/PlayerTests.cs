using System;
using System.IO;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayerTests
{
    static FlyingDrone Drone(string name, Vector3 position)
    {
        var g = Scenes.Solid(name, position, "Enemy", true);
        g.GetComponent<Rigidbody>().isKinematic = true;
        g.GetComponent<Rigidbody>().useGravity = false;
        var drone = g.AddComponent<FlyingDrone>();
        drone.waypoints = new Transform[0];
        drone.delayAtWaypointSecs = new float[0];
        drone.animator = g.AddComponent<Animator>();
        drone.moving = drone.notMoving = drone.startStop = Scenes.Audio(g);
        return drone;
    }

    static string Text() => GameObject.FindGameObjectWithTag("UIManager").GetComponent<TMP_Text>().text;

    // J1: players spawn at SpawnPoint and SpawnPoint2, record their spawn, and spawn again after a scene change.
    [Fact]
    public void HostSpawnsPlayersAndRespawnsThemInTheNextScene()
    {
        Level.Start(("A", () => Level.Standard(() => Scenes.Make("Spawn2", new Vector3(5, 1, 0)).tag = "SpawnPoint2")),
            ("B", () => Level.Standard(() => GameObject.Find("SpawnPoint").transform.position = new Vector3(-8, 1, 4))));
        NetworkManager.singleton.StartHost();
        var p1 = NetworkClient.localPlayer.gameObject;
        var p2 = NetworkServer.ConnectRemoteClient().identity.gameObject;
        Level.Near(new Vector3(0, 1, 0), p1.transform.position);
        Level.Near(new Vector3(5, 1, 0), p2.transform.position);
        Assert.Equal((true, false), (p1.GetComponent<PlayerControl>().isLocalPlayer, p2.GetComponent<PlayerControl>().isLocalPlayer));
        Assert.Equal(2, NetworkManager.singleton.numPlayers);

        Engine.Frame();
        p1.transform.position = new Vector3(3, 1, 3);
        p1.GetComponent<KillPlayer>().kill();
        Level.Near(new Vector3(0, 1, 0), p1.transform.position);

        NetworkManager.singleton.ServerChangeScene("B");
        Engine.Frame();
        Assert.Equal("B", SceneManager.GetActiveScene().name);
        Assert.True(p1 == null && p2 == null);
        Level.Near(new Vector3(-8, 1, 4), NetworkClient.localPlayer.transform.position);
        Level.Near(new Vector3(-8, 1, 4), NetworkServer.connections[1].identity.transform.position);
        Assert.Equal(2, NetworkManager.singleton.numPlayers);
    }

    // J2: move, look, sprint, jump and the cursor lock, for the local player only.
    [Fact]
    public void LocalPlayerWalksLooksSprintsAndJumps()
    {
        var p = Level.Host(() => Scenes.Make("Spawn2", new Vector3(10, 1, 0)).tag = "SpawnPoint2");
        var remote = NetworkServer.ConnectRemoteClient().identity.gameObject;
        var animator = p.GetComponent<Animator>();
        Engine.Frame(5);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        InputSystem.Send(p, "Move", new Vector2(0, 1));
        InputSystem.Send(remote, "Move", new Vector2(0, 1));
        Engine.Frame(61);
        Level.Near(new Vector3(0, 1, 4), p.transform.position, 0.1f);
        Level.Near(new Vector3(10, 1, 0), remote.transform.position);
        Assert.Equal(1f, animator.GetFloat("MovingSpeed"));

        InputSystem.Send(p, "Sprint", 1f);
        InputSystem.Send(p, "Look", new Vector2(15, 0));
        Engine.Frame(60);
        InputSystem.Send(p, "Look", new Vector2(0, 0));
        InputSystem.Send(p, "Sprint", 0f);
        Assert.Equal(90, p.transform.eulerAngles.y, 0);
        Engine.Frame(60);
        Assert.True(p.transform.position.x > 3.5f && p.transform.position.z > 7.5f, p.transform.position.ToString());

        InputSystem.Send(p, "Move", new Vector2(0, 0));
        InputSystem.Send(p, "Jump", 1f);
        Engine.Frame(10);
        Assert.Equal(0f, animator.GetFloat("MovingSpeed"));
        Assert.True(p.transform.position.y > 1.5f);
        float top = p.transform.position.y;
        InputSystem.Send(p, "Jump", 1f);
        Engine.Frame();
        Assert.True(p.transform.position.y <= top + 0.01f);
        Engine.Frame(60);
        Assert.Equal(1f, p.transform.position.y, 1);

        Keyboard.current.backquoteKey.Press();
        Engine.Frame();
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Keyboard.current.backquoteKey.Press();
        Engine.Frame();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    // J3: a shot freezes its target, the next shot thaws it and freezes the new one, Unfreeze thaws; a miss logs "null".
    [Fact]
    public void FreezeGunFreezesOneTargetAtATime()
    {
        FlyingDrone a = null, b = null;
        var p = Level.Host(() => { a = Drone("A", new Vector3(0, 1.5f, 6)); b = Drone("B", new Vector3(6, 1.5f, 0)); });
        Engine.Frame();
        InputSystem.Send(p, "Fire");
        Assert.Equal((true, false), (a.GetComponent<Rigidbody>().useGravity, a.GetComponent<Rigidbody>().isKinematic));
        Assert.Equal(0f, a.animator.GetFloat("RotorSpeed"));
        Assert.Single(p.GetComponent<AudioSource>().oneShots);
        var path = GameObject.Find("ParticlePath(Clone)").GetComponent<ParticleSystem>();
        Assert.Equal(Vector3.Distance(new Vector3(0.3f, 1.3f, 0.4f), new Vector3(0, 1.5f, 5.5f)) / 2, path.shape.radius, 2);

        InputSystem.Send(p, "Look", new Vector2(15, 0));
        Engine.Frame(60);
        InputSystem.Send(p, "Look", new Vector2(0, 0));
        InputSystem.Send(p, "Fire");
        Assert.Equal((false, true), (a.GetComponent<Rigidbody>().useGravity, a.GetComponent<Rigidbody>().isKinematic));
        Assert.True(b.GetComponent<Rigidbody>().useGravity);

        InputSystem.Send(p, "Unfreeze");
        Assert.Equal((false, 1f), (b.GetComponent<Rigidbody>().useGravity, b.animator.GetFloat("RotorSpeed")));

        InputSystem.Send(p, "Look", new Vector2(15, 0));
        Engine.Frame(60);
        Assert.Contains("null", Level.Logged(() => InputSystem.Send(p, "Fire")));
        Assert.Equal(2, p.GetComponent<AudioSource>().oneShots.Count);
    }

    // J4: the interaction text, picking up and dropping a crate, activating an action, and a wall that blocks.
    [Fact]
    public void PlayerPicksUpDropsAndActivates()
    {
        GameObject crate = null;
        var p = Level.Host(() => crate = Scenes.Solid("Crate", new Vector3(0, 0.5f, 2), "Pickup", true));
        Engine.Frame(2);
        Assert.Equal("Press E to interact with Crate.", Text());

        InputSystem.Send(p, "Interact");
        Engine.Frame(2);
        Level.Near(p.transform.Find("HoldPosition").position, crate.transform.position);
        Assert.False(crate.GetComponent<Rigidbody>().useGravity);
        Assert.Equal("", Text());
        Assert.Equal(NetworkClient.connection, crate.GetComponent<NetworkIdentity>().connectionToClient);

        InputSystem.Send(p, "Interact");
        Engine.Frame(60);
        Assert.True(crate.GetComponent<Rigidbody>().useGravity);
        Assert.Equal(0.5f, crate.transform.position.y, 1);
        Assert.Null(crate.GetComponent<NetworkIdentity>().connectionToClient);
    }

    [Fact]
    public void InteractingNeedsPermissionAndAClearLine()
    {
        OpenDoor door = null, locked = null;
        GameObject crate = null;
        var p = Level.Host(() =>
        {
            door = Scenes.Door("Door", new Vector3(0, 0.5f, 2));
            door.canPlayerActivate = true;
            locked = Scenes.Door("Locked", new Vector3(20, 0.5f, 2));
            Scenes.Box(Scenes.Make("Wall", new Vector3(-20, 1, 1)), new Vector3(2, 3, 0.2f)).gameObject.layer = Scenes.WallLayer;
            crate = Scenes.Solid("Crate", new Vector3(-20, 0.5f, 2), "Pickup", true);
        });
        Engine.Frame();
        InputSystem.Send(p, "Interact");
        Assert.True(door.active);

        p.transform.position = new Vector3(20, 1, 0);
        Engine.Frame(2);
        InputSystem.Send(p, "Interact");
        Assert.False(locked.active);

        p.transform.position = new Vector3(-20, 1, 0);
        Engine.Frame(2);
        Assert.Equal("Press E to interact with Crate.", Text());
        InputSystem.Send(p, "Interact");
        Assert.False(p.GetComponent<Interaction>().isHoldingItem);
    }

    // J12: each ping shows its own marker 2 above the aimed point (or the player) and hides the player's others.
    [Fact]
    public void PingsMoveTheirMarkers()
    {
        MeshRenderer move = null, follow = null, freeze = null, look = null, other = null;
        MeshRenderer Marker<T>(bool isP1 = true) where T : MonoBehaviour
        {
            var g = Scenes.Make(typeof(T).Name, new Vector3(0, -50, 0));
            g.AddComponent<T>().GetType().GetField("isP1").SetValue(g.GetComponent<T>(), isP1);
            return g.AddComponent<MeshRenderer>();
        }
        var p = Level.Host(() =>
        {
            Scenes.Solid("Target", new Vector3(0, 1.5f, 6));
            move = Marker<MovePingController>(); follow = Marker<FollowPingController>();
            freeze = Marker<FreezePingController>(); look = Marker<LookPingController>();
            other = Marker<MovePingController>(false);
        });
        Engine.Frame();
        var aimed = new Vector3(0, 1.5f, 5.5f);

        InputSystem.Send(p, "MovePing");
        Level.Near(aimed + Vector3.up * 2, move.transform.position);
        InputSystem.Send(p, "FreezePing");
        Level.Near(aimed + Vector3.up * 2, freeze.transform.position);
        Assert.Equal((false, true), (move.enabled, freeze.enabled));
        InputSystem.Send(p, "LookPing");
        Level.Near(aimed + Vector3.up * 2, look.transform.position);
        InputSystem.Send(p, "FollowPing");
        Level.Near(p.transform.position + Vector3.up * 2, follow.transform.position);
        Assert.Equal((false, false, false, true), (move.enabled, freeze.enabled, look.enabled, follow.enabled));
        Assert.Equal(-50, other.transform.position.y);
        Assert.True(other.enabled);
    }

    // J17: the goal waits for every player before the next scene; the death plane respawns players and removes the rest.
    [Fact]
    public void GoalWaitsForAllPlayersAndDeathPlaneRespawns()
    {
        GameObject crate = null;
        Level.Start(("Level", () => Level.Standard(() =>
        {
            Scenes.Make("Spawn2", new Vector3(5, 1, 0)).tag = "SpawnPoint2";
            var goal = Scenes.Make("Goal", new Vector3(0, 1, 20));
            goal.layer = Scenes.TriggerLayer;
            Scenes.Box(goal, new Vector3(4, 2, 2), true);
            goal.AddComponent<GoalPoint>().nextScene = "Level2";
            var death = Scenes.Make("Death", new Vector3(0, -20, 0));
            death.layer = Scenes.TriggerLayer;
            Scenes.Box(death, new Vector3(100, 2, 100), true);
            death.AddComponent<DeathPlane>();
            crate = Scenes.Solid("Crate", new Vector3(30, 0.5f, 30), "Pickup", true);
        })), ("Level2", () => Level.Standard(null)));
        NetworkManager.singleton.StartHost();
        var p1 = NetworkClient.localPlayer.gameObject;
        var p2 = NetworkServer.ConnectRemoteClient().identity.gameObject;
        Engine.Frame();

        p1.transform.position = new Vector3(0, -19, 0);
        crate.transform.position = new Vector3(30, -19, 30);
        Engine.Frame();
        Level.Near(new Vector3(0, 1, 0), p1.transform.position);
        Assert.False(crate.activeSelf);
        Assert.True(p1.GetComponent<PlayerControl>().groundSensor.gameObject.activeSelf);

        p1.transform.position = new Vector3(0, 1, 20);
        Engine.Frame(5);
        Assert.Equal("Level", SceneManager.GetActiveScene().name);
        p2.transform.position = new Vector3(1, 1, 20);
        Engine.Frame();
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
        Assert.Equal(2, NetworkManager.singleton.numPlayers);
    }

    // J18: the menu input opens and closes the escape menu, except in the MainMenu scene.
    [Fact]
    public void MenuInputTogglesTheEscapeMenuOutsideTheMainMenu()
    {
        var p = Level.Host();
        var menu = GameObject.Find("AllSystems").transform.Find("EscapeMenuCanvas").gameObject;
        Engine.Frame();
        Assert.False(menu.activeSelf);
        InputSystem.Send(p, "OpenCloseMenu");
        Assert.True(menu.activeSelf);
        InputSystem.Send(p, "OpenCloseMenu");
        Assert.False(menu.activeSelf);

        Level.Start(("MainMenu", () => Level.Standard(null)));
        NetworkManager.singleton.StartHost();
        Engine.Frame(2);
        InputSystem.Send(NetworkClient.localPlayer.gameObject, "OpenCloseMenu");
        Assert.False(GameObject.Find("AllSystems").transform.Find("EscapeMenuCanvas").gameObject.activeSelf);
    }
}
