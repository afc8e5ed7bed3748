/*
 * Lets the local player pick up, drop or activate networked objects inside the interaction cone,
 * and shows a prompt for the nearest candidate. An input callback chooses the last object in the
 * cone, checks line of sight with a raycast, and sends a server command. The server changes the
 * synced heldItemID, and the hook turns the item's gravity on or off on each client. While an item
 * is held, every instance of the player snaps it to holdPosition each frame.
 */
using UnityEngine;
using Mirror;

public class Interaction : NetworkBehaviour
{
    public VolumeTracker interactionCone;
    public Transform raycastSource;
    public LayerMask layermask;

    private UIManager uiManager;

    /// <summary>
    /// Only the commands below write this, on the server. Mirror copies it to clients and calls
    /// heldItemHook there when it changes.
    /// </summary>
    [SyncVar(hook = nameof(heldItemHook))]
    private NetworkIdentity heldItemID;
    private Rigidbody heldItemRB;

    public Transform holdPosition;

    public bool isHoldingItem{
        get{
            return heldItemID != null;
        }
    }
    

    // Start is called before the first frame update
    void Start()
    {
        if(!isLocalPlayer)
            return;
        GameObject uiObj = GameObject.FindGameObjectWithTag("UIManager");
        if(uiObj == null){
            Debug.LogError("UIManager cannot be found or is not tagged correctly");
            Debug.Break();
        }
        uiManager = uiObj.GetComponent<UIManager>();
    }

    // Update is called once per frame
    void Update()
    {
        // Runs before the local-player check, so every client moves this player's held item and
        // not just its owner.
        if(isHoldingItem)
            holdObject();
        if(!isLocalPlayer)
            return;
        if(interactionCone.within.Count > 0 && !isHoldingItem){
            // The last entry in the cone's list is the one that OnInteract acts on, so the prompt
            // names that same object.
            string name = interactionCone.within[interactionCone.within.Count - 1].name;
            uiManager.setInteractionText("Press E to interact with "+name+".");
        }else{
            uiManager.setInteractionText("");
        }
    }

    private void holdObject(){
        heldItemID.transform.position = holdPosition.position;
    }

    /// <summary>
    /// Gravity goes off while an item is held so it doesn't sag between position snaps. On null,
    /// gravity is restored on the Rigidbody cached by the earlier non-null call.
    /// </summary>
    private void heldItemHook(NetworkIdentity oldId, NetworkIdentity id){
        if(id != null){
            heldItemRB = id.GetComponent<Rigidbody>();
            heldItemRB.useGravity = false;
        }else{
            heldItemRB.useGravity = true;
            heldItemRB = null;
        }
        
    }

    #region hold_obj

    [Command]
    private void CmdPickup(GameObject obj){
        heldItemID = obj.GetComponent<NetworkIdentity>();
        // Unparents the item so the world position set by holdObject isn't offset by a former
        // parent.
        heldItemID.transform.SetParent(null);

        heldItemID.AssignClientAuthority(connectionToClient);
    }

    [Command]
    private void CmdDrop(){
        // Authority is removed while heldItemID still refers to the item, and only then is the
        // field cleared.
        heldItemID.RemoveClientAuthority();
        heldItemID = null;
    }

    private void setRB(NetworkIdentity id, bool val){
        id.GetComponent<Rigidbody>().isKinematic = val;
    }
    
    #endregion

    [Command]
    private void CmdActivateObject(NetworkIdentity id){
        ObjectAction actionObj = id.GetComponent<ObjectAction>();
        if(actionObj.canPlayerActivate){
            actionObj.activate();
            return;
        }
    }

    private void OnInteract(){
        if(!isLocalPlayer)
            return;
        if(interactionCone.count > 0 && !isHoldingItem){
            GameObject objToInteractWith = interactionCone.within[interactionCone.count-1];
            // Aims at a point one unit above the object's origin. The vector's length is the ray
            // distance, so only obstacles between the source and that point count.
            Vector3 raycast = (objToInteractWith.transform.position + new Vector3(0,1,0))- raycastSource.position;
            RaycastHit hit;
            Debug.DrawRay(raycastSource.position,raycast, Color.red, 5f);
            // The action happens only when no collider in layermask blocks the view. Trigger
            // colliders are ignored.
            if(!Physics.Raycast(raycastSource.position,raycast, out hit, raycast.magnitude, layermask, QueryTriggerInteraction.Ignore)){
                if(objToInteractWith.CompareTag("Pickup")){
                    CmdPickup(objToInteractWith);
                }else{
                    CmdActivateObject(objToInteractWith.GetComponent<NetworkIdentity>());
                }
            }
        }else if(isHoldingItem){
            // While an item is held, the interact input always drops it, whatever is in the cone.
            CmdDrop();
        }
    }

}
