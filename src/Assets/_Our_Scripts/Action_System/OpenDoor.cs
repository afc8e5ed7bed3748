using UnityEngine;
using Mirror;

public class OpenDoor : ObjectAction
{
    // The idea behind this script is to have any object require this
    // script to control whether a door should be open or not.

    public Animator openingAnim;
    public AudioClip openDoorSound, closeDoorSound;

    [Header("Audio Settings")]
    public float volume;

    //As door will vary, we use a boolean to set it's state only.
    [SyncVar(hook = nameof(activeHook))]
    public bool active;

    Collider doorCollider;
    void Start()
    {
        doorCollider = GetComponent<BoxCollider>();
        // Only clients animate; a door already active at start is opened here to match the synced
        // state.
        if (!isClient) { return; }
        if(active){ open(); }
    }


    // This function is called via a syncvar by the server and callsback
    // to the clients to run their animations
    private void activeHook(bool i, bool val)
    {
        // Runs on clients when the server changes active; the first argument is the old value and
        // is unused.
        if (val)
        {
            open();
        }
        else
        {
            close();
        }
    }

    // All necesary setup on each client is handled here
    [Client]
    private void open()
    {
        // Needs an AudioSource on the same object.
        GetComponent<AudioSource>().PlayOneShot(openDoorSound, volume); //plays sounds based on open or close
        openingAnim.SetBool("Active", true);

        //Disabling the collider for the door upon interaction
        //Connects with a trigger volume in order to trigger the animation
        doorCollider.enabled = false;
    }

    [Client]
    private void close()
    {
        GetComponent<AudioSource>().PlayOneShot(closeDoorSound, volume); //plays sounds based on open or close
        openingAnim.SetBool("Active", false);

        //Enabling the collider for the door upon interaction
        //Connects with a trigger volume in order to trigger the animation
        doorCollider.enabled = true;
    }
    

    // These three functions are interchangebale when it comes to how they function,
    // but all are needed to work with the concrete Action abstract class
    // All three just modify the 'active' variable and leaves all processing
    // to the vastly more efficient SyncVar hook function
    [Server]
    public override void activate()
    {
        // Skips the write when the door is already open, leaving the synced state untouched.
        if (!active)
        {
            active = true;
        }
    }

    /// <summary>
    /// Server only: when called on a client, Mirror logs a warning and skips the body.
    /// </summary>
    [Server]
    public override void unactivate()
    {
        if (active)
        {
            active = false;
        }
    }

    [Server]
    public override void toggle()
    {
        active = !active; //be sure from server to modify door state
    }
}
