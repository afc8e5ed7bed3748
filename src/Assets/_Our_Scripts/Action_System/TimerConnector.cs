/*
 * Connector that applies an action now and schedules its opposite: activate runs the action and
 * queues unactivate, unactivate does the reverse, and Update plays the audio while counting up to
 * durationSecs before invoking the queued delegate once.
 */
using UnityEngine;

public class TimerConnector : Connector
{
    public float durationSecs;
    public AudioSource audioSource;

    public float counter;
    public actionDelegate del;

    public delegate void actionDelegate();

    protected override void Start()
    {
        base.Start();

        counter = 0;
        del = null;
    }

    void Update()
    {
        if (del != null)
        {
            if (!audioSource.isPlaying) audioSource.Play();
            counter += Time.deltaTime;
            if (counter >= durationSecs)
            {
                counter = 0;
                del();
                del = null;
                audioSource.Stop();
            }
        }
    }

    public override void activate()
    {
        // Delegate equality compares target and method, so an activate arriving while unactivate
        // is queued skips the immediate call and only restarts the countdown.
        if (del == null || del == action.activate) { action.activate(); }
        del = action.unactivate;
        counter = 0;
    }

    public override void unactivate()
    {
        if (del == null || del == action.unactivate) { action.unactivate(); }
        del = action.activate;
        counter = 0;
    }

    public override void toggle()
    {
        action.toggle();
        del = action.toggle;
        counter = 0;
    }
}
