/*
 * Fans one action out to many receivers: Start collects the ObjectAction from each listed
 * GameObject, and each activate, toggle or unactivate call is then forwarded in turn to every
 * collected action.
 */
using UnityEngine;

public class ActionSplitter : ObjectAction
{
    public GameObject[] otherActors;
    ObjectAction[] otherActions;
    void Start()
    {
        // Sized to the inspector list so index i here matches otherActors[i] in the log message.
        otherActions = new ObjectAction[otherActors.Length];

        for (int i=0; i<otherActions.Length; i++)
        {
            otherActions[i] = otherActors[i].GetComponent<ObjectAction>();
            if (otherActions[i]==null)
            {
                Debug.Log("GameObject "+i+" in "+gameObject.name+"'s list of target actions doesn't have an action script");
            }
        }
    }

    public override void activate()
    {
        foreach (ObjectAction oa in otherActions)
        {
            oa.activate();
        }
    }

    public override void toggle()
    {
        foreach (ObjectAction oa in otherActions)
        {
            oa.toggle();
        }
    }

    public override void unactivate()
    {
        foreach (ObjectAction oa in otherActions)
        {
            oa.unactivate();
        }
    }
}
