/*
 * Adds no behaviour of its own beyond the CombatMoveAction base.
 */
using UnityEngine;


public class CMADebug : CombatMoveAction
{
    public CMADebug()
    {
    }
    
}
