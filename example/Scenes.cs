// The host's part: the game's scenes and the player prefab, built in code as their scene and prefab files
// would hold them. Missing art (clips, meshes, sounds) is a blank placeholder.
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Builds the MainMenu and Level1 scenes and the player prefab in code, for Engine.Start's build
/// list. Level1 first calls Base, which adds AllSystems and the camera, a floor, a tagged spawn
/// point and a BN_NetworkManager holding a freshly built player prefab. It then places a door wired
/// to a toggle button, a pickup crate, a moving platform, a death plane and a goal. Make, Box,
/// Solid, Audio and Door are the shared builders, and each returns what it made so the caller can
/// keep wiring it. Program uses the layer constants to switch off collisions between sensors and
/// triggers before the first frame runs.
/// </summary>
public static class Scenes
{
    // The layers of the project's collision matrix: the player's sensors pass through goal and death triggers.
    public const int SensorLayer = 8, TriggerLayer = 9, WallLayer = 10, PlayerLayer = 11;

    /// <summary>
    /// Holds a single object; Program finds its MainMenu component by type and starts the game
    /// through it.
    /// </summary>
    public static void MainMenu() => Make("Menu", Vector3.zero).AddComponent<MainMenu>();

    // What every level holds: AllSystems, the player camera, a floor, a spawn point and the network manager.
    public static void Base()
    {
        Systems();
        Box(Make("Floor", new Vector3(0, -0.5f, 0)), new Vector3(60, 1, 60));
        Make("SpawnPoint", new Vector3(0, 1, 0)).tag = "SpawnPoint";
        // The player prefab is built anew on each call, that is, on each load of a level.
        Make("NetworkManager", Vector3.zero).AddComponent<BN_NetworkManager>().playerPrefab = PlayerPrefab();
    }

    public static void Level1()
    {
        Base();
        var door = Door("Door", new Vector3(0, 1.5f, 10));
        var button = Solid("Button", new Vector3(3, 0.5f, 3));
        Audio(button);
        var press = button.AddComponent<PressButton>();
        press.canPlayerActivate = true;
        press.type = PressButton.ButtonType.Toggle;
        // PressButton holds only the Connector, which sits on the button itself and names the
        // door's GameObject as its target.
        press.connection = button.AddComponent<Connector>();
        press.connection.connection = door.gameObject;

        // Passing body = true adds a Rigidbody; of Level1's solids, only the crate gets one.
        Solid("Crate", new Vector3(-3, 0.5f, 3), "Pickup", true);

        // platformObject is the platform's own transform, and Waypoint0 equals the start position.
        // So the platform begins on the first waypoint and the second lies 7 units further along
        // z. The delay array has one entry per waypoint.
        var platform = Solid("Platform", new Vector3(8, 0.5f, 5), "Freezable").AddComponent<Platform>();
        platform.platformObject = platform.transform;
        platform.waypoints = new[] { Make("Waypoint0", new Vector3(8, 0.5f, 5)).transform, Make("Waypoint1", new Vector3(8, 0.5f, 12)).transform };
        platform.delayAtWaypointSecs = new[] { 1f, 1f };
        platform.speed = 2;

        var death = Make("DeathPlane", new Vector3(0, -10, 0));
        death.layer = TriggerLayer;
        // The floor's top is at y 0 and it spans 60 by 60. This trigger spans y -11 to -9 and 200
        // by 200, so anything that leaves the floor's edges falls into it.
        Box(death, new Vector3(200, 2, 200), true);
        death.AddComponent<DeathPlane>();

        var goal = Make("Goal", new Vector3(0, 1, 15));
        goal.layer = TriggerLayer;
        // The trigger box spans x -2 to 2, y 0 to 2 and z 14 to 16, so the player meets it after
        // passing the door at z 10.
        Box(goal, new Vector3(4, 2, 2), true);
        // Level1 is the only level in the build list, so the goal names the scene it sits in.
        goal.AddComponent<GoalPoint>().nextScene = "Level1";
    }

