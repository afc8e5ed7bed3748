/*
 * Relays the spinListener and endListener animation events to TeleporterSetup.
 */
using UnityEngine;

public class TeleAnimListener : MonoBehaviour
{
    public TeleporterSetup tele;
    public void spinListener() {tele.countSpins();}
    public void endListener() {tele.unfreezePlayers();}
}
