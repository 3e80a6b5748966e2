// A stand-in for the host CAD program's geometry: points, vectors and planes that only hold their
// coordinates. It is not the host program.
namespace Autodesk.AdvanceSteel.Geometry
{
	public class Point3d
	{
		public double x, y, z;
	}

	public class Vector3d
	{
		public double x, y, z;
	}

	public class Plane
	{
		public Point3d Origin { get; }

		public Vector3d Normal { get; }

		public Plane(Point3d origin, Vector3d normal)
		{
			Origin = origin;
			Normal = normal;
		}
	}
}
