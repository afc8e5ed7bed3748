/*
 * Turns toward a GameObject named "Player" while it is inside the detection volume but not yet
 * inside the shooting volume, by at most rotateSpeed degrees per second.
 */
using UnityEngine;

public class shootAtPlayer : MonoBehaviour
{

    public GameObject target;
    public VolumeTracker detectionCone;
    public VolumeTracker shootingCone;
    public float rotateSpeed;

    void Start() {
        target = GameObject.Find("Player");
    }

    // Update is called once per frame
    void Update()
    {
        if (!shootingCone.within.Contains(target) && detectionCone.within.Contains(target)) {
            Quaternion rotation = Quaternion.LookRotation (target.transform.position - transform.position);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, rotateSpeed * Time.deltaTime);
        }
    }
}
