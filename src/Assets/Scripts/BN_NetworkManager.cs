/*
 * Places each joining player at a tagged spawn point on the server. The first player gets the
 * "SpawnPoint" object and later players get "SpawnPoint2", falling back to the first point when
 * that tag is missing. Found transforms are cached in fields and cleared on every server scene
 * change, so the next scene's points are looked up afresh.
 */
using UnityEngine;
using Mirror;
using UnityEngine.SceneManagement;

public class BN_NetworkManager : NetworkManager
{
    Transform p1_spawn, p2_spawn;

    public override void OnStartServer ()
    {
        base.OnStartServer();
    }

    public override void OnServerAddPlayer(NetworkConnection conn) 
    {
        Transform spawn;

        // First player in list
        if (numPlayers == 0)
        {
            if (p1_spawn == null)
            {
                p1_spawn = GameObject.FindGameObjectWithTag("SpawnPoint")?.transform;
            }

            if (p1_spawn == null)
            {
                Debug.LogError("Spawn Point Not created");
            }
            
            spawn = p1_spawn;
        }
        
        // Second player in list
        else
        {
            if (p2_spawn == null)
            {
                p2_spawn = GameObject.FindGameObjectWithTag("SpawnPoint2")?.transform;
            }
            
            // If spawn point 2 not found, spawn at spawn point 1
            if (p2_spawn == null)
            {
                // Every player after the first shares the second point, or the first point when no
                // second one exists.
                p2_spawn = p1_spawn;
            }

            spawn = p2_spawn;
        }

        // Spawn char at spawn point
        GameObject p = Instantiate(playerPrefab, spawn.position, spawn.rotation);
        // Gives the player its spawn transform before the object is bound to the connection.
        p.GetComponent<PlayerControl>().setSpawnPoint(spawn);

        NetworkServer.AddPlayerForConnection(conn, p);
    }

    public override void OnServerChangeScene(string newSceneName) 
    {
        base.OnServerChangeScene(newSceneName);
        // Cleared so that the new scene's spawn points are found by tag instead of the old scene's
        // transforms being reused.
        p1_spawn = null;
        p2_spawn = null;
    }
}
