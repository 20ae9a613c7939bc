/*
 * Enemy controller adding huffing and cabal-combat flags and a gun controller reference.
 */
using UnityEngine;

public class SheriffController : EnemyController
{
    public bool isHuffing;
    public bool inCabalCombat;
    public GunController GunController;
}
