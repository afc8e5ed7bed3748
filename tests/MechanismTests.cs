using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Level;
using static Scenes;
using static UnityEngine.Engine;

public class MechanismTests
{
    /// <summary>
    /// Puts a connector of type T on a new Solid object and points its connection at target, so a
    /// test can fire the target through the connector's methods.
    /// </summary>
    static T Wired<T>(string name, Vector3 position, GameObject target) where T : Connector
    {
        var g = Solid(name, position);
        var connector = g.AddComponent<T>();
        connector.connection = target;
        return connector;
    }

    /// <summary>
    /// Checks the door's active flag, its animator's "Active" bool and its BoxCollider, which must
    /// be enabled only while the door is closed. Then checks that the last one-shot on its
    /// AudioSource is the given clip. oneShots[^1] throws if nothing has been played yet.
    /// </summary>
    static void IsOpen(OpenDoor door, bool open, AudioClip sound)
    {
        Assert.Equal((open, open, !open), (door.active, door.openingAnim.GetBool("Active"), door.GetComponent<BoxCollider>().enabled));
        Assert.Same(sound, door.GetComponent<AudioSource>().oneShots[^1]);
    }

    // Each button type works its door through a Connector; the door's hook animates, sounds and sets its collider.
    [Fact]
    public void ButtonsWorkDoorsThroughConnectors()
    {
        // Assigned inside the build lambda, which Host runs while it loads the scene, so they are
        // set when Host returns.
        OpenDoor door = null, open = null;
        PressButton button = null;
        Host(() =>
        {
            // "Open" starts active, and the first check shows it is open and has played its open
            // sound by the end of Host's frames.
            door = Door("Door", new Vector3(5, 0.5f, 5));
            (open = Door("Open", new Vector3(5, 0.5f, 9))).active = true;
            var connector = Wired<Connector>("Button", new Vector3(8, 0.5f, 5), door.gameObject);
            Audio(connector.gameObject);
            button = connector.gameObject.AddComponent<PressButton>();
            button.connection = connector;
        });
        IsOpen(open, true, open.openDoorSound);
        // In Toggle mode each activate flips the door; a frame is stepped after each press before
        // the door is checked.
        button.type = PressButton.ButtonType.Toggle;
        button.activate();
        Frame();
        IsOpen(door, true, door.openDoorSound);
        button.activate();
        Frame();
        IsOpen(door, false, door.closeDoorSound);

        // In Activate mode a second press leaves the open door open; Unactivate closes it.
        button.type = PressButton.ButtonType.Activate;
        button.activate();
        button.activate();
        Frame();
        IsOpen(door, true, door.openDoorSound);
        button.type = PressButton.ButtonType.Unactivate;
        button.activate();
        Frame();
        IsOpen(door, false, door.closeDoorSound);
        // One one-shot per press on the button's own source: two presses in Toggle mode, two in
        // Activate and one in Unactivate make 5.
        Assert.Equal(5, button.GetComponent<AudioSource>().oneShots.Count);

        // Logged with errors set captures stderr, where Debug.LogError writes; the closed door
        // stays closed.
        button.type = PressButton.ButtonType.Error;
        Assert.Contains("Invalid Button Type", Logged(button.activate, true));
        Assert.False(door.active);
    }

    // A crate dropped on the plate activates the connection, taken off it unactivates it.
    [Fact]
    public void PressurePlateFollowsWhatStandsOnIt()
    {
        OpenDoor door = null;
        PressurePlateAction plate = null;
        GameObject crate = null;
        Host(() =>
        {
            door = Door("Door", new Vector3(5, 0.5f, 5));
            plate = Solid("Plate", new Vector3(10, 0.1f, 0)).AddComponent<PressurePlateAction>();
            plate.connection = Wired<Connector>("Wire", new Vector3(12, 0.5f, 5), door.gameObject);
            // The plate's VolumeTracker is a separate trigger zone above it; stepOff plays from
            // the zone's AudioSource, stepOn from the plate's.
            var zone = Make("Zone", new Vector3(10, 0.8f, 0));
            Box(zone, new Vector3(1, 0.5f, 1), true);
            plate.objects = zone.AddComponent<VolumeTracker>();
            plate.stepOn = Audio(plate.gameObject);
            plate.stepOff = Audio(zone);
            crate = Solid("Crate", new Vector3(10, 4, 0), "Pickup", true);
        });
        // After 10 frames the crate, dropped from 4 units up, has not yet opened the door; 50
        // frames later it has, with only stepOn playing.
        Frame(10);
        Assert.False(door.active);
        Frame(50);
        Assert.True(door.active);
        Assert.Equal((true, false), (plate.stepOn.isPlaying, plate.stepOff.isPlaying));

        // Setting the position moves the crate out of the zone at once, without travel; two frames
        // are enough for the door to close and stepOff to play.
        crate.transform.position = new Vector3(20, 0.5f, 0);
        Frame(2);
        Assert.False(door.active);
        Assert.True(plate.stepOff.isPlaying);
    }

