using UnityEngine;

// The Connector class:
//      + Is a component that is to be attached to any
//        gameobject that has an action to send (button, pressure plate, etc).
//      + Has references to that object's connection (objects that are to be
//        affected)
public class Connector : MonoBehaviour
{
    public GameObject connection; // Editor drag and dropped
    /// <summary>
    /// Protected so subclasses such as TimerConnector can call the target directly.
    /// </summary>
    protected ObjectAction action;
    private bool connected;


    protected virtual void Start()
    {
        // A missing connection is allowed: every call then does nothing instead of failing.
        connected = (connection != null);
        if (connected)
        {
            action = connection.GetComponent<ObjectAction>();
            if (action == null)
            {
                Debug.LogError("Linked object does not have an action");
                // Debug.Break pauses the editor so the broken link is noticed at once.
                Debug.Break();
            }

        }
    }

    // These will all still just be calls to the connected actions, these
    // are virtual incase you need extra functionality for your own case.

    public virtual void activate() 
    {
        if (connected)
        {
            action.activate();
        }
    }

    public virtual void unactivate() 
    {
        if (connected)
        {
            action.unactivate();
        }
    }

    public virtual void toggle() 
    {
        if (connected)
        {
            action.toggle();
        }
    }
}
