/*
 * Sets hit while any collider stays in the trigger, and clears it on any exit.
 */
using UnityEngine;

public class hitTest : MonoBehaviour
{
    public bool hit;

    private void OnTriggerStay(Collider other) {
        hit = true;
    }

    private void OnTriggerExit(Collider other) {
        hit = false;
    }

}
