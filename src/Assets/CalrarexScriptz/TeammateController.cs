/*
 * Drives an AI teammate through a NavMeshAgent in response to ping events from CustomEventManager,
 * whose current instance must exist before Start subscribes. By default it re-paths toward
 * p1Transform once per cooldown. A move-here ping sends it to a point and stops the following
 * until a follow-me ping. A freeze ping raycasts toward a point and freezes the object it hits.
 * Entering a PlatformTrigger starts a sequence in which platform events advance currentPlat
 * through the trigger's platform list, moving the body onto each platform and finally to the goal.
 */
using UnityEngine;
using UnityEngine.AI;
using Mirror;

public class TeammateController : MonoBehaviour
{
    public Transform p1Transform;
    public NavMeshAgent pathFinding;
    private double counting;
    private double repathCooldown;

    private bool isFollowingPlayer;
    private Freezable frozenTarget;
    // Start is called before the first frame update
    void Start()
    {
        repathCooldown = 2;
        isFollowingPlayer = true;
        counting = 0;
        CustomEventManager.current.freezeThisPingEvent += freezeThisResponse;
        CustomEventManager.current.moveHerePingEvent += moveHereResponse;
        CustomEventManager.current.followMePingEvent += followMeResponse;
        CustomEventManager.current.platformDelayEvent += onPlatformEvent;
        platforming = false;
        targetPlatOutOfSync = false;

    }


    // Update is called once per frame
    void Update()
    {
        // Frame time accumulates until the 2-second cooldown passes. counting is reset only while
        // following, so after a move-here ping this check passes every frame without re-pathing.
        if (counting < repathCooldown) {
            counting += Time.deltaTime;
            return;
        }
        if (isFollowingPlayer) {
            counting = 0;
            pathFinding.SetDestination(p1Transform.position);
        }
    }

    private void moveHereResponse(bool isP1, Vector3 destination) {
        pathFinding.SetDestination(destination);
        isFollowingPlayer = false;
    }

    private void followMeResponse(bool isP1, Vector3 playerLocation) {
        isFollowingPlayer = true;
    }

    private void freezeThisResponse(bool isP1, Vector3 targetLocation) {

        transform.LookAt(targetLocation);
        transform.Rotate(new Vector3(transform.eulerAngles.x, 0, transform.eulerAngles.z));


        RaycastHit hit;
        // Looks up to 100 units on all layers (mask -1) and ignores trigger colliders, so only
        // solid objects can be frozen.
        Physics.Raycast(transform.position, targetLocation-transform.position, out hit, 100f, -1, QueryTriggerInteraction.Ignore);
        if (hit.collider != null) {
            genParticles(hit.point);

            Debug.Log(hit.collider.name + "-"+hit.collider.tag);

            if (hit.collider.tag.Equals("Freezable") || hit.collider.tag.Equals("Enemy")) {
                // Only one target stays frozen at a time: the previous target is released before
                // the new one is frozen.
                if (frozenTarget != null) {
                    frozenTarget.unfreeze();
                }
                frozenTarget = hit.collider.GetComponent<Freezable>();
                frozenTarget.freeze();


                Debug.LogWarning("Freezing: " + hit.collider.name);
                return;
            }
        } else {
            Debug.Log("null");
        }
    }


    //only runs on key events basically
    //Movement of the platform must handle moving the player
    private bool platforming;
    private PlatformTrigger platTrig;
    private int currentPlat;
    /// <summary>
    /// Entering a PlatformTrigger restarts the sequence at its first platform.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        if (other.tag.Equals("PlatformTrigger")) {
            platTrig = other.GetComponent<PlatformTrigger>();
            platforming = true;
            currentPlat = 0;
        }
    }


    bool targetPlatOutOfSync;

    private void onPlatformEvent(int ID, Vector3 platPosition, int currentWaypoint) {
        if (platforming) {
            // currentPlat runs from 0 up to PlatformIDs.Length. After the goal move it exceeds the
            // length, and the next event ends platforming.
            if (currentPlat > platTrig.PlatformIDs.Length) {
                platforming = false;
                return;
            }


            // Once every platform has been boarded, the body moves to goalTrigger when the last
            // platform reaches the last getOff waypoint.
            if (currentPlat == platTrig.PlatformIDs.Length) {
                if (ID == platTrig.PlatformIDs[platTrig.PlatformIDs.Length-1]) {
                    if (currentWaypoint == platTrig.getOffWaypoints[platTrig.getOffWaypoints.Length-1]) {
                        GetComponent<Rigidbody>().MovePosition(platTrig.goalTrigger.transform.position);
                        currentPlat++;
                        return;
                    }
                }
            }
            else if (ID == platTrig.PlatformIDs[currentPlat]) {
                if (currentWaypoint == platTrig.getOnWaypoints[currentPlat]) {
                    // Because && binds tighter than ||, the body boards if the platform is at most
                    // 2 units above and 4 below it, or within 6 units overall. For example, a
                    // platform 5 above but only 1 unit away sideways fails the height test and
                    // also fails the distance test (about 5.1), which is within 6, so it still
                    // boards.
                    if (platPosition.y-transform.position.y <= 2 && platPosition.y-transform.position.y >= -4 || (platPosition - transform.position).magnitude <= 6) {
                        // Only the platform's x and z are taken; the teammate keeps its own
                        // height.
                        GetComponent<Rigidbody>().MovePosition(new Vector3(platPosition.x, transform.position.y, platPosition.z));
                        targetPlatOutOfSync = false;
                        currentPlat++;

                    } else {
                        if (targetPlatOutOfSync == false) {
                            targetPlatOutOfSync = true;

                        }
                       
                    }
                }
            }
        }
    }



    private void genParticles(Vector3 end) {

    }
}
