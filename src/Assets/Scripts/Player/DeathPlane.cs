using UnityEngine;

public class DeathPlane : MonoBehaviour
{
    private void OnTriggerEnter(Collider other) 
    {
        Debug.Log (other.gameObject.name);
        // If it is a player then reset to spawn
        if(other.GetComponent<PlayerControl>() != null)
        {
            other.GetComponent<PlayerControl>().resetToSpawn();
        }
        
        // Else just deactivate
        else
        {
            other.gameObject.SetActive(false);
        }
    }
}
