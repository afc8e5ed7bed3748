using Mirror;
using UnityEngine;

public class TeleporterSetup : ObjectAction
{
    public Animator animator;
    public bool isReciever;
    public int numSpins; //!!!Should not be 0, otherwise the teleporter won't detect if it loops
    public AnimationClip spinClip, dropClip;
    int startTrigger, endTrigger, spins;
    
    BN_NetworkManager manager;
    [Scene] public string nextScene;

    //gets network manager reference, animation references, and also
    //connects the client events that listen to the animation end
    void Start()
    {
        // Returns null if no BN_NetworkManager is in the scene.
        manager = FindObjectOfType<BN_NetworkManager>();
        animator.SetBool("isReciever", isReciever);
        startTrigger = Animator.StringToHash("SpinUp");
        endTrigger = Animator.StringToHash("SpinDown");

        AnimationEvent ae = new AnimationEvent();
        ae.functionName = "spinListener";
        // Firing at the clip's end makes spinListener run once per completed spin loop.
        ae.time = spinClip.length;
        // Clips are shared assets: add the event only once
        if (!System.Array.Exists(spinClip.events, e => e.functionName == "spinListener"))
            spinClip.AddEvent(ae);

        ae = new AnimationEvent();
        ae.functionName = "endListener";
        ae.time = dropClip.length;
        if (!System.Array.Exists(dropClip.events, e => e.functionName == "endListener"))
            dropClip.AddEvent(ae);

        spins = 0;
    }

    //checks how many times the teleporter has looped, cannot be 0
    [Server]
    public void countSpins()
    {
        // A sender changes scene after numSpins loops; a receiver instead plays its spin-down.
        spins++;
        if (spins>=numSpins)
        {
            if (isReciever) 
            {
                endAnim(); 
            }
            else {manager.ServerChangeScene(nextScene);}
            // Reset so a later activation counts spins from zero again.
            spins = 0;
        }
    }

    /// <summary>
    /// ClientRpc: called on the server, it runs the animation on every client.
    /// </summary>
    [ClientRpc]
    public void startAnim() 
    {
        animator.SetTrigger(startTrigger);
    }
    [ClientRpc]
    public void endAnim() {
        animator.SetTrigger(endTrigger);
    }

    public void freezePlayers() {print("freeze player");}
    public void unfreezePlayers() {print("unfreeze player");}

    [Server]
    public override void activate()
    {
        // Only the sending teleporter starts the sequence; a receiver ignores activate.
        if (!isReciever)
        {
            freezePlayers();
            startAnim();
            playTeleportSound();
        }
    }

    public override void toggle()
    {
    }

    public override void unactivate()
    {
    }

    public void playTeleportSound()
    {
        gameObject.GetComponent<AudioSource>().Play();
    }
}
