using UnityEngine;

[ExecuteInEditMode]
public class EnemySightSetup : MonoBehaviour
{
    public EnemySight s;
    public Light l;

    // Update is called once per frame
    void Update()
    {
        // Runs in the editor too, so the light cone follows fieldOfViewDegree while editing.
        // spotAngle is the full cone width, matching the half-angle test in EnemySight.
        l.spotAngle = s.fieldOfViewDegree;
    }
}
