/*
 * Moves a networked flying enemy back and forth along a list of waypoints on the server, pausing
 * at each one while it turns to face the next. Update runs only on the server and alternates
 * between two states: translating toward the current goal until it is within 0.25 units, then a
 * pause during which it yaws evenly toward the following waypoint. Waypoint indices advance in a
 * ping-pong order, reversing at either end of the array. Freeze and unfreeze arrive as client RPCs
 * that halt the path, hand the body to physics so it drops, and switch between the idle and moving
 * audio.
 */
using Mirror;
using UnityEngine;

public class FlyingDrone : NetworkBehaviour, Freezable
{
    [Header("Movement Variables")]
    public Transform[] waypoints;
    /// <summary>
    /// One pause length in seconds per waypoint, indexed the same way as waypoints.
    /// </summary>
    public float[] delayAtWaypointSecs;
    public float speed;
    public int ID;
    public Animator animator;

    [Header("Audio Settings")]
    public float volume;
    [Header("Audio Sources")]
    public AudioSource moving;
    public AudioSource notMoving;
    public AudioSource startStop;
    [Header("Audio Clips")]
    public AudioClip starting1;
    public AudioClip starting2;
    public AudioClip starting3;
    public AudioClip stopping1;
    public AudioClip stopping2;
    public AudioClip stopping3;

    /// <summary>
    /// currentWaypointGoal is the waypoint being approached or paused at, nextWaypointGoal is the
    /// one after it, and direction is +1 or -1 for the way the indices are walked.
    /// </summary>
    private int currentWaypointGoal;
    private int nextWaypointGoal;
    private float timeDelaying;
    private int direction;
    private bool delaying;
    private bool frozen;
    /// <summary>
    /// Degrees per second of yaw during a pause, set on arrival at a waypoint.
    /// </summary>
    private float rotationRate;
    /// <summary>
    /// Cached hash of the animator's RotorSpeed float.
    /// </summary>
    private int animParamId;

    // Start is called before the first frame update
    void Start()
    {
        // Only the server drives the path, so clients skip setting up this state.
        if (!isServer)
        {
            return;
        }

        // if length of arrays not equal, will cause problems
        if (waypoints.Length != 0 && delayAtWaypointSecs.Length != waypoints.Length)
        {
            Debug.Log("Flying Drone \"" + gameObject.name + "\" has invalid waypoint array length vs delay array length");
        }

        // The first trip goes to waypoint 0, with waypoint 1 as the one faced during that pause.
        currentWaypointGoal = 0;
        nextWaypointGoal = 1;
        timeDelaying = 0f;
        direction = 1;
        delaying = false;
        frozen = false;
        animParamId = Animator.StringToHash("RotorSpeed");
    }

