using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Game-wide helpers: registries of the live actors and targets, bone lookup, random variance,
/// currency text, the 2D/3D line tests used by combat collision and input, and save loading that
/// still reads files written with the old (device independent) key.
/// </summary>
public static class BSUtil
{
	private const float Epsilon = 0.00001f;

	#region Registries

	/// <summary>
	/// Game objects of every started actor (ActorController.Start adds, OnDestroy removes).
	/// </summary>
	public static List<GameObject> controlledObjects = new List<GameObject>();

	/// <summary>
	/// The ActorControllers of controlledObjects, in the same order.
	/// </summary>
	public static List<ActorController> controllers = new List<ActorController>();

	/// <summary>
	/// Every targetable object in the scene.
	/// </summary>
	public static List<TargetableObject> targets = new List<TargetableObject>();

	public static event Action<TargetableObject> TargetableObjectAdded;
	public static event Action<TargetableObject> TargetableObjectRemoved;

	public static void AddControlledObject( GameObject obj )
	{
		if ( obj == null || controlledObjects.Contains( obj ) )
		{
			return;
		}

		controlledObjects.Add( obj );
		ActorController ctrl = obj.GetComponent<ActorController>();
		if ( ctrl != null && !controllers.Contains( ctrl ) )
		{
			controllers.Add( ctrl );
		}
	}

	public static void RemoveControlledObject( GameObject obj )
	{
		controlledObjects.Remove( obj );
		// Destroyed controllers are dropped too, so the list never hands out dead objects.
		controllers.RemoveAll( c => c == null || ( (object)obj != null && (object)c.gameObject == (object)obj ) );
		controlledObjects.RemoveAll( o => o == null );
	}

	/// <summary>
	/// Adds the target once and tells TargetableObjectAdded listeners.
	/// </summary>
	public static void AddTarget( TargetableObject target )
	{
		if ( target == null || targets.Contains( target ) )
		{
			return;
		}

		targets.Add( target );
		if ( TargetableObjectAdded != null )
		{
			TargetableObjectAdded( target );
		}
	}

	/// <summary>
	/// Removes the target and, when it was listed, tells TargetableObjectRemoved listeners.
	/// </summary>
	public static void RemoveTarget( TargetableObject target )
	{
		if ( (object)target == null || !targets.Remove( target ) )
		{
			return;
		}

		if ( TargetableObjectRemoved != null )
		{
			TargetableObjectRemoved( target );
		}
	}

	#endregion

	#region Objects

	/// <summary>
	/// Finds the transform called name in root's hierarchy (root itself first, then depth
	/// first through its children); null when there is none.
	/// </summary>
	public static Transform FindChildTransform( GameObject root, string name )
	{
		if ( root == null || name == null )
		{
			return null;
		}
		return FindChildTransform( root.transform, name );
	}

