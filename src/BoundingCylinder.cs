/*
 * A vertical cylinder bound kept relative to an owner's transform: it tests whether a point is
 * inside in the owner's local space and gives a world-space bounding sphere for coarse tests.
 * m_max, the corner distance sqrt(r² + h²), is recomputed exactly by the constructor and Set,
 * while the Radius and Height setters only ever let it grow.
 */
using System.Linq;
using Microsoft.Xna.Framework;

namespace ProjectB
{
	public struct BoundingCylinder
	{
		public BoundingCylinder(Vector3 offset, float height, float radius)
		{
			m_offset = offset;
			m_height = height;
			m_radius = radius;
			// m_max is the distance to the top rim; GetSphere uses it as the sphere radius, so
			// the sphere covers the cylinder.
			m_max = (float)System.Math.Sqrt(m_radius * m_radius + m_height * m_height);
		}


		public void Set(Vector3 offset, float height, float radius)
		{
			m_offset = offset;
			m_height = height;
			m_radius = radius;
			m_max = (float)System.Math.Sqrt(m_radius * m_radius + m_height * m_height);
		}


		/// <summary>
		/// Moves the offset into world space and scales m_max by the largest of the three scale
		/// axes, so a non-uniform scale still gives a covering sphere; e.g. scale (1, 3, 2) with
		/// m_max 5 gives radius 15.
		/// </summary>
		public void GetSphere(Spatial boundSpatial, out BoundingSphere sphere)
		{
			Vector3 center = Vector3.Transform(m_offset, boundSpatial.World.Matrix);
			float scale = boundSpatial.Scale.X;

			if (scale < boundSpatial.Scale.Y)
			{
				scale = boundSpatial.Scale.Y;
			}

			if (scale < boundSpatial.Scale.Z)
			{
				scale = boundSpatial.Scale.Z;
			}

			float radius = m_max * scale;

			sphere = new BoundingSphere()
			{
				Center = center,
				Radius = radius
			};
		}


		public bool PointInBounds(Matrix boundMatrix, Vector3 point)
		{
			// The point is brought into local space by inverting the matrix; both tests are
			// strict, so points exactly on the top or side count as outside, and X/Y are compared
			// squared to skip a square root.
			Vector3 pointA = Vector3.Transform(point, Matrix.Invert(boundMatrix));
			pointA -= m_offset;
			if (pointA.Z < m_height)
			{
				float sqr = pointA.X * pointA.X;
				sqr += pointA.Y * pointA.Y;
				if (sqr < (m_radius * m_radius))
				{
					return true;
				}
			}
			return false;
		}


		#region PROPERTIES

		public float Radius
		{
			get { return m_radius; }
			set
			{
				m_radius = value;
				float max = (float)System.Math.Sqrt(m_radius * m_radius + m_height * m_height);
				// m_max never shrinks here, so after reducing the radius or height the sphere from
				// GetSphere keeps its earlier larger size until Set is called.
				if (max > m_max)
				{
					m_max = max;
				}
			}
		}


		public float Height
		{
			get { return m_height; }
			set
			{
				m_height = value;
				float max = (float)System.Math.Sqrt(m_radius * m_radius + m_height * m_height);
				if (max > m_max)
				{
					m_max = max;
				}
			}
		}


		public Vector3 Offset
		{
			get { return m_offset; }
			set { m_offset = value; }
		}

		#endregion

		#region privates
		private Vector3 m_offset;//from owning Spatials position
		private float m_height;
		private float m_radius;
		private float m_max;
		#endregion
	}
}
