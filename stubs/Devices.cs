// Stand-in for Unity's output components: Animator (with a plain map standing in for the AnimatorController
// asset), AnimationClip and its events, AudioSource and AudioClip, ParticleSystem, Light, LineRenderer,
// MeshRenderer and Camera; also TextMeshPro's TMP_Text, UI's Slider and the AI package's NavMeshAgent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // The stand-in for an AnimatorController asset: the clip it starts with, and the clip each trigger starts.
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip entryClip;
        public Dictionary<string, AnimationClip> triggerClips = new Dictionary<string, AnimationClip>();
    }

    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        public float length { get; set; } = 1;
        public bool isLooping { get; set; }
        public AnimationEvent[] events => eventList.ToArray();
        public void AddEvent(AnimationEvent evt) => eventList.Add(evt);
    }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        AnimationClip clip;
        float clipTime;
        bool entered;

        public RuntimeAnimatorController runtimeAnimatorController;

        public static int StringToHash(string name)
        {
            int hash = name.Aggregate(17, (h, ch) => h * 31 + ch);
            names[hash] = name;
            return hash;
        }

        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public float GetFloat(string name) => parameters.TryGetValue(StringToHash(name), out var v) ? (float)v : 0;
        public bool GetBool(string name) => parameters.TryGetValue(StringToHash(name), out var v) && (bool)v;

        public void SetTrigger(int id)
        {
            if (runtimeAnimatorController != null && runtimeAnimatorController.triggerClips.TryGetValue(names[id], out var next))
            {
                clip = next;
                clipTime = 0;
            }
        }

        // The playing clip advances; passing an event's time sends its functionName to this object, on every loop.
        internal override void Tick()
        {
            if (!entered && runtimeAnimatorController != null)
            {
                entered = true;
                clip = runtimeAnimatorController.entryClip;
            }
            var playing = clip;
            if (playing == null) return;
            float from = clipTime;
            clipTime += Time.deltaTime;
            while (true)
            {
                foreach (var e in playing.events)
                    if (e.time > from && e.time <= clipTime)
                    {
                        gameObject.SendMessage(e.functionName);
                        if (clip != playing) return;
                    }
                if (clipTime < playing.length || playing.length <= 0) return;
                if (!playing.isLooping) { clipTime = playing.length; return; }
                clipTime -= playing.length;
                from = 0;
            }
        }
    }

    public class AudioClip : Object
    {
        public float length = 1;
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float startTime;
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        // The host's side: every clip PlayOneShot has played, as a listener would hear them.
        public List<AudioClip> oneShots = new List<AudioClip>();

        public bool isPlaying => playing && clip != null && (loop || Time.time - startTime < clip.length);
        public void Play() { playing = true; startTime = Time.time; }
        public void Stop() => playing = false;
        /// <summary>
        /// volumeScale is ignored here and the clip is only recorded, unlike Unity, where it scales
        /// the shot's volume.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => oneShots.Add(clip);
    }

    public class ParticleSystem : Component
    {
        bool playing = true;
        float shapeAngle, shapeLength, shapeRadius;
        Burst[] bursts = new Burst[0];

        public bool isPlaying => playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public ShapeModule shape => new ShapeModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }
            public float angle { get => system.shapeAngle; set => system.shapeAngle = value; }
            public float length { get => system.shapeLength; set => system.shapeLength = value; }
            public float radius { get => system.shapeRadius; set => system.shapeRadius = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public void SetBurst(int index, Burst burst)
            {
                if (index >= system.bursts.Length) Array.Resize(ref system.bursts, index + 1);
                system.bursts[index] = burst;
            }
        }

        public struct Burst
        {
            public float time, count;
            public Burst(float _time, float _count) { time = _time; count = _count; }
        }
    }

    public class Light : Behaviour
    {
        public float spotAngle = 30;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public void SetPositions(Vector3[] positions) => this.positions = (Vector3[])positions.Clone();
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class Camera : Behaviour { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        /// <summary>
        /// Any float is stored as is and no change event fires. Unity's Slider instead clamps value
        /// to minValue..maxValue (0 to 1 by default) and invokes onValueChanged.
        /// </summary>
        public float value { get; set; }
    }
}

namespace UnityEngine.AI
{
    // Walks straight to its destination at its speed (there is no navigation mesh here).
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        bool hasPath;
        Vector3 destination;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasPath = true;
            // This always returns true, unlike Unity, which returns false when the destination
            // can't be requested, for example when the agent is off a NavMesh.
            return true;
        }

        internal override void Tick()
        {
            if (!hasPath || !enabled) return;
            var offset = destination - transform.position;
            float step = speed * Time.deltaTime;
            // The agent moves at full speed from the first frame, with no acceleration, unlike
            // Unity's agent.
            if (offset.magnitude <= step) { transform.position = destination; hasPath = false; }
            else transform.position += offset.normalized * step;
        }
    }
}
