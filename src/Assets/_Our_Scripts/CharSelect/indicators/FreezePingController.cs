using UnityEngine;

public class FreezePingController : MonoBehaviour
{
    public bool isP1;

    MeshRenderer meshRenderer;
    // Start is called before the first frame update
    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();

        CustomEventManager.current.followMePingEvent += otherResponse;
        CustomEventManager.current.freezeThisPingEvent += freezeThisResponse;
        CustomEventManager.current.lookHerePingEvent += otherResponse;
        CustomEventManager.current.moveHerePingEvent += otherResponse;
    }

    //Move to the specified player if IDs match
    private void freezeThisResponse(bool isP1, Vector3 playerLocation)
    {
        if (isP1 == this.isP1){
            // Hovers the marker 2 units above the pinging player's position.
            transform.position = playerLocation + new Vector3(0, 2, 0);

            meshRenderer.enabled = true;
        }
    }

    //Hide if another ping is made by the same player
    private void otherResponse(bool isP1, Vector3 playerLocation)
    {
        // Any other ping kind from the same player hides this marker, so only that player's latest
        // ping kind stays shown.
        if (isP1 == this.isP1)
            meshRenderer.enabled = false;
    }
}
