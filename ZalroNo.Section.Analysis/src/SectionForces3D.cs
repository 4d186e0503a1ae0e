using ZalroNo.Section.NumericExtensions;
using System;
using System.Numerics;
using UnitsNet;

namespace ZalroNo.Section.Analysis
{
	/// <summary>
	/// Internal 3D section forces for complete shear design.
	/// Includes both shear forces (V_y, V_z) and torsion (M_x).
	/// </summary>
	public record struct SectionForces3D(
		Force N, Force V_y, Force V_z,
		Torque M_x, Torque M_y, Torque M_z) :
		IAdditionOperators<SectionForces3D, SectionForces3D, SectionForces3D>,
		ISubtractionOperators<SectionForces3D, SectionForces3D, SectionForces3D>,
		IMultiplyOperators<SectionForces3D, double, SectionForces3D>,
		IAdditiveIdentity<SectionForces3D, SectionForces3D>
	{
		/// <summary>
		/// Zero forces and moments.
		/// </summary>
		public static readonly SectionForces3D Zero = new(
			UnitsNet.Force.Zero, UnitsNet.Force.Zero, UnitsNet.Force.Zero,
			UnitsNet.Torque.Zero, UnitsNet.Torque.Zero, UnitsNet.Torque.Zero);

		/// <inheritdoc/>
		public static SectionForces3D AdditiveIdentity => Zero;

		/// <inheritdoc/>
		public static SectionForces3D operator +(SectionForces3D a, SectionForces3D b)
			=> new(a.N + b.N, a.V_y + b.V_y, a.V_z + b.V_z,
				   a.M_x + b.M_x, a.M_y + b.M_y, a.M_z + b.M_z);

		/// <inheritdoc/>
		public static SectionForces3D operator -(SectionForces3D a, SectionForces3D b)
			=> new(a.N - b.N, a.V_y - b.V_y, a.V_z - b.V_z,
				   a.M_x - b.M_x, a.M_y - b.M_y, a.M_z - b.M_z);

		/// <inheritdoc/>
		public static SectionForces3D operator *(SectionForces3D forces, double factor)
			=> new(forces.N * factor, forces.V_y * factor, forces.V_z * factor,
				   forces.M_x * factor, forces.M_y * factor, forces.M_z * factor);

		/// <inheritdoc/>
		public static SectionForces3D operator *(double factor, SectionForces3D forces)
			=> forces * factor;

		/// <summary>
		/// Converts to a 2D SectionForces (N, M_x, M_y).
		/// For bending, M_major (= M_z) becomes M_x,
		/// and M_minor (= M_y) becomes M_y for 2D integration.
		/// </summary>
		public SectionForces To2D() => new SectionForces(N, M_z, M_y);

		/// <summary>Resultant shear: √(Vy² + Vz²).</summary>
		public Force ShearResultant => Math.Sqrt(V_y.Newtons * V_y.Newtons + V_z.Newtons * V_z.Newtons).Newtons();

		/// <summary>Resultant bending moment: √(My² + Mz²).</summary>
		public Torque BendingResultant => Math.Sqrt(M_y.NewtonMeters * M_y.NewtonMeters + M_z.NewtonMeters * M_z.NewtonMeters).NewtonMeters();

		/// <summary>True if torsion exceeds tolerance (>1e-10 N·m).</summary>
		public bool HasTorsion => Math.Abs(M_x.NewtonMeters) > 1e-10;

		/// <summary>True if biaxial bending (both My and Mz non-zero beyond tolerance).</summary>
		public bool IsBiaxialBending => Math.Abs(M_y.NewtonMeters) > 1e-10 && Math.Abs(M_z.NewtonMeters) > 1e-10;

		/// <summary>Axial force only.</summary>
		public static SectionForces3D Axial(Force N) => new(N, Force.Zero, Force.Zero, Torque.Zero, Torque.Zero, Torque.Zero);

		/// <summary>Bending about major axis only.</summary>
		public static SectionForces3D BendingMajor(Torque M_z) => new(Force.Zero, Force.Zero, Force.Zero, Torque.Zero, Torque.Zero, M_z);

		/// <summary>Bending about minor axis only.</summary>
		public static SectionForces3D BendingMinor(Torque M_y) => new(Force.Zero, Force.Zero, Force.Zero, Torque.Zero, M_y, Torque.Zero);

		/// <summary>Torsion only.</summary>
		public static SectionForces3D Torsion(Torque M_x) => new(Force.Zero, Force.Zero, Force.Zero, M_x, Torque.Zero, Torque.Zero);
	}

	/// <summary>
	/// Extensions for 3D section force transformations.
	/// </summary>
	public static class SectionForces3DExtensions
	{
		/// <summary>
		/// Rotates forces about the X-axis (transverse section rotation).
		/// </summary>
		/// <param name="forces">Original forces.</param>
		/// <param name="theta">Rotation angle about X-axis.</param>
		/// <returns>Rotated forces.</returns>
		public static SectionForces3D RotateAboutX(this SectionForces3D forces, Angle theta)
		{
			// Both pairs turn with the same cos and sin, so shear (V_y, V_z) and bending (M_y,
			// M_z) stay in one axis frame. theta is read in radians whatever unit it was created
			// in.
			double c = Math.Cos(theta.Radians);
			// Floating-point cos and sin are not exact at right angles: cos(90°) is about 6e-17,
			// so a component expected to vanish comes out tiny rather than exactly zero.
			double s = Math.Sin(theta.Radians);

			// N and the torsion M_x lie along the rotation axis and pass through unchanged. Each
			// pair turns as a 2D vector, so ShearResultant and BendingResultant keep their values
			// up to rounding. For example, theta = 90° maps (V_y, V_z) = (3, 4) kN to (4, −3) kN.
			return new SectionForces3D(
				forces.N,
				forces.V_y * c + forces.V_z * s,
				-forces.V_y * s + forces.V_z * c,
				forces.M_x,
				forces.M_y * c + forces.M_z * s,
				-forces.M_y * s + forces.M_z * c
			);
		}
	}
}
