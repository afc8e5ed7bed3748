using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GoalPoint : NetworkBehaviour
{
    private int numberCompleted;
    private readonly HashSet<GameObject> completedPlayers = new HashSet<GameObject>();
    private NetworkManager manager;
    [Scene]
    public string nextScene;

    // Start is called before the first frame update
    void Start()
    {
        manager = FindObjectOfType<NetworkManager>();
        numberCompleted = 0;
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

        numberCompleted++;

        if (numberCompleted >= manager.numPlayers)
        {
            manager.ServerChangeScene(nextScene);
        } 
    }
}
