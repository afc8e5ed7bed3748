using UnityEngine;

public class IndicatorModifier : MonoBehaviour
{
    public EnemySight sight;
    private ParticleSystem particles;
    // Start is called before the first frame update
    void Start()
    {
        particles = GetComponent<ParticleSystem>();
        // The shape module writes straight through to the particle system. Values are read once
        // here, so later sight changes are not reflected.
        var shape = particles.shape;
        shape.angle = sight.fieldOfViewDegree;
        shape.length = sight.maxViewDistance;
    }
}
