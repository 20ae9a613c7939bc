/// <summary>
/// Named actor collision priorities (ActorController.collisionPriority). Lower priorities are
/// resolved first, so higher ones have the last say on positions; equal priorities share the push.
/// MINOR is that of a plain moving actor, PLAYER that of the player attacking.
/// </summary>
public static class CollisionPriority
{
	public const int MINOR = 0;
	public const int PLAYER = 6;
}
