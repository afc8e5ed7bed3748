/*
 * Kills the player by sending the referenced PlayerControl back to its spawn point.
 */
using UnityEngine;

public class KillPlayer : MonoBehaviour
{
    public PlayerControl pc;

    public void kill(){
        pc.resetToSpawn();
    }
}
