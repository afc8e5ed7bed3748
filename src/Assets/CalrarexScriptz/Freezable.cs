/*
 * Contract for objects that a teammate can freeze and later release.
 */
using UnityEngine;

public interface Freezable
{
    void freeze();
    void unfreeze();
    
}
