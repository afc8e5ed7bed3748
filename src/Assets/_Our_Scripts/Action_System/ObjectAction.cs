using Mirror;
using UnityEngine;

// The ObjectAction class:
//      + Is a abstract class that is to be attached to any
//        gameobject that recieves an action (door, platform, etc)
//      + Has three abstract functions that are necessary
//      + If placed in the inspector of another script
//        can use the activation functions it provides
public abstract class ObjectAction : NetworkBehaviour
{
    public bool canPlayerActivate;
    /// <summary>
    /// The NetworkBehaviour base lets receivers such as OpenDoor use SyncVar state and Server-only
    /// methods.
    /// </summary>
    public abstract void activate();
    public abstract void unactivate();
    public abstract void toggle();
}
