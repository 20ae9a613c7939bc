/// <summary>
/// Spatial tree over a gesture template's points. BSGestureHandler keeps a field of this type for
/// the current shape but matches strokes through FMLGestureLibary, so the tree is never built or
/// queried.
/// </summary>
public class KDTree
{
}
