/*
 * Acts as a game-wide event hub: components subscribe to its C# events and call the matching on
 * method to raise them.
 */
using UnityEngine;

public class CustomEventManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it can be used from Start onward; if several instances exist, the last one
    /// to wake wins.
    /// </summary>
    public static CustomEventManager current;

    private void Awake()
    {
        current = this;
    }

    public event System.Action<bool, Vector3> moveHerePingEvent;
    public void onMoveHerePing(bool isP1, Vector3 destination) 
    {
        // Each raiser checks for subscribers first, since invoking an event that has none throws.
        if (moveHerePingEvent != null) 
        {
            moveHerePingEvent(isP1, destination);
        }
    }
    public event System.Action<bool, Vector3> followMePingEvent;
    public void onFollowMePing(bool isP1, Vector3 playerLocation) 
    {
        if (followMePingEvent != null) 
        {
            followMePingEvent(isP1, playerLocation);
        }
    }
	public event System.Action<bool, Vector3> freezeThisPingEvent;
    public void onFreezeThisPing(bool isP1, Vector3 targetLocation)
    {
        if (freezeThisPingEvent != null) 
        {
            freezeThisPingEvent(isP1, targetLocation);
        }
    }
	public event System.Action<bool, Vector3> lookHerePingEvent;
    public void onLookHerePing(bool isP1, Vector3 placeToLook)
    {
        if (lookHerePingEvent != null) 
        {
            lookHerePingEvent(isP1, placeToLook);
        }
    }

    public event System.Action playerDeathEvent;
    public void onPlayerDeath() 
    {
        if (playerDeathEvent != null)
        {
            playerDeathEvent();
        }
    }

    public event System.Action victoryEvent;
    public void onVictory() 
    {
        if (victoryEvent != null)
        {
            victoryEvent();
        }
    }

    /// <summary>
    /// Carries a platform ID, its position and its current waypoint index.
    /// </summary>
    public event System.Action<int, Vector3, int> platformDelayEvent;
    public void onPlatformDelay(int ID, Vector3 platPosition, int currentWaypoint)
    {
        if(platformDelayEvent != null)
        {
            platformDelayEvent(ID, platPosition, currentWaypoint);
        }
    }

    /// <summary>
    /// The escape menu sends volumeType 0 for music and 1 for sound effects.
    /// </summary>
    public event System.Action<int, float> newVolumeEvent;
    public void onNewVolume(int volumeType, float newValue) 
    {
        if (newVolumeEvent != null) 
        {
            newVolumeEvent(volumeType, newValue);
        }
    }

}
