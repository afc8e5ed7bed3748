/*
 * Checks the game's network serialization and its two menus against a simulated engine. RoundTrips
 * writes a value with the registered Writer<T> delegate and reads it back with Reader<T>. The
 * reader must stop exactly where the writer stopped, and the value must come back equal. The menu
 * tests call MainMenu and EscapeMenu methods directly, then check the active scene, the running
 * flag, which panels are active, the stored PlayerPrefs levels and the AudioSource volumes that
 * VolumeHandler sets.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Level;
using static Scenes;
using static UnityEngine.Engine;

public class MenuAndNetworkTests
{
    /// <summary>
    /// ArraySegment&lt;byte&gt; compares by buffer, offset and count, and a read-back segment
    /// points into the reader's buffer, so segments become arrays to compare only their bytes.
    /// </summary>
    static object Flat(object value) => value is ArraySegment<byte> s ? s.ToArray() : value;

    static void RoundTrips<T>(T value)
    {
        var writer = new NetworkWriter();
        Writer<T>.write(writer, value);
        var reader = new NetworkReader(writer.ToArraySegment());
        T back = Reader<T>.read(reader);
        // Equal positions show the reader consumed every written byte and no more; a mismatch
        // would shift each later field of a message.
        Assert.Equal(writer.Position, reader.Position);
        var fields = typeof(T).GetFields();
        // Structs with public fields, such as the messages, are compared field by field so a
        // payload segment inside them is flattened too; other values, null strings included, are
        // compared whole.
        if (typeof(T).IsValueType && fields.Length > 0)
            foreach (var f in fields) Assert.Equal(Flat(f.GetValue(value)), Flat(f.GetValue(back)));
        else
            Assert.Equal(Flat(value), Flat(back));
    }

    // InitReadWriters has registered every reader and writer before the first scene.
    [Fact]
    public void EveryRegisteredTypeRoundTrips()
    {
        GameObject door = null;
        // Clearing these two delegates before Start checks that startup registers them again;
        // otherwise the AddPlayerMessage and SceneMessage round trips below would invoke a null
        // delegate.
        Writer<AddPlayerMessage>.write = null;
        Reader<SceneMessage>.read = null;
        Engine.Start(("Level", () => door = Make("Door", Vector3.one)));
        var behaviour = door.AddComponent<OpenDoor>();
        // Offset 1 and count 2 give the bytes 8 and 7, so writing the whole backing array or
        // ignoring the offset fails the comparison.
        var payload = new ArraySegment<byte>(new byte[] { 9, 8, 7, 6 }, 1, 2);
        RoundTrips((byte)200); RoundTrips((sbyte)-7); RoundTrips('é'); RoundTrips(true);
        RoundTrips((ushort)65000); RoundTrips((short)-300); RoundTrips(4000000000u); RoundTrips(-5);
        RoundTrips(ulong.MaxValue); RoundTrips(long.MinValue); RoundTrips(1.5f); RoundTrips(-2.25); RoundTrips(12.34m);
        RoundTrips("héllo"); RoundTrips((string)null); RoundTrips(new byte[] { 1, 2 }); RoundTrips(payload);
        RoundTrips(new Vector2(1, 2)); RoundTrips(new Vector3(1, 2, 3)); RoundTrips(new Vector4(1, 2, 3, 4));
        RoundTrips(new Vector2Int(-1, 2)); RoundTrips(new Vector3Int(1, -2, 3)); RoundTrips(new Color(0.1f, 0.2f, 0.3f, 0.4f));
        RoundTrips(new Color32(1, 2, 3, 4)); RoundTrips(Quaternion.Euler(10, 20, 30)); RoundTrips(new Rect(1, 2, 3, 4));
        RoundTrips(new Plane(Vector3.up, 2)); RoundTrips(new Ray(Vector3.one, Vector3.forward));
        RoundTrips(new Matrix4x4 { m00 = 1, m13 = 2, m33 = 3 }); RoundTrips(Guid.NewGuid()); RoundTrips(new Uri("kcp://localhost:7777"));
        // The explicit type argument picks the NetworkBehaviour writer and reader instead of the
        // OpenDoor ones inferred from the argument.
        RoundTrips(door.GetComponent<NetworkIdentity>()); RoundTrips<NetworkBehaviour>(behaviour);
        RoundTrips(door.transform); RoundTrips(door);
        RoundTrips(new ReadyMessage()); RoundTrips(new NotReadyMessage()); RoundTrips(new AddPlayerMessage());
        RoundTrips(new SceneMessage { sceneName = "Level2", sceneOperation = SceneOperation.LoadAdditive, customHandling = true });
        RoundTrips(SceneOperation.UnloadAdditive);
        RoundTrips(new CommandMessage { netId = 3, componentIndex = 1, functionHash = -99, payload = payload });
        RoundTrips(new RpcMessage { netId = 4, componentIndex = 2, functionHash = 77, payload = payload });
        RoundTrips(new SpawnMessage { netId = 5, isLocalPlayer = true, isOwner = true, sceneId = 1UL << 40, assetId = Guid.NewGuid(), position = Vector3.one, rotation = Quaternion.Euler(0, 90, 0), scale = new Vector3(2, 2, 2), payload = payload });
        RoundTrips(new ObjectSpawnStartedMessage()); RoundTrips(new ObjectSpawnFinishedMessage());
        RoundTrips(new ObjectDestroyMessage { netId = 6 }); RoundTrips(new ObjectHideMessage { netId = 7 });
        RoundTrips(new UpdateVarsMessage { netId = 8, payload = payload });
        RoundTrips(new NetworkPingMessage { clientTime = 1.25 }); RoundTrips(new NetworkPongMessage { clientTime = 1.25, serverTime = 2.5 });

        var writer = new NetworkWriter();
        // The bytes written for a behaviour must read back as a NetworkBehaviourSyncVar holding
        // the door's netId and a component index, with OpenDoor expected at 0.
        Writer<NetworkBehaviour>.write(writer, behaviour);
        var syncVar = Reader<NetworkBehaviour.NetworkBehaviourSyncVar>.read(new NetworkReader(writer.ToArraySegment()));
        Assert.Equal((door.GetComponent<NetworkIdentity>().netId, 0), (syncVar.netId, syncVar.componentIndex));
    }

    // Start loads the next scene of the build list, Quit quits.
    [Fact]
    public void MainMenuStartsAndQuits()
    {
        Engine.Start(("MainMenu", () => Make("Menu", Vector3.zero).AddComponent<MainMenu>()), ("Level1", () => { }));
        // Level1 is second in the list given to Start, hence build index 1 below.
        UnityEngine.Object.FindObjectOfType<MainMenu>().startGame();
        Frame();
        Assert.Equal(("Level1", 1), (SceneManager.GetActiveScene().name, SceneManager.GetActiveScene().buildIndex));
        Assert.Null(UnityEngine.Object.FindObjectOfType<MainMenu>());

        // A new menu object is needed because the first one left with the MainMenu scene.
        new GameObject("Menu").AddComponent<MainMenu>().quitGame();
        Assert.False(Engine.running);
    }

    // Settings open and close; save stores the volumes and each VolumeHandler of that type follows.
    [Fact]
    public void EscapeMenuSavesVolumes()
    {
        AudioSource music = null, sfx = null;
        Engine.Start(("Level", () =>
        {
            Systems();
            var m = Make("Music", Vector3.zero);
            music = Audio(m, 0.8f);
            m.AddComponent<VolumeHandler>().volumeType = 0;
            var s = Make("Sfx", Vector3.zero);
            sfx = Audio(s, 0.6f);
            s.AddComponent<VolumeHandler>().volumeType = 1;
        }));
        Frame();
        // Each handler scales its source's own volume by a stored level of 0.5 before anything is
        // saved: 0.8 × 0.5 = 0.4 and 0.6 × 0.5 = 0.3.
        Assert.Equal((0.4f, 0.3f), (music.volume, sfx.volume));

        var menu = GameObject.Find("AllSystems").transform.Find("EscapeMenuCanvas").GetComponent<EscapeMenu>();
        menu.openSettings();
        Assert.Equal((false, true), (menu.escapeMenu.activeSelf, menu.settingsMenu.activeSelf));
        menu.musicSlider.value = 0.25f;
        menu.sfxSlider.value = 1f;
        menu.save();
        Assert.Equal((true, false), (menu.escapeMenu.activeSelf, menu.settingsMenu.activeSelf));
        Assert.Equal((0.25f, 1f), (PlayerPrefs.GetFloat("Volume0"), PlayerPrefs.GetFloat("Volume1")));
        // After saving, music is 0.8 × 0.25 = 0.2 and sfx 0.6 × 1 = 0.6, so each handler follows
        // only the slider of its volumeType.
        Assert.Equal((0.2f, 0.6f), (music.volume, sfx.volume));

        SceneManager.LoadScene("Level");
        Frame(2);
        // The reload rebuilds the source at 0.8, and the handler applies the stored 0.25 again
        // from PlayerPrefs.
        Assert.Equal(0.8f * 0.25f, GameObject.Find("Music").GetComponent<AudioSource>().volume);
    }
}
