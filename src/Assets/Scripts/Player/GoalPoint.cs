/*
 * Moves all players to the next scene once every connected player has entered this trigger, with
 * the counting done on the server.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GoalPoint : NetworkBehaviour
{
    private readonly HashSet<GameObject> completedPlayers = new HashSet<GameObject>();
    private NetworkManager manager;
    [Scene]
    public string nextScene;

    // Start is called before the first frame update
    void Start()
    {
        manager = FindObjectOfType<NetworkManager>();
    }

    private void OnTriggerEnter(Collider other) 
    {
        if (isClientOnly)
        {
            return;
        }

        // Each player counts once, and only players count
        if (other.GetComponent<PlayerControl>() == null || !completedPlayers.Add(other.gameObject))
        {
            return;
        }

        // Host players count too, and completion is measured against the manager's current player
        // count.
        if (completedPlayers.Count >= manager.numPlayers)
        {
            manager.ServerChangeScene(nextScene);
        } 
    }
}
