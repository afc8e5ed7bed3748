/*
 * Drives networked player behaviour in host mode: Level.Start or Host builds the scenes, Send
 * feeds named input actions to a player, Frame advances the simulation, and Near compares
 * positions. Most checks come after a fixed number of frames, so the expected positions and angles
 * depend on the speeds the player scripts use. Tests cover spawning across scene changes, movement
 * and jumping, the freeze gun, interaction, pings, the goal and death plane, and the escape menu.
 */
using System;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static Level;
using static Scenes;
using static UnityEngine.Engine;
using static UnityEngine.InputSystem.InputSystem;

public class PlayerTests
{
    /// <summary>
    /// Reads the interaction prompt from the TMP_Text on the object tagged UIManager.
    /// </summary>
    static string Text() => GameObject.FindGameObjectWithTag("UIManager").GetComponent<TMP_Text>().text;

    // Players spawn at SpawnPoint and SpawnPoint2, record their spawn, and spawn again after a scene change.
    [Fact]
    public void HostSpawnsPlayersAndRespawnsThemInTheNextScene()
    {
        // Scene A adds a second spawn at (5, 1, 0) for the remote player; scene B only moves
        // SpawnPoint and has no SpawnPoint2.
        Level.Start(("A", () => { Base(); Make("Spawn2", new Vector3(5, 1, 0)).tag = "SpawnPoint2"; }),
            ("B", () => { Base(); GameObject.Find("SpawnPoint").transform.position = new Vector3(-8, 1, 4); }));
        NetworkManager.singleton.StartHost();
        var p1 = NetworkClient.localPlayer.gameObject;
        // ConnectRemoteClient adds a second, non-local connection, whose player takes SpawnPoint2.
        var p2 = NetworkServer.ConnectRemoteClient().identity.gameObject;
        Near(new Vector3(0, 1, 0), p1.transform.position);
        Near(new Vector3(5, 1, 0), p2.transform.position);
        Assert.Equal((true, false), (p1.GetComponent<PlayerControl>().isLocalPlayer, p2.GetComponent<PlayerControl>().isLocalPlayer));

        Frame();
        NetworkManager.singleton.ServerChangeScene("B");
        Frame();
        Assert.Equal("B", SceneManager.GetActiveScene().name);
        // kill returns the player to its recorded spawn, which must now be B's SpawnPoint at (-8,
        // 1, 4), not the spawn it had in A.
        NetworkClient.localPlayer.GetComponent<KillPlayer>().kill();
        Near(new Vector3(-8, 1, 4), NetworkClient.localPlayer.transform.position);
        // Connection key 1 is the remote client; with no SpawnPoint2 in B it is expected at
        // SpawnPoint as well.
        Near(new Vector3(-8, 1, 4), NetworkServer.connections[1].identity.transform.position);
        Assert.Equal(2, NetworkManager.singleton.numPlayers);
    }