	private static Transform FindChildTransform( Transform current, string name )
	{
		if ( current.name == name )
		{
			return current;
		}

		for ( int i = 0; i < current.childCount; i++ )
		{
			Transform found = FindChildTransform( current.GetChild( i ), name );
			if ( found != null )
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// value plus a random offset between -variance and +variance.
	/// </summary>
	public static float ValueWithVariance( float value, float variance )
	{
		return value + UnityEngine.Random.Range( -variance, variance );
	}

	#endregion

	#region Currency text

	private const string GoldColour = "[#F2D02F]";
	private const string SpiritStoneColour = "[#52C6F2]";
	private const string DefaultColour = "[#FFFFFF]";

	private static string FormatAmount( int value )
	{
		return value.ToString( "#,##0", CultureInfo.InvariantCulture );
	}

	/// <summary>
	/// "1,500 GOLD"; with colour it is wrapped in the gold colour tag.
	/// </summary>
	public static string FormatGoldValue( int value, bool colour = false )
	{
		string text = FormatAmount( value ) + " GOLD";
		return colour ? GoldColour + text + DefaultColour : text;
	}

	/// <summary>
	/// "1 SPIRIT STONE" / "3 SPIRIT STONES"; with colour it is wrapped in the stone colour tag.
	/// </summary>
	public static string FormatSpiritStoneValue( int value, bool colour = false )
	{
		string text = FormatAmount( value ) + ( value == 1 ? " SPIRIT STONE" : " SPIRIT STONES" );
		return colour ? SpiritStoneColour + text + DefaultColour : text;
	}

	public static string FormatCurrencyValue( BsIAP currency, int value, bool colour = false )
	{
		switch ( currency )
		{
			case BsIAP.Gold:
				return FormatGoldValue( value, colour );
			case BsIAP.SpiritStone:
				return FormatSpiritStoneValue( value, colour );
			default:
				return FormatAmount( value );
		}
	}

	#endregion

	#region Vector, line, plane and circle tests

	/// <summary>
	/// Removes the part of vector that points against normal (into the surface); a vector moving
	/// away from or along the surface is returned unchanged.
	/// </summary>
	public static Vector2 ClampVectorToNormal( Vector2 vector, Vector2 normal )
	{
		float normalSqr = normal.sqrMagnitude;
		if ( normalSqr < Epsilon )
		{
			return vector;
		}

		float dot = Vector2.Dot( vector, normal );
		if ( dot < 0.0f )
		{
			vector -= normal * ( dot / normalSqr );
		}
		return vector;
	}

	/// <summary>
	/// Closest point to point on the segment from start to end.
	/// </summary>
	public static Vector2 ClosestPointToVec( Vector2 start, Vector2 end, Vector2 point )
	{
		Vector2 segment = end - start;
		float lengthSqr = segment.sqrMagnitude;
		if ( lengthSqr < Epsilon )
		{
			return start;
		}

		float t = Mathf.Clamp01( Vector2.Dot( point - start, segment ) / lengthSqr );
		return start + segment * t;
	}

	/// <summary>
	/// Where the line through start and end crosses the line through linePoint with normal
	/// lineNormal. The crossing is always given (start when parallel); true when it lies on the
	/// segment from start to end.
	/// </summary>
	public static bool VectorToLineTest( Vector2 start, Vector2 end, Vector2 linePoint, Vector2 lineNormal, out Vector2 intersection )
	{
		Vector2 direction = end - start;
		float denominator = Vector2.Dot( direction, lineNormal );
		if ( Mathf.Abs( denominator ) < Epsilon )
		{
			intersection = start;
			return false;
		}

		float t = Vector2.Dot( linePoint - start, lineNormal ) / denominator;
		intersection = start + direction * t;
		return t >= 0.0f && t <= 1.0f;
	}

	/// <summary>
	/// 3D version of VectorToLineTest: where the segment from start to end crosses the plane
	/// through planePoint with normal planeNormal.
	/// </summary>
	public static bool VectorToPlaneTest( Vector3 start, Vector3 end, Vector3 planePoint, Vector3 planeNormal, out Vector3 intersection )
	{
		Vector3 direction = end - start;
		float denominator = Vector3.Dot( direction, planeNormal );
		if ( Mathf.Abs( denominator ) < Epsilon )
		{
			intersection = start;
			return false;
		}

		float t = Vector3.Dot( planePoint - start, planeNormal ) / denominator;
		intersection = start + direction * t;
		return t >= 0.0f && t <= 1.0f;
	}

	/// <summary>
	/// True when the segment from start to end comes within radius of center; closestPoint is
	/// the segment's point nearest to center either way.
	/// </summary>
	public static bool VectorToCircleTest( Vector2 start, Vector2 end, Vector2 center, float radius, out Vector2 closestPoint )
	{
		closestPoint = ClosestPointToVec( start, end, center );
		return ( closestPoint - center ).sqrMagnitude <= radius * radius;
	}

	private static float Cross( Vector2 a, Vector2 b )
	{
		return a.x * b.y - a.y * b.x;
	}

	/// <summary>
	/// Intersection of the line p1-p2 with the line p3-p4. With segmentsOnly the result is true
	/// only when the crossing lies on both segments; otherwise for any crossing of the infinite
	/// lines. For parallel lines intersection is p3 projected onto the first line, and the
	/// result is false.
	/// </summary>
	public static bool LineToLineTest( Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 intersection, bool segmentsOnly = true )
	{
		Vector2 d1 = p2 - p1;
		Vector2 d2 = p4 - p3;
		float denominator = Cross( d1, d2 );
		if ( Mathf.Abs( denominator ) < Epsilon )
		{
			float lengthSqr = d1.sqrMagnitude;
			intersection = ( lengthSqr < Epsilon ) ? p1 : p1 + d1 * ( Vector2.Dot( p3 - p1, d1 ) / lengthSqr );
			return false;
		}

		Vector2 offset = p3 - p1;
		float t = Cross( offset, d2 ) / denominator;
		float u = Cross( offset, d1 ) / denominator;
		intersection = p1 + d1 * t;
		if ( !segmentsOnly )
		{
			return true;
		}
		return t >= 0.0f && t <= 1.0f && u >= 0.0f && u <= 1.0f;
	}

	/// <summary>
	/// Clamps a screen point to the screen rectangle.
	/// </summary>
	public static Vector2 ClampToScreen( this Vector2 screenPoint )
	{
		return new Vector2( Mathf.Clamp( screenPoint.x, 0.0f, Screen.width ), Mathf.Clamp( screenPoint.y, 0.0f, Screen.height ) );
	}

	#endregion

	#region Actor overlaps

	/// <summary>
	/// An actor whose collision circle is touched when moving along a path.
	/// </summary>
	public class ControllerOverlapData
	{
		public ActorController ctrl;
		/// <summary>
		/// Distance from the path start to the path point closest to the actor.
		/// </summary>
		public float distance;
		/// <summary>
		/// Path point (XZ plane, at the path start height) closest to the actor.
		/// </summary>
		public Vector3 closestPoint;
		/// <summary>
		/// How far the two collision circles overlap at that point.
		/// </summary>
		public float penetration;
	}

	private static bool IsLiveActor( ActorController other, ActorController self )
	{
		return other != null && other != self && other.isAlive && other.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Every other live actor whose collision circle overlaps ctrl's circle swept from "from" to
	/// "to" (in the XZ plane), nearest to "from" first.
	/// </summary>
	public static List<ControllerOverlapData> GetControllerOverlaps( Vector3 from, Vector3 to, ActorController ctrl )
	{
		List<ControllerOverlapData> overlaps = new List<ControllerOverlapData>();
		float radius = ( ctrl != null ) ? ctrl.GetCollisionRadius() : 0.0f;
		Vector2 start = from.To2D();
		Vector2 end = to.To2D();

		for ( int i = 0; i < controllers.Count; i++ )
		{
			ActorController other = controllers[i];
			if ( !IsLiveActor( other, ctrl ) )
			{
				continue;
			}

			Vector2 otherPos = other.transform.position.To2D();
			Vector2 closest = ClosestPointToVec( start, end, otherPos );
			float combinedRadii = radius + other.GetCollisionRadius();
			float separation = ( closest - otherPos ).magnitude;
			if ( separation < combinedRadii )
			{
				ControllerOverlapData data = new ControllerOverlapData();
				data.ctrl = other;
				data.distance = ( closest - start ).magnitude;
				data.closestPoint = closest.To3D( from.y );
				data.penetration = combinedRadii - separation;
				overlaps.Add( data );
			}
		}

		overlaps.Sort( ( a, b ) => a.distance.CompareTo( b.distance ) );
		return overlaps;
	}

	/// <summary>
	/// Clamps a move of ctrl from curPos to newPos against the scene (through CombatCollision)
	/// and, with checkActors, pushes the end point out of any actor it would stand inside.
	/// Returns true when the move needed no change; clampedPos is where the move may end.
	/// </summary>
	public static bool ClampMoveVector( Vector3 curPos, Vector3 newPos, ActorController ctrl, out Vector3 clampedPos, bool checkActors = true )
	{
		clampedPos = newPos;
		if ( ctrl == null )
		{
			return true;
		}

		if ( CombatCollision.InstanceExists )
		{
			clampedPos = CombatCollision.Instance.ClampActorMoveVector( ctrl, curPos, newPos, checkActors, false, true );
			clampedPos.y = newPos.y;
		}

		if ( checkActors )
		{
			float radius = ctrl.GetCollisionRadius();
			Vector2 pos = clampedPos.To2D();
			for ( int i = 0; i < controllers.Count; i++ )
			{
				ActorController other = controllers[i];
				if ( !IsLiveActor( other, ctrl ) )
				{
					continue;
				}

				Vector2 otherPos = other.transform.position.To2D();
				float minDistance = radius + other.GetCollisionRadius();
				Vector2 delta = pos - otherPos;
				float distance = delta.magnitude;
				if ( distance < minDistance )
				{
					// Standing exactly on the other actor has no push direction, so the actor's
					// right is used.
					Vector2 direction = ( distance > Epsilon ) ? delta / distance : ctrl.transform.right.To2D().normalized;
					if ( direction.sqrMagnitude < Epsilon )
					{
						direction = Vector2.right;
					}
					pos = otherPos + direction * minDistance;
				}
			}
			clampedPos = pos.To3D( clampedPos.y );
		}

		return ( clampedPos.To2D() - newPos.To2D() ).sqrMagnitude < Epsilon;
	}

	#endregion

	#region Saves

	/// <summary>
	/// Loads a save written with a meta file. Files whose meta version is above lastOldKeyVersion
	/// were encrypted with key shifted by the device id (SyberioUtils.CircularShiftLeft); older
	/// ones with key itself. The loaded object is handed to versionDelegate, which may reject it.
	/// On failure default(T) is returned and ex is set.
	/// </summary>
	public static T LoadObjectFromFileWithMetaFileSupportingOldEncryption<T>( string path, out Exception ex, byte[] key, byte[] deviceIdBytes, Version lastOldKeyVersion, SyberioUtils.ObjectVersionDelegate<T> versionDelegate )
	{
		SyberioUtils.IOMeta meta;
		T loaded = SyberioUtils.LoadObjectFromFileWithMetaFile<T>( path, out ex, out meta,
			delegate( SyberioUtils.IOMeta m )
			{
				bool newKey = lastOldKeyVersion == null || m.Version > lastOldKeyVersion;
				return newKey ? SyberioUtils.CircularShiftLeft( key, deviceIdBytes ) : key;
			},
			PaddingMode.PKCS7 );

		if ( ex != null )
		{
			return default( T );
		}

		if ( versionDelegate != null && !versionDelegate( meta.Version, loaded ) )
		{
			ex = new InvalidOperationException( "Loaded data version " + meta.Version + " of " + path + " was rejected." );
			return default( T );
		}
		return loaded;
	}

	#endregion

	#region Feedback

	/// <summary>
	/// Recipient of feedback mails; empty leaves the recipient for the player to fill in.
	/// </summary>
	public static string FeedbackEmailAddress = string.Empty;

	/// <summary>
	/// Opens a new mail in the device's mail program with the game version and device details
	/// filled in.
	/// </summary>
	public static void SendFeedbackEmail()
	{
		string version = SyberioGame.InstanceExists ? SyberioGame.Instance.GameVersion : string.Empty;
		string subject = "Feedback" + ( string.IsNullOrEmpty( version ) ? string.Empty : " (v" + version + ")" );
		string body = "\n\n----\n"
			+ "Version: " + version + "\n"
			+ "Device: " + SystemInfo.deviceModel + "\n"
			+ "OS: " + SystemInfo.operatingSystem + "\n"
			+ "Id: " + SyberioUtils.DeviceId + "\n";

		string url = "mailto:" + FeedbackEmailAddress
			+ "?subject=" + Uri.EscapeDataString( subject )
			+ "&body=" + Uri.EscapeDataString( body );
		Application.OpenURL( url );
	}

	#endregion
}