    // A timed connection runs the action and undoes it after durationSecs, ticking meanwhile.
    [Fact]
    public void TimerConnectorUndoesItsActionAfterItsDuration()
    {
        OpenDoor door = null;
        TimerConnector timer = null;
        Host(() =>
        {
            door = Door("Door", new Vector3(5, 0.5f, 5));
            timer = Wired<TimerConnector>("Timer", new Vector3(8, 0.5f, 5), door.gameObject);
            // A duration of 1 s is 60 frames, so the checks bracket the undo: still open after 55
            // frames, closed by 61, with the timer's sound stopping too.
            timer.durationSecs = 1;
            timer.audioSource = Audio(timer.gameObject);
        });
        timer.activate();
        Frame(55);
        Assert.True(door.active && timer.audioSource.isPlaying);
        Frame(6);
        Assert.False(door.active || timer.audioSource.isPlaying);

        // toggle on the closed door opens it, and the timer undoes that after the same duration.
        timer.toggle();
        Frame(55);
        Assert.True(door.active);
        Frame(6);
        Assert.False(door.active);

        // The undo of unactivate opens the door, so 61 frames later it is open again.
        timer.unactivate();
        Frame(61);
        Assert.True(door.active);
        // activate straight after unactivate, with no frame stepped between, leaves the door open
        // at once.
        timer.unactivate();
        timer.activate();
        Assert.True(door.active);
    }

    // AND fires at its requirement and unfires below it, OR at the first and back at none; a splitter passes all on.
    [Fact]
    public void LogicGatesCountTheirInputs()
    {
        OpenDoor a = null, b = null, c = null, d = null, e = null;
        AndGate and = null, andOnce = null;
        OrGate or = null;
        ActionSplitter split = null;
        Host(() =>
        {
            a = Door("A", new Vector3(5, 0.5f, 5)); b = Door("B", new Vector3(7, 0.5f, 5));
            c = Door("C", new Vector3(9, 0.5f, 5)); d = Door("D", new Vector3(11, 0.5f, 5));
            e = Door("E", new Vector3(13, 0.5f, 5));
            // and needs two activations and may go back. andOnce needs one and leaves
            // canDeactivate at its default. No frame is stepped in this test, so the gates work
            // their doors within the calls themselves.
            and = Make("And", Vector3.zero).AddComponent<AndGate>();
            (and.actor, and.requirement, and.canDeactivate) = (a.gameObject, 2, true);
            andOnce = Make("AndOnce", Vector3.zero).AddComponent<AndGate>();
            (andOnce.actor, andOnce.requirement) = (e.gameObject, 1);
            or = Make("Or", Vector3.zero).AddComponent<OrGate>();
            or.actor = b.gameObject;
            split = Make("Split", Vector3.zero).AddComponent<ActionSplitter>();
            split.otherActors = new[] { c.gameObject, d.gameObject };
        });
        // One activation of two is not enough; the second opens A, and one unactivate, dropping
        // the count below 2, closes it.
        and.activate();
        Assert.False(a.active);
        and.activate();
        Assert.True(a.active);
        and.unactivate();
        Assert.False(a.active);
        // Without canDeactivate, unactivate leaves E open.
        andOnce.activate();
        andOnce.unactivate();
        Assert.True(e.active);

        // OR counts its inputs: after two activations one unactivate still leaves one, so B closes
        // only at the second.
        or.activate();
        or.activate();
        or.unactivate();
        Assert.True(b.active);
        or.unactivate();
        Assert.False(b.active);

        // Every call reaches both doors in otherActors: toggle closes them, the next toggle opens
        // them and unactivate closes them.
        split.activate();
        Assert.True(c.active && d.active);
        split.toggle();
        Assert.False(c.active || d.active);
        split.toggle();
        split.unactivate();
        Assert.False(c.active || d.active);
    }

    /// <summary>
    /// Without a sender this makes a sender: three spins, new clips and no entry clip. With one it
    /// makes a receiver: one spin, the sender's own clip objects, and a controller that starts on
    /// the spin clip.
    /// </summary>
    static TeleporterSetup Teleporter(string name, Vector3 position, TeleporterSetup sender = null)
    {
        bool receiver = sender != null;
        var tele = Solid(name, position).AddComponent<TeleporterSetup>();
        Audio(tele.gameObject);
        (tele.isReciever, tele.numSpins, tele.nextScene) = (receiver, receiver ? 1 : 3, "Level2");
        tele.spinClip = sender?.spinClip ?? new AnimationClip { length = 0.5f, isLooping = true };
        tele.dropClip = sender?.dropClip ?? new AnimationClip { length = 0.5f };
        var ring = Make("Ring", Vector3.zero, tele.transform);
        ring.AddComponent<TeleAnimListener>().tele = tele;
        tele.animator = ring.AddComponent<Animator>();
        // SpinUp plays the looping spin clip and SpinDown the 0.5 s drop clip.
        tele.animator.runtimeAnimatorController = new RuntimeAnimatorController
        {
            entryClip = receiver ? tele.spinClip : null,
            triggerClips = { ["SpinUp"] = tele.spinClip, ["SpinDown"] = tele.dropClip }
        };
        return tele;
    }

