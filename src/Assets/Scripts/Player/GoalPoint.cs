using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GoalPoint : NetworkBehaviour
{
    private int numberCompleted;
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

        numberCompleted++;

        if (numberCompleted >= manager.numPlayers)
        {
            manager.ServerChangeScene(nextScene);
        } 
    }
}
