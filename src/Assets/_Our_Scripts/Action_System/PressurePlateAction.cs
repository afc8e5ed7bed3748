using Mirror;
using UnityEngine;

public class PressurePlateAction : NetworkBehaviour
{
    public Connector connection;
    public VolumeTracker objects;

    private bool isActivated;
    public AudioSource stepOn;
    public AudioSource stepOff;

    // Start is called before the first frame update
    void Start()
    {
        isActivated = false;
    }

    // Update is called once per frame
    // This shouldn't run on the client
    void Update()
    {
        // Runs on the server or host only, so the connection fires once rather than once per
        // client.
        if (isClientOnly) { return; }
        if (objects.count > 0)
        {
            // isActivated makes the plate fire once per edge, not every frame.
            if (!isActivated)
            {
                stepOn.Play();
                connection.activate();
                isActivated = true;
            }
        }
        else
        {
            if (isActivated)
            {
                stepOff.Play();
                connection.unactivate();
                isActivated = false;
            }
        }
    }
}