    // Update is called once per frame
    void Update()
    {
        if (!isServer)
        {
            return;
        }
        if (!frozen)
        {
            // With an empty waypoint array the drone stays where it is.
            if (waypoints.Length != 0)
            {
                Vector3 displacementVector = waypoints[currentWaypointGoal].position - transform.position;
                if (delaying)
                {
                    if (timeDelaying < delayAtWaypointSecs[currentWaypointGoal])
                    {
                        transform.Rotate(Vector3.up, rotationRate * Time.deltaTime);
                        timeDelaying += Time.deltaTime;
                        // The last frame of a pause usually overshoots, so rotating by rate times
                        // the negative excess makes the total turn exactly rate times the delay.
                        // Example: at a rate of 45 deg/s and a delay of 2 s, a timer ending at 2.1
                        // s has turned 94.5 degrees, and -4.5 is then applied, for 90.
                        if (timeDelaying > delayAtWaypointSecs[currentWaypointGoal])
                        {
                            transform.Rotate(Vector3.up, rotationRate * (delayAtWaypointSecs[currentWaypointGoal] - timeDelaying));
                            return;
                        }
                    }
                    else
                    {
                        // With three waypoints the goals run 0, 1, 2, 1, 0, 1. When next reaches 3
                        // it becomes 1 with direction -1, and when it reaches -1 it becomes 1 with
                        // direction +1.
                        currentWaypointGoal = nextWaypointGoal;
                        nextWaypointGoal += direction;
                        // If next waypoint is the last one in the array, then the drone reverses direction at the chosen waypoint
                        if (nextWaypointGoal == waypoints.Length)
                        {
                            nextWaypointGoal -= 2;
                            direction = -1;
                        }
                        // If next waypoint is the first element of the array, then the drone reverses direction at the chosen waypoint
                        else if (nextWaypointGoal == -1)
                        {
                            nextWaypointGoal += 2;
                            direction = 1;
                        }
                        delaying = false;
                        return;
                    }
                }
                else
                {
                    // Arrival counts once the drone is within 0.25 units of the goal.
                    if (displacementVector.magnitude < 0.25 && displacementVector.magnitude > -0.25)
                    {
                        delaying = true;
                        timeDelaying = 0;
                        // The yaw gap to the line toward the next waypoint is spread over this
                        // waypoint's pause. Example: with a heading of 30 degrees, a needed
                        // heading of 120 and a 3 s pause, the rate is 30 degrees per second.
                        rotationRate = (Quaternion.LookRotation(waypoints[nextWaypointGoal].position - transform.position).eulerAngles.y - transform.rotation.eulerAngles.y) / delayAtWaypointSecs[currentWaypointGoal];
                        return;
                    }
                    else
                    {
                        PlayMoving();
                        // Moves speed units per second straight at the goal in world space, and
                        // the arrival check on a later frame stops it.
                        transform.Translate(displacementVector.normalized * Time.deltaTime * speed, Space.World);
                    }
                }
            }
        }
        else
        {
            PlayNotMoving();
        }
    }

    // Called when hit by ice blast
    // i.e. has authority of server
    [ClientRpc]
    public void freeze()
    {
        PlayStopMoving();
        frozen = true;
        // Turning gravity on and kinematic off hands the body to the physics engine so it falls,
        // and unfreeze reverses both.
        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<Rigidbody>().isKinematic = false;
        // A rotor speed of 0 stops the rotor animation, and unfreeze sets it back to 1.
        animator.SetFloat(animParamId, 0f);
    }

    // Called when thawed by fire blast
    // i.e. has authority of server
    [ClientRpc]
    public void unfreeze()
    {
        PlayStartMoving();
        frozen = false;
        GetComponent<Rigidbody>().useGravity = false;
        GetComponent<Rigidbody>().isKinematic = true;
        animator.SetFloat(animParamId, 1f);
    }

    public void PlayMoving()
    {
        notMoving.Stop();
        moving.volume = volume;
        // This is called on every moving frame, so the loop is started only when it is not already
        // playing; otherwise it would restart each frame.
        if (!moving.isPlaying)
        {
            moving.Play();
        }
    }

    /// <summary>
    /// Runs PlayMoving on the clients.
    /// </summary>
    [ClientRpc]
    public void RPCPlayMoving() 
    {
        PlayMoving();
    }

    public void PlayStartMoving()
    {
        // Random.Range with int arguments excludes the maximum, so it yields 0, 1 or 2, one for
        // each clip.
        int rand = Random.Range(0, 3);
        if (rand < 1)
        {
            startStop.PlayOneShot(starting1, volume);
        }
        else if (rand < 2)
        {
            startStop.PlayOneShot(starting2, volume);
        }
        else
        {
            startStop.PlayOneShot(starting3, volume);
        }
    }

    [ClientRpc]
    public void RPCPlayStartMoving() 
    {
        PlayStartMoving();
    }

    public void PlayStopMoving()
    {
        int rand = Random.Range(0, 3);
        if (rand < 1)
        {
            startStop.PlayOneShot(stopping1, volume);
        }
        else if (rand < 2)
        {
            startStop.PlayOneShot(stopping2, volume);
        }
        else
        {
            startStop.PlayOneShot(stopping3, volume);
        }
    }

    /// <summary>
    /// Called on each frozen frame, it swaps the moving loop for the idle loop without restarting
    /// the idle loop.
    /// </summary>
    public void PlayNotMoving()
    {
        moving.Stop();
        notMoving.volume = volume;
        if (!notMoving.isPlaying)
        {
            notMoving.Play();
        }
    }
}