    public static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        var g = new GameObject(name);
        // The parent is set before the position, so the position is local to the parent; with a
        // null parent it is a world position.
        g.transform.SetParent(parent);
        g.transform.localPosition = position;
        return g;
    }

    public static BoxCollider Box(GameObject g, Vector3 size, bool trigger = false)
    {
        var box = g.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    public static AudioSource Audio(GameObject g, float volume = 1)
    {
        var source = g.AddComponent<AudioSource>();
        // This is a 0.5-second placeholder clip, so the stub AudioSource's isPlaying turns false
        // half a second after Play.
        source.clip = new AudioClip { length = 0.5f };
        source.volume = volume;
        return source;
    }

    // A networked object with a solid box: a crate, a button, a target.
    public static GameObject Solid(string name, Vector3 position, string tag = "Untagged", bool body = false)
    {
        var g = Make(name, position);
        g.tag = tag;
        // Because of the NetworkIdentity, Engine keeps this object's behaviours from starting or
        // updating until the server is active.
        g.AddComponent<NetworkIdentity>();
        Box(g, Vector3.one);
        if (body) g.AddComponent<Rigidbody>();
        return g;
    }

    public static OpenDoor Door(string name, Vector3 position)
    {
        var g = Solid(name, position);
        Audio(g);
        var door = g.AddComponent<OpenDoor>();
        door.openingAnim = g.AddComponent<Animator>();
        door.openDoorSound = new AudioClip { name = "open" };
        door.closeDoorSound = new AudioClip { name = "close" };
        return door;
    }

    // AllSystems (events, UI, escape menu) and the player camera.
    public static void Systems()
    {
        var systems = new GameObject("AllSystems");
        systems.AddComponent<CustomEventManager>();
        var ui = Make("UI", Vector3.zero, systems.transform);
        // Program reads the interaction text from the TMP_Text on the object with this tag, so the
        // tag and the text component must stay on the same object.
        ui.tag = "UIManager";
        ui.AddComponent<UIManager>().interactionText = ui.AddComponent<TMP_Text>();
        var canvas = Make("EscapeMenuCanvas", Vector3.zero, systems.transform);
        var menu = canvas.AddComponent<EscapeMenu>();
        menu.escapeMenu = Make("EscapePanel", Vector3.zero, canvas.transform);
        menu.settingsMenu = Make("SettingsPanel", Vector3.zero, canvas.transform);
        // The escape panel starts active and the settings panel inactive. The two sliders are
        // children of the settings panel, under the names that Program's slide command looks up.
        menu.settingsMenu.SetActive(false);
        menu.musicSlider = Make("MusicSlider", Vector3.zero, menu.settingsMenu.transform).AddComponent<Slider>();
        menu.sfxSlider = Make("SfxSlider", Vector3.zero, menu.settingsMenu.transform).AddComponent<Slider>();
        var cam = Make("Main Camera", new Vector3(0, 5, -10));
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
    }

    // The player prefab that BN_NetworkManager spawns.
    public static GameObject PlayerPrefab()
    {
        var p = Engine.Prefab("Player");
        p.tag = "Player";
        p.layer = PlayerLayer;
        var pc = p.AddComponent<PlayerControl>();
        var interaction = p.AddComponent<Interaction>();
        p.AddComponent<KillPlayer>().pc = pc;
        p.AddComponent<Rigidbody>();
        Box(p, new Vector3(1, 2, 1));
        pc.animator = p.AddComponent<Animator>();
        p.AddComponent<AudioSource>();
        // The player's box is 2 high and centred on the player, so its bottom is at y -1. This
        // 0.2-high trigger spans -1.1 to -0.9, straddling the feet.
        var sensor = Make("GroundSensor", new Vector3(0, -1, 0), p.transform);
        sensor.layer = SensorLayer;
        Box(sensor, new Vector3(0.8f, 0.2f, 0.8f), true);
        pc.groundSensor = sensor.AddComponent<hitTest>();
        var cone = Make("InteractionCone", new Vector3(0, 0, 1.5f), p.transform);
        cone.layer = SensorLayer;
        // This 2-deep box, centred 1.5 ahead, spans z 0.5 to 2.5, so it starts at the front face
        // of the player's box.
        Box(cone, new Vector3(1.5f, 1.6f, 2), true);
        interaction.interactionCone = cone.AddComponent<VolumeTracker>();
        // A single CameraPosition transform serves as both the camera anchor and the interaction
        // raycast origin.
        pc.cameraPosition = interaction.raycastSource = Make("CameraPosition", new Vector3(0, 0.5f, 0), p.transform).transform;
        pc.particleStart = Make("ParticleStart", new Vector3(0.3f, 0.3f, 0.4f), p.transform).transform;
        interaction.holdPosition = Make("HoldPosition", new Vector3(0, 0.5f, 1.5f), p.transform).transform;
        // Only bit 10 is set (1 << 10 = 1024), so the mask selects WallLayer alone.
        interaction.layermask = 1 << WallLayer;
        // The action is named Sprint, so ReadValue returns whatever a "Sprint" input line stored
        // under that name through InputSystem.Send.
        pc.sprintAction = InputActionReference.Create(new InputAction("Sprint"));
        pc.mainCameraTag = "MainCamera";
        pc.particlePathObject = Engine.Prefab("ParticlePath").AddComponent<ParticleSystem>();
        pc.particlesPerDistance = 10;
        pc.normalSpeed = 4;
        pc.sprintSpeedAdd = 4;
        pc.jumpVelocity = 5;
        pc.cameraSpeed = 6;
        pc.verticalRotateMax = 80;
        // All three freeze-gun sounds share one placeholder clip.
        pc.fireFreezeGun1 = pc.fireFreezeGun2 = pc.fireFreezeGun3 = new AudioClip();
        return p;
    }
}
