using UnityEngine;

// The PlatformTrigger class:
//      + Describes a gameobject that will trigger one or multiple platforms
//      + Holds the platform IDs and the waypoints with which
//        they are influenced by
public class PlatformTrigger : MonoBehaviour
{
    public GameObject goalTrigger;

    public int[] PlatformIDs;
    public int[] getOnWaypoints;
    public int[] getOffWaypoints;
}
