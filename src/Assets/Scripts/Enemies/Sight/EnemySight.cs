/*
 * Gives an enemy a vision cone, a sweeping laser and a delayed shot at the player it sees. On
 * clients and hosts, Update gathers colliders on the target layers within range and keeps the
 * first one inside half the field-of-view angle with no obstacle in between. When none is found
 * the laser sweeps; otherwise the laser locks on and a timer runs. The alert sound plays first,
 * and once the timer reaches timeToShoot a particle trail is spawned and the target's KillPlayer
 * is told to kill it. Freeze and unfreeze hide and restore the laser, particles and light.
 */
using Mirror;
using UnityEngine;

public class EnemySight : NetworkBehaviour, Freezable
{
    public AudioSource audioSrc;
    public Transform visionPoint;
    public LayerMask targetLayerMask;
    public LayerMask raycastObstacleMask;
    public ParticleSystem visionParticles;
    public Light spotLight;
    // For drawing laser
    public LineRenderer linePrefab;
    private LineRenderer lineInst;
    // for laser line
    public float lineSpeed;
    /// <summary>
    /// linePos is the laser's yaw offset in degrees from forward, swept between about
    /// -fieldOfViewDegree and +fieldOfViewDegree, and lineDir is +1 or -1.
    /// </summary>
    private float linePos;
    private float lineDir;

    // For making bullets
    public Transform particleStart;
    public ParticleSystem particlePathObject;
    /// <summary>
    /// Particles emitted per unit of half the shot distance.
    /// </summary>
    public int particlesPerDistance;
    // Sight values
    public float maxViewDistance;
    public float fieldOfViewDegree;
    public float timeToShoot;
    public bool freezable;
    private GameObject target;
    private bool frozen;
    /// <summary>
    /// Seconds the current target has been seen; zero means the alert sound has not started yet.
    /// </summary>
    private float curTime;

    private void Start()
    {
        frozen = false;
        // Each enemy gets its own laser instance made from the prefab.
        lineInst = Object.Instantiate(linePrefab);
        // The sweep starts at the negative edge and moves in the positive direction.
        linePos = -fieldOfViewDegree;
        lineDir = 1f;
        curTime = 0f;
    }

    private void getTargetsInRange() 
    {
        // Broad phase: every collider on the target layers within maxViewDistance of the vision
        // point.
        Collider[] targets = Physics.OverlapSphere(visionPoint.position, maxViewDistance, targetLayerMask);

        Vector3 directionToTarget;
        foreach (Collider targetCollider in targets) 
        {
            directionToTarget = targetCollider.transform.position - visionPoint.position;
            // The angle from forward is compared with half the field of view, so fieldOfViewDegree
            // is the full cone width in this test.
            if (Vector3.Angle(visionPoint.forward, directionToTarget) <= fieldOfViewDegree/2)
            {
                // Line of sight: any hit on the obstacle layers short of the target's position
                // blocks the target.
                if (!Physics.Raycast(visionPoint.position, directionToTarget, directionToTarget.magnitude, raycastObstacleMask)) 
                {
                    target = targetCollider.gameObject;
                    return;
                }
            }
        }

        // No collider passed both checks.
        target = null;
    }

    // Make working when game isn't running
    private void OnDrawGizmos() 
    {
        // The gizmo edges are drawn at plus and minus fieldOfViewDegree around forward, each
        // maxViewDistance long.
        var curPos = Quaternion.Euler(0, fieldOfViewDegree, 0) * visionPoint.forward;
        curPos = curPos.normalized * maxViewDistance;
        curPos += visionPoint.position;
        var curNeg = Quaternion.Euler(0, -fieldOfViewDegree, 0) * visionPoint.forward;
        curNeg = curNeg.normalized * maxViewDistance;
        curNeg += visionPoint.position;

        // Debug drawing enemy cone of vision
        Gizmos.DrawLine(visionPoint.position, curPos);
        Gizmos.DrawLine(visionPoint.position, curNeg);
    }

