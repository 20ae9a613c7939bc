/*
 * Starts a gesture quick-time interaction on the QuickTimeEventController when the move starts. It
 * passes a time scale, a duration, the moves the player and enemy play on failure, and a gesture
 * shape.
 */
using UnityEngine;

public class CMAQTEGestureTime : CombatMoveAction
{
    
    private float dur;
    private float slowmo;
    private string playerMove;
    private string enemyMove;
    private GestureShape shape;

    /// <summary>
    /// Without a shape argument, the interaction uses GestureShape.RandomShape.
    /// </summary>
    public CMAQTEGestureTime( float duration, float timeScale, string playerFailMove, string enemyFailMove )
    {
        dur = duration;
        slowmo = timeScale;
        playerMove = playerFailMove;
        enemyMove = enemyFailMove;
        shape = GestureShape.RandomShape;
    }

    public CMAQTEGestureTime( float duration, float timeScale, string playerFailMove, string enemyFailMove, GestureShape gestureShape )
    {
        dur = duration;
        slowmo = timeScale;
        playerMove = playerFailMove;
        enemyMove = enemyFailMove;
        shape = gestureShape;
    }

    public override float Start( ActorController ctrl )
    {
        SyberioExplicitSingletonComponent<QuickTimeEventController>.Instance.TriggerInteraction( slowmo, dur, playerMove, enemyMove, shape );
        return base.Start( ctrl );
    }

}
