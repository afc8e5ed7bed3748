/*
 * Keeps a list of the objects currently inside this trigger, and exposes its size as count.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class VolumeTracker : MonoBehaviour
{
    public int count {
        get {
            return within.Count;
        }
    }

    public List<GameObject> within;

    private void Start() {
        within = new List<GameObject>();
    }

    private void OnTriggerEnter(Collider other) {
        // An object that enters twice is added twice, and each exit removes one entry.
        within.Add(other.gameObject);
    }

    private void OnTriggerExit(Collider other) {
        within.Remove(other.transform.gameObject);
    }
}