    private void updateLaserLine() 
    {
        Vector3[] linePos_arr = new Vector3[2];

        //line start
        if (linePos >= fieldOfViewDegree) 
        {
            // The direction flips when the position is at or past either edge, before stepping, so
            // the position can pass an edge by up to one step.
            lineDir = -1f;
        }
        else if (linePos <= -fieldOfViewDegree) 
        {
            lineDir = 1f;
        }
        // Example: with a field of view of 45, a speed of 90 and 0.1 s frames, each step is 9
        // degrees, and the laser goes from -45 to 45 in 10 frames.
        linePos += Time.deltaTime*lineSpeed * lineDir;
        linePos_arr[0] = visionPoint.position;

        //lineEnd
        var linePoint = Quaternion.Euler(0, linePos, 0) * visionPoint.forward * maxViewDistance;
        linePos_arr[1] = visionPoint.position + linePoint;

        RaycastHit linehit;
        // This raycast has no layer mask, so any collider cuts the beam short at the hit point;
        // otherwise the beam runs to full range.
        if (Physics.Raycast(visionPoint.position, linePoint, out linehit, maxViewDistance))
        {
            linePos_arr[1] = linehit.point;
        }

        lineInst.SetPositions(linePos_arr);
    }

    private void pointLaserAtTarget(Transform t)
    {
        Vector3[] linePoint = new Vector3[2];
        linePoint[0] = visionPoint.position; //line start
        linePoint[1] = t.position; //lineEnd

        lineInst.SetPositions(linePoint);
    }

    void Update()
    {
        // A dedicated server skips all of this, so hosts and clients each run their own detection
        // and visuals.
        if (isServerOnly)
        {
            return;
        }
        if (!frozen)
        {
            getTargetsInRange();
            if (target == null) //no targets
            {
                updateLaserLine();
                // The timer is cleared only inside this check, when the alert sound is still
                // playing as the target is lost.
                if (audioSrc.isPlaying) { 
                    curTime = 0;
                    audioSrc.Stop();
                }
            }
            else
            {
                // First frame with a target: start the alert sound.
                if (curTime == 0) {
                    audioSrc.Play();
                }
                else if (curTime >= timeToShoot)
                {
                    // The shot and the kill repeat on every frame the target stays visible past
                    // timeToShoot, because curTime keeps growing.
                    Debug.Log("Shooting: " + name);

                    genParticles(target.transform.position);
                    target.GetComponent<KillPlayer>().kill();
                }

                // The increment comes after the checks, so the first frame plays the sound and the
                // following frames count toward timeToShoot.
                curTime += Time.deltaTime;
                pointLaserAtTarget(target.transform);
            }
        }
    }

    [ClientRpc]
    private void genParticles(Vector3 end) 
    {
        //calculation for adding part to the scene :)
        var dir = end - particleStart.position;
        //make longer for the trail
        float scale = dir.magnitude / 2;
        // The emitter sits at the midpoint of the shot, faces along it and has a radius of half
        // the length, so it spans the whole path. Example: a target 10 units away with
        // particlesPerDistance 4 gives a scale of 5, a midpoint 5 units out, a radius of 5 and a
        // burst of 20.
        var pos = dir.normalized * scale;
        pos += particleStart.position;
        var rot = Quaternion.LookRotation(dir);

        //add part to the scene
        var bulletParticles = Instantiate(particlePathObject, pos, rot);

        //modify shape and add more particles over longer distances for the cool effect
        var shape = bulletParticles.shape;
        shape.radius = scale;
        int numParticlesBurst = Mathf.FloorToInt(scale * particlesPerDistance);
        bulletParticles.emission.SetBurst(0, new ParticleSystem.Burst(0f, numParticlesBurst));
    }

    [ClientRpc]
    public void freeze()
    {
        // Enemies with freezable off ignore freezing entirely.
        if (freezable) 
        {
            frozen = true;

            lineInst.enabled = false;
            visionParticles.Stop();
            spotLight.enabled = false;
        }
    }

    [ClientRpc]
    public void unfreeze()
    {
        // The frozen guard means an enemy that never froze, such as a non-freezable one, never has
        // its visuals toggled here.
        if (frozen)
        {
            frozen = false;

            lineInst.enabled = true;
            visionParticles.Play();
            spotLight.enabled = true;
        }
    }
}
