/*
 * Parents entering colliders so they move with this object; exit returns them to the scene root.
 */
using UnityEngine;

public class StickyTrigger : MonoBehaviour
{
    public void OnTriggerEnter(Collider other)
    {
        print("Enter");
        other.transform.SetParent(transform);
    }
    public void OnTriggerExit(Collider other)
    {
        print("exit");
        other.transform.SetParent(null);
    }
}
