/*
 * Activates its target on the first incoming activation and unactivates it only when every
 * activation has been matched by an unactivate, tracked in counter.
 */
using UnityEngine;

public class OrGate : ObjectAction
{
    public GameObject actor;

    ObjectAction action;
    int counter;
    bool activated;

    // Start is called before the first frame update
    void Start()
    {
        action = actor.GetComponent<ObjectAction>();
        counter = 0;
        activated = false;
    }

    public override void activate()
    {
        counter++;
        Debug.Log("Raised to "+counter);
        if (!activated)
        {
            action.activate();
            activated = true;
        }
    }

    public override void toggle()
    {
    }

    public override void unactivate()
    {
        counter--;
        Debug.Log("Lowered to "+counter);
        // With two senders pressed, releasing one leaves counter at 1, so the target stays active.
        if (counter==0)
        {
            action.unactivate();
            activated = false;
        }
    }
}
