using ZalroNo.Section.NumericExtensions;
using System.Numerics;
using UnitsNet;

namespace ZalroNo.Section.Analysis
{
	/// <summary>
	/// Represents the section forces and moments at a point in the section.
	/// </summary>
	public record struct SectionForces(Force N, Torque M_x, Torque M_y)
		: IAdditionOperators<SectionForces, SectionForces, SectionForces>, IAdditiveIdentity<SectionForces, SectionForces>
	{
		/// <summary>
		/// Zero forces and moments.
		/// </summary>
		public static readonly SectionForces Zero = new SectionForces(UnitsNet.Force.Zero, UnitsNet.Torque.Zero, UnitsNet.Torque.Zero);

		/// <inheritdoc/>
		public static SectionForces AdditiveIdentity => Zero;

		/// <inheritdoc/>
		public static SectionForces operator +(SectionForces a, SectionForces b)
			=> new SectionForces(a.N + b.N, a.M_x + b.M_x, a.M_y + b.M_y);

		/// <summary>
		/// Creates SectionForces from a point force with position relative to a centroid.
		/// </summary>
		/// <param name="force">The point force.</param>
		/// <param name="x_Meters">X position of the point in meters.</param>
		/// <param name="y_Meters">Y position of the point in meters.</param>
		/// <param name="centroidX_Meters">X position of reference point (e.g., global centroid).</param>
		/// <param name="centroidY_Meters">Y position of reference point (e.g., global centroid).</param>
		/// <returns>SectionForces containing N = force, M_x = F*Δy, M_y = F*Δx where Δx = X - centroidX, Δy = Y - centroidY.</returns>
		public static SectionForces FromPointForce(Force force, double x_Meters, double y_Meters, double centroidX_Meters, double centroidY_Meters)
		{
			// Each moment uses the offset along the other axis: M_x uses Δy and M_y uses Δx. For
			// example, 10 kN at (0.3, 0.5) m about a centroid at (0.1, 0.2) m gives M_x = 3000 N·m
			// and M_y = 2000 N·m.
			return new SectionForces(
				force,
				(force.Newtons * (y_Meters - centroidY_Meters)).NewtonMeters(),
				(force.Newtons * (x_Meters - centroidX_Meters)).NewtonMeters()
			);
		}
	}

	/// <summary>
	/// Internal helper struct for accumulating section forces in base units (N and N·m).
	/// Used during integration to avoid UnitsNet conversion on every cell.
	/// </summary>
	internal struct SectionForceSumsInBaseUnits
	{
		/// <summary>
		/// These are running sums in newtons and newton-metres, and a default instance is an empty
		/// sum that reads as zero forces.
		/// </summary>
		private double _n;
		private double _mx;
		private double _my;

		/// <summary>
		/// Adds a point force contribution (relative to section centroid).
		/// </summary>
		/// <param name="force_Newtons">Force in Newtons.</param>
		/// <param name="x_Meters">X position of the point in meters.</param>
		/// <param name="y_Meters">Y position of the point in meters.</param>
		/// <param name="centroidX_Meters">X position of section centroid.</param>
		/// <param name="centroidY_Meters">Y position of section centroid.</param>
		public void AddPointForce(double force_Newtons, double x_Meters, double y_Meters, double centroidX_Meters, double centroidY_Meters)
		{
			// This uses the same arm pairing as SectionForces.FromPointForce. It mutates a struct,
			// so calling it on a copy leaves the original sum unchanged.
			_n += force_Newtons;
			_mx += force_Newtons * (y_Meters - centroidY_Meters);
			_my += force_Newtons * (x_Meters - centroidX_Meters);
		}

		/// <summary>
		/// Gets the accumulated forces converted to UnitsNet SectionForces.
		/// </summary>
		public readonly SectionForces Forces => new SectionForces(
			Force.FromNewtons(_n),
			Torque.FromNewtonMeters(_mx),
			Torque.FromNewtonMeters(_my));
	}
}
