// Stand-in for the Unity engine: GeometryUtility (view frustum planes and box tests).
namespace UnityEngine
{
	public sealed class GeometryUtility
	{
		// Planes in the order left, right, bottom, top, near, far; normals point into the frustum.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
		}

		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
		{
			Matrix4x4 m = worldToProjectionMatrix;
			Vector4 r0 = m.GetRow(0);
			Vector4 r1 = m.GetRow(1);
			Vector4 r2 = m.GetRow(2);
			Vector4 r3 = m.GetRow(3);
			Plane[] planes = new Plane[6];
			planes[0] = FromCoefficients(r3 + r0);
			planes[1] = FromCoefficients(r3 - r0);
			planes[2] = FromCoefficients(r3 + r1);
			planes[3] = FromCoefficients(r3 - r1);
			planes[4] = FromCoefficients(r3 + r2);
			planes[5] = FromCoefficients(r3 - r2);
			return planes;
		}

		static Plane FromCoefficients(Vector4 c)
		{
			Vector3 n = new Vector3(c.x, c.y, c.z);
			float len = n.magnitude;
			Plane p = new Plane();
			if (len > 1e-12f)
			{
				p.normal = n / len;
				p.distance = c.w / len;
			}
			return p;
		}

		// False only when the box lies wholly behind one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			if (planes == null)
			{
				return true;
			}
			Vector3 min = bounds.min;
			Vector3 max = bounds.max;
			foreach (Plane p in planes)
			{
				Vector3 n = p.normal;
				Vector3 far = new Vector3(n.x >= 0f ? max.x : min.x, n.y >= 0f ? max.y : min.y, n.z >= 0f ? max.z : min.z);
				if (p.GetDistanceToPoint(far) < 0f)
				{
					return false;
				}
			}
			return true;
		}
	}
}
