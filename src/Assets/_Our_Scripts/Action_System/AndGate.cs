/*
 * Counts activations from several senders and activates the target once the count reaches
 * requirement; unactivate lowers the count and, only if canDeactivate is set, unactivates the
 * target when it drops back below requirement.
 */
using UnityEngine;

public class AndGate : ObjectAction
{
    public GameObject actor;
    public int requirement;
    public bool canDeactivate;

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
        if (counter>=requirement)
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
        // The activated flag keeps the target from being unactivated twice.
        if (canDeactivate && activated && counter<requirement)
        {
            action.unactivate();
            activated = false;
        }
    }
}
