/*
 * Drives a ground enemy along a waypoint list on the server in a ping-pong pattern: it moves to
 * the goal, pauses while turning to face the next waypoint, then continues. A dedicated rotating
 * loop plays during pauses, and random one-shot clips play when it stops at a waypoint and when it
 * leaves one. Freeze and unfreeze only set a flag that halts the path and switches to the idle
 * loop.
 */
using UnityEngine;
using Mirror;

public class TankDrone : NetworkBehaviour, Freezable
{  
    [Header("Movement Variables")]
    public Transform[] waypoints;
    /// <summary>
    /// Pause seconds per waypoint, indexed like waypoints.
    /// </summary>
    public float[] delayAtWaypointSecs;
    public float speed;
    public int ID;

    [Header("Audio Settings")]
    public float volume;
    [Header("Audio Sources")]
    public AudioSource moving;
    public AudioSource rotating;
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
    /// one faced during the pause, and direction is +1 or -1.
    /// </summary>
    private int currentWaypointGoal;
    private int nextWaypointGoal;
    private float timeDelaying;
    private int direction;
    private bool delaying;
    private bool frozen;
    /// <summary>
    /// Degrees per second of yaw applied during a pause.
    /// </summary>
    private float rotationRate;

    // Start is called before the first frame update
    void Start()
    {
        // Path state is set up and advanced only on the server.
        if (!isServer)
        {
            return;
        }

        // if length of arrays not equal, will cause problems
        if (delayAtWaypointSecs.Length != waypoints.Length) 
        {
            Debug.Log("Tank Drone \"" + gameObject.name + "\" has invalid waypoint array length vs delay array length");
        }

        currentWaypointGoal = 0;
        nextWaypointGoal = 1;
        timeDelaying = 0f;
        direction = 1;
        delaying = false;
        frozen = false;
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
            Vector3 displacementVector = waypoints[currentWaypointGoal].position - transform.position;
            if (delaying) {
                if (timeDelaying < delayAtWaypointSecs[currentWaypointGoal])
                {
                    // Runs on every pause frame, keeping the rotating loop on and the moving and
                    // idle loops off.
                    PlayRotating();
                    transform.Rotate(Vector3.up, rotationRate * Time.deltaTime);
                    timeDelaying += Time.deltaTime;
                    // Takes back the overshoot of the final frame so the pause turns exactly rate
                    // times delay. Example: at 60 deg/s and a 1.5 s delay, a timer ending at 1.55
                    // s turned 93 degrees, so -3 is applied, giving 90.
                    if (timeDelaying > delayAtWaypointSecs[currentWaypointGoal])
                    {
                        transform.Rotate(Vector3.up, rotationRate * (delayAtWaypointSecs[currentWaypointGoal] - timeDelaying));
                    }
                }
                else 
                {
                    // The start clip plays once, on the frame the pause ends, and movement resumes
                    // on the next frame.
                    PlayStartMoving();
                    // With two waypoints the goals alternate 0, 1, 0, 1. Next becomes 2 and is
                    // pulled back to 0 with direction -1, and later -1 is pushed up to 1 with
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
                }
            }
            else 
            {
                if (displacementVector.magnitude < 0.25 && displacementVector.magnitude > -0.25)
                {
                    // The stop clip plays only on the arrival frame, because delaying is set here
                    // and this branch is not reached again until the pause ends.
                    PlayStopMoving();
                    delaying = true;
                    timeDelaying = 0;
                    // The yaw still needed to face the next waypoint is divided by this waypoint's
                    // pause. Example: turning from 10 to 100 degrees over 2 s gives 45 degrees per
                    // second.
                    rotationRate = (Quaternion.LookRotation(waypoints[nextWaypointGoal].position - transform.position).eulerAngles.y - transform.rotation.eulerAngles.y) / delayAtWaypointSecs[currentWaypointGoal];
                }
                else
                {
                    PlayMoving();
                    // Steps speed units per second toward the goal in world space.
                    transform.Translate(displacementVector.normalized * Time.deltaTime * speed, Space.World);
                }
            }
        }
        else 
        {
            PlayNotMoving();
        }
    }

    // Called when hit by ice blast
    public void freeze()
    {
        // Only the flag changes, after which Update holds the tank in place and plays the idle
        // loop.
        frozen = true;
    }

    // Called when thawed by fire blast
    public void unfreeze()
    {
        frozen = false;
    }

    public void PlayMoving() 
    {
        rotating.Stop();
        notMoving.Stop();
        moving.volume = volume;
        if (!moving.isPlaying) 
        {
            // Looping is set before each start so these continuous sounds run until another state
            // stops them.
            moving.loop = true;
            moving.Play();
        }
    }

    public void PlayRotating() 
    {
        moving.Stop();
        notMoving.Stop();
        rotating.volume = volume;
        if (!rotating.isPlaying) 
        {
            rotating.loop = true;
            rotating.Play();
        }
    }

    public void PlayStartMoving() 
    {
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

    public void PlayNotMoving()
    {
        moving.Stop();
        rotating.Stop();
        notMoving.volume = volume;
        if (!notMoving.isPlaying) 
        {
            notMoving.loop = true;
            notMoving.Play();
        }
    }
}