    // Move, look, sprint, jump and the cursor lock, for the local player only.
    [Fact]
    public void LocalPlayerWalksLooksSprintsAndJumps()
    {
        var p = Host(() => Make("Spawn2", new Vector3(10, 1, 0)).tag = "SpawnPoint2");
        var remote = NetworkServer.ConnectRemoteClient().identity.gameObject;
        var animator = p.GetComponent<Animator>();
        Frame(5);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Send(p, "Move", new Vector2(0, 1));
        // The remote player gets the same input but must stay put, since only the local player
        // acts on it.
        Send(remote, "Move", new Vector2(0, 1));
        Frame(61);
        // 61 frames of forward input carry the player four units along z.
        Near(new Vector3(0, 1, 4), p.transform.position, 0.1f);
        Near(new Vector3(10, 1, 0), remote.transform.position);
        Assert.Equal(1f, animator.GetFloat("MovingSpeed"));

        Send(p, "Sprint", 1f);
        // 60 frames of a look delta of 15 turn the player 90°, so each unit of look turns it 0.1°
        // per frame.
        Send(p, "Look", new Vector2(15, 0));
        Frame(60);
        Send(p, "Look", new Vector2(0, 0));
        Send(p, "Sprint", 0f);
        Assert.Equal(90, p.transform.eulerAngles.y, 0);
        Frame(60);
        // Walking along x after the turn gives x above 3.5; z above 7.5 needs the sprinting turn
        // to have carried the player over 3.5 further along z.
        Assert.True(p.transform.position.x > 3.5f && p.transform.position.z > 7.5f, p.transform.position.ToString());

        Send(p, "Move", new Vector2(0, 0));
        Send(p, "Jump", 1f);
        Frame(10);
        Assert.Equal(0f, animator.GetFloat("MovingSpeed"));
        Assert.True(p.transform.position.y > 1.5f);
        float top = p.transform.position.y;
        // A second Jump while airborne must not lift the player above its current height.
        Send(p, "Jump", 1f);
        Frame();
        Assert.True(p.transform.position.y <= top + 0.01f);
        Frame(60);
        Assert.Equal(1f, p.transform.position.y, 1);

        Keyboard.current.backquoteKey.Press();
        Frame();
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Keyboard.current.backquoteKey.Press();
        Frame();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    // A shot freezes its target, the next shot thaws it and freezes the new one, Unfreeze thaws; a miss logs "null".
    [Fact]
    public void FreezeGunFreezesOneTargetAtATime()
    {
        FlyingDrone a = null, b = null;
        // The drones are built without gravity, so gravity being on marks a frozen drone.
        bool Frozen(FlyingDrone d) => d.GetComponent<Rigidbody>().useGravity;
        var p = Host(() => { a = Drone("A", new Vector3(0, 1.5f, 6)); b = Drone("B", new Vector3(6, 1.5f, 0)); });
        Frame();
        // Facing +z, the shot hits A, whose near face is at z 5.5.
        Send(p, "Fire");
        Assert.True(Frozen(a));
        Assert.Single(p.GetComponent<AudioSource>().oneShots);
        var path = GameObject.Find("ParticlePath(Clone)").GetComponent<ParticleSystem>();
        // The radius is half the distance from (0.3, 1.3, 0.4) to the hit point (0, 1.5, 5.5):
        // √26.14 ≈ 5.11, halved ≈ 2.56.
        Assert.Equal(Vector3.Distance(new Vector3(0.3f, 1.3f, 0.4f), new Vector3(0, 1.5f, 5.5f)) / 2, path.shape.radius, 2);

        Send(p, "Look", new Vector2(15, 0));
        Frame(60);
        Send(p, "Look", new Vector2(0, 0));
        // Turned 90°, the player faces +x and B; this shot thaws A before freezing B.
        Send(p, "Fire");
        Assert.Equal((false, true), (Frozen(a), Frozen(b)));
        Send(p, "Unfreeze");
        Assert.False(Frozen(b));

        Send(p, "Look", new Vector2(15, 0));
        Frame(60);
        // Facing -z nothing is hit; the miss logs "null" and, as the count of 2 shows, plays no
        // sound.
        Assert.Contains("null", Logged(() => Send(p, "Fire")));
        Assert.Equal(2, p.GetComponent<AudioSource>().oneShots.Count);
    }

    // The interaction text, picking up and dropping a crate, activating an action, and a wall that blocks.
    [Fact]
    public void PlayerPicksUpDropsAndActivates()
    {
        GameObject crate = null;
        var p = Host(() => crate = Solid("Crate", new Vector3(0, 0.5f, 2), "Pickup", true));
        Frame(2);
        Assert.Equal("Press E to interact with Crate.", Text());

        Send(p, "Interact");
        Frame(2);
        // Holding moves the crate to HoldPosition, turns its gravity off, clears the prompt and
        // gives the local client authority over it.
        Near(p.transform.Find("HoldPosition").position, crate.transform.position);
        Assert.False(crate.GetComponent<Rigidbody>().useGravity);
        Assert.Equal("", Text());
        Assert.Equal(NetworkClient.connection, crate.GetComponent<NetworkIdentity>().connectionToClient);

        Send(p, "Interact");
        // Sixty frames let the dropped crate fall to its resting height of 0.5, and its client
        // authority is removed.
        Frame(60);
        Assert.True(crate.GetComponent<Rigidbody>().useGravity);
        Assert.Equal(0.5f, crate.transform.position.y, 1);
        Assert.Null(crate.GetComponent<NetworkIdentity>().connectionToClient);
    }

    /// <summary>
    /// A door activates only when canPlayerActivate is set, and a wall between player and crate
    /// blocks the pickup even though the prompt still names the crate.
    /// </summary>
    [Fact]
    public void InteractingNeedsPermissionAndAClearLine()
    {
        OpenDoor door = null, locked = null;
        GameObject crate = null;
        var p = Host(() =>
        {
            door = Door("Door", new Vector3(0, 0.5f, 2));
            door.canPlayerActivate = true;
            locked = Door("Locked", new Vector3(20, 0.5f, 2));
            // The wall stands at z 1, between the player at z 0 and the crate at z 2.
            Box(Make("Wall", new Vector3(-20, 1, 1)), new Vector3(2, 3, 0.2f)).gameObject.layer = WallLayer;
            crate = Solid("Crate", new Vector3(-20, 0.5f, 2), "Pickup", true);
        });
        Frame();
        Send(p, "Interact");
        Assert.True(door.active);

        p.transform.position = new Vector3(20, 1, 0);
        Frame(2);
        Send(p, "Interact");
        Assert.False(locked.active);

        p.transform.position = new Vector3(-20, 1, 0);
        Frame(2);
        Assert.Equal("Press E to interact with Crate.", Text());
        Send(p, "Interact");
        Assert.False(p.GetComponent<Interaction>().isHoldingItem);
    }

    // Each ping shows its own marker 2 above the aimed point (or the player) and hides the player's others.
    [Fact]
    public void PingsMoveTheirMarkers()
    {
        MeshRenderer move = null, follow = null, freeze = null, look = null, other = null;
        // Makes a marker hidden at y -50 and sets the controller's isP1 field by reflection;
        // passing false gives the second player's marker.
        MeshRenderer Marker<T>(bool isP1 = true) where T : MonoBehaviour
        {
            var g = Make(typeof(T).Name, new Vector3(0, -50, 0));
            g.AddComponent<T>().GetType().GetField("isP1").SetValue(g.GetComponent<T>(), isP1);
            return g.AddComponent<MeshRenderer>();
        }
        var p = Host(() =>
        {
            Solid("Target", new Vector3(0, 1.5f, 6));
            move = Marker<MovePingController>(); follow = Marker<FollowPingController>();
            freeze = Marker<FreezePingController>(); look = Marker<LookPingController>();
            other = Marker<MovePingController>(false);
        });
        Frame();
        // The aimed point is the Target's near face, half a unit before its centre at z 6.
        var aimed = new Vector3(0, 1.5f, 5.5f);

        Send(p, "MovePing");
        Near(aimed + Vector3.up * 2, move.transform.position);
        Send(p, "FreezePing");
        Near(aimed + Vector3.up * 2, freeze.transform.position);
        // Showing one marker disables the renderer of the one shown before it.
        Assert.Equal((false, true), (move.enabled, freeze.enabled));
        Send(p, "LookPing");
        Near(aimed + Vector3.up * 2, look.transform.position);
        Send(p, "FollowPing");
        // FollowPing puts its marker over the player, not over the aimed point.
        Near(p.transform.position + Vector3.up * 2, follow.transform.position);
        Assert.Equal((false, false, false, true), (move.enabled, freeze.enabled, look.enabled, follow.enabled));
        // The second player's marker stays at y -50 and enabled when the first player pings.
        Assert.Equal(-50, other.transform.position.y);
        Assert.True(other.enabled);

        Send(p, "Look", new Vector2(15, 0));
        Frame(60);
        Send(p, "MovePing");
        // With nothing aimed at after the turn, MovePing leaves its marker hidden.
        Assert.False(move.enabled);
    }

    // The goal waits for every player before the next scene; the death plane respawns players and removes the rest.
    [Fact]
    public void GoalWaitsForAllPlayersAndDeathPlaneRespawns()
    {
        GameObject crate = null;
        Level.Start(("Level", () =>
        {
            Base();
            Make("Spawn2", new Vector3(5, 1, 0)).tag = "SpawnPoint2";
            var goal = Make("Goal", new Vector3(0, 1, 20));
            goal.layer = TriggerLayer;
            Box(goal, new Vector3(4, 2, 2), true);
            goal.AddComponent<GoalPoint>().nextScene = "Level2";
            var death = Make("Death", new Vector3(0, -20, 0));
            death.layer = TriggerLayer;
            Box(death, new Vector3(100, 2, 100), true);
            death.AddComponent<DeathPlane>();
            crate = Solid("Crate", new Vector3(30, 0.5f, 30), "Pickup", true);
        }), ("Level2", Base));
        NetworkManager.singleton.StartHost();
        var p1 = NetworkClient.localPlayer.gameObject;
        var p2 = NetworkServer.ConnectRemoteClient().identity.gameObject;
        Frame();

        // y -19 lies inside the death trigger, a box two units high centred at y -20.
        p1.transform.position = new Vector3(0, -19, 0);
        crate.transform.position = new Vector3(30, -19, 30);
        Frame();
        Near(new Vector3(0, 1, 0), p1.transform.position);
        // The crate is deactivated, while the player respawns with its ground sensor active.
        Assert.False(crate.activeSelf);
        Assert.True(p1.GetComponent<PlayerControl>().groundSensor.gameObject.activeSelf);

        // The goal box spans z 19 to 21; p1 enters, leaves and enters again while p2 is away, and
        // the scene must not change.
        p1.transform.position = new Vector3(0, 1, 20);
        Frame(5);
        p1.transform.position = new Vector3(0, 1, 10);
        Frame();
        p1.transform.position = new Vector3(0, 1, 20);
        Frame(2);
        Assert.Equal("Level", SceneManager.GetActiveScene().name);
        // Only with both players inside does the goal load Level2, keeping both players.
        p2.transform.position = new Vector3(1, 1, 20);
        Frame(2);
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
        Assert.Equal(2, NetworkManager.singleton.numPlayers);
    }

    // The menu input opens and closes the escape menu, except in the MainMenu scene; Return to menu while hosting.
    [Fact]
    public void MenuInputTogglesTheEscapeMenuOutsideTheMainMenu()
    {
        Level.Start(("MainMenu", Scenes.MainMenu), ("Level1", Base));
        SceneManager.LoadScene(1);
        Frame();
        NetworkManager.singleton.StartHost();
        var p = NetworkClient.localPlayer.gameObject;
        var menu = GameObject.Find("AllSystems").transform.Find("EscapeMenuCanvas").gameObject;
        Frame();
        Assert.False(menu.activeSelf);
        Send(p, "OpenCloseMenu");
        Assert.True(menu.activeSelf);
        Send(p, "OpenCloseMenu");
        Assert.False(menu.activeSelf);
        // returnToMenu stops hosting, leaving no players, and goes back to MainMenu.
        menu.GetComponent<EscapeMenu>().returnToMenu();
        Frame();
        Assert.Equal(("MainMenu", 0), (SceneManager.GetActiveScene().name, NetworkManager.singleton.numPlayers));

        // This MainMenu scene is built with Base, so the escape menu canvas exists and stays
        // closed only because the scene is MainMenu.
        Level.Start(("MainMenu", Base));
        NetworkManager.singleton.StartHost();
        Frame(2);
        Send(NetworkClient.localPlayer.gameObject, "OpenCloseMenu");
        Assert.False(GameObject.Find("AllSystems").transform.Find("EscapeMenuCanvas").gameObject.activeSelf);
    }
}
