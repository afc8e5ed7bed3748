/*
 * Server-side mover that carries platformObject back and forth along the waypoints, pausing at
 * each for its delay. Update either interpolates between previousWaypoint and currentWaypointGoal,
 * or waits out the delay and then advances the goal, reversing at either end. freeze and unfreeze
 * only toggle frozen, which suspends Update wherever it is.
 */
using Mirror;
using UnityEngine;

public class Platform : NetworkBehaviour, Freezable
{
    public Transform platformObject;
    public Transform[] waypoints; // Populated by tool in Unity editor
    /// <summary>
    /// Read at the same index as waypoints, so it needs at least as many entries.
    /// </summary>
    public float[] delayAtWaypointSecs;
    public float speed;
    public int ID;


    [SerializeField]
    private int previousWaypoint;
    [SerializeField] 
    private int currentWaypointGoal;
    private float lerpTime;
    private float lerpUpdate;
    private float timeDelaying;


    private int direction;
    private bool delaying;
    private bool frozen;

    void Start()
    {
        if (!isServer) { return; }
        if (delayAtWaypointSecs.Length != waypoints.Length)
        {
            Debug.Log("Platform \""+gameObject.name+"\" has invalid waypoint array length vs delay array length");
        }
        previousWaypoint = 0;
        currentWaypointGoal = 1;
        if (waypoints.Length != 0)
        {
            platformObject.position = waypoints[0].position; // Start position
        }
        if (waypoints.Length>=2)
        {
            calcLerpUpdate();
        }
        timeDelaying = 0;

        direction = 1;
        delaying = false;
        frozen = false;


        lerpTime = 0;
    }

    private void calcLerpUpdate()
    {
        // normal speed
        float distance = (waypoints[currentWaypointGoal].position
                 - waypoints[previousWaypoint].position).magnitude;
        // Fraction of the leg covered per second: speed 2 over a 10 unit leg gives 0.2, so the leg
        // takes 5 seconds.
        lerpUpdate = speed / distance;
    }

    void Update()
    {
        if (!isServer) { return; }
        if (!frozen)
        {
            // Fewer than two waypoints gives no leg to travel.
            if (waypoints.Length < 2)
            {
                return;
            }

            if (delaying)
            {
                if (timeDelaying < delayAtWaypointSecs[currentWaypointGoal])
                {
                    timeDelaying += Time.deltaTime;
                    return;
                }
                else // Time to get moving again
                {
                    previousWaypoint = currentWaypointGoal;
                    currentWaypointGoal+=direction;
                    // Ping-pong: with 3 waypoints the goal runs 0, 1, 2, then 3 wraps back to 1
                    // with direction -1; at -1 it turns to 1 with direction 1.
                    if (currentWaypointGoal==waypoints.Length)
                    {
                        currentWaypointGoal-=2;
                        direction = -1;
                    }
                    else if (currentWaypointGoal==-1)
                    {
                        currentWaypointGoal+=2;
                        direction = 1;
                    }
                    delaying = false;
                    lerpTime = 0;
                    // Recomputed for each leg because waypoint spacing can differ.
                    calcLerpUpdate();
                }
            }
            else
            {
                if (lerpTime >= 1f)
                {
                    // Entering the delay state; the platform event is raised only for waypoints
                    // with a positive delay.
                    delaying = true;
                    timeDelaying = 0;

                    //Call custom event FOR PING SYSTEM
                    if (delayAtWaypointSecs[currentWaypointGoal] > 0)
                        CustomEventManager.current.onPlatformDelay(ID, platformObject.position, currentWaypointGoal);
                }
                else
                {
                    lerpTime += lerpUpdate * Time.deltaTime;
                    // Vector3.Lerp clamps t, so overshooting past 1 in the last frame still lands
                    // exactly on the goal.
                    platformObject.position = Vector3.Lerp(waypoints[previousWaypoint].position, waypoints[currentWaypointGoal].position, lerpTime);
                }
            }
        }
    }

    [Server]
    public void freeze()
    {
        frozen = true; // Do nothing in the update loop
    }

    [Server]
    public void unfreeze()
    {
        frozen = false; // Let the update function continue
    }
}