    // A sender spins up numSpins times and changes scene; a receiver, sharing its clips, spins down and calls endListener.
    [Fact]
    public void TeleportersSpinAndSendPlayersOn()
    {
        TeleporterSetup sender = null;
        // Two scenes are needed, so Level.Start is used and Host's steps are written out here;
        // Level2 holds only Base.
        Level.Start(("Level", () =>
        {
            Base();
            sender = Teleporter("Sender", new Vector3(10, 0.5f, 0));
            Teleporter("Receiver", new Vector3(-10, 0.5f, 0), sender);
        }), ("Level2", Base));
        NetworkManager.singleton.StartHost();
        Frame();
        var log = Logged(() =>
        {
            sender.activate();
            Assert.True(sender.GetComponent<AudioSource>().isPlaying);
            // 89 frames is one short of three 0.5 s spins at 60 frames a second, and the scene is
            // still Level.
            Frame(89);
            Assert.Equal("Level", SceneManager.GetActiveScene().name);
        });
        // Debug.Log writes to stdout, which Logged captured; removing "\r" keeps the comparison
        // true where lines end in \r\n.
        Assert.Equal("freeze player\nunfreeze player\n", log.Replace("\r", ""));
        // LoadScene only sets a pending index that Engine loads at the start of the next frame, so
        // the change shows within two more frames.
        Frame(2);
        Assert.Equal("Level2", SceneManager.GetActiveScene().name);
    }

    // Waypoint to waypoint and back, waiting at each and raising the delay event; frozen it stops; it carries a crate.
    [Fact]
    public void PlatformsRunTheirWaypointsAndCarry()
    {
        Platform platform = null;
        GameObject crate = null;
        var events = new List<(int id, int waypoint, int frame)>();
        Host(() =>
        {
            platform = Make("Platform", Vector3.zero).AddComponent<Platform>();
            platform.platformObject = Make("Deck", new Vector3(20, 0.5f, 0)).transform;
            Box(platform.platformObject.gameObject, new Vector3(2, 0.2f, 2));
            Box(Make("Sticky", new Vector3(0, 0.6f, 0), platform.platformObject), new Vector3(2, 1, 2), true).gameObject.AddComponent<StickyTrigger>();
            // Waypoints at z 0, 4 and 8 on x 20, with waits of 0, 0.5 and 1 s at speed 4; the deck
            // starts on the first.
            platform.waypoints = new[] { 0, 4, 8 }.Select(z => Make("W" + z, new Vector3(20, 0.5f, z)).transform).ToArray();
            (platform.delayAtWaypointSecs, platform.speed, platform.ID) = (new[] { 0f, 0.5f, 1f }, 4, 7);
            crate = Solid("Crate", new Vector3(20, 1.5f, 0), "Pickup", true);
        });
        // Each event is kept with the frame it came in, for the timing checks.
        CustomEventManager.current.platformDelayEvent += (id, position, waypoint) => events.Add((id, waypoint, Time.frameCount));
        // In 399 frames the expected events are waypoints 1, 2 and 1 again, with none for waypoint
        // 0.
        Frame(399);
        Assert.Equal(new[] { (7, 1), (7, 2), (7, 1) }, events.Select(e => (e.id, e.waypoint)));
        // The gaps fit 4 units at speed 4, which is 60 frames of travel, plus the wait at the
        // waypoint left. 30 frames at waypoint 1 gives 90 and 60 frames at waypoint 2 gives 120,
        // with a few frames of slack.
        Assert.InRange(events[1].frame - events[0].frame, 90, 93);
        Assert.InRange(events[2].frame - events[1].frame, 120, 125);
        // The crate has been made a child of the Sticky object, so it rides with the deck.
        Assert.Same(platform.platformObject.Find("Sticky"), crate.transform.parent);
        Near(platform.platformObject.position + new Vector3(0, 0.6f, 0), crate.transform.position);

        platform.freeze();
        var stopped = platform.platformObject.position;
        Frame(30);
        Near(stopped, platform.platformObject.position, 0.001f);
        // Ten frames at speed 4 cover about 0.67 units, more than the 0.5 the check asks for.
        platform.unfreeze();
        Frame(10);
        Assert.True(platform.platformObject.position.z > stopped.z + 0.5f);
    }
}
