using ZalroNo.Section.DomainObjects.StressStrainProfiles;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Pairs an <see cref="UltimateStrainPlane"/> with an
/// <see cref="UltimateConcreteLaw"/> to resolve a concrete profile under
/// the plane's pivot.
/// </summary>
public sealed class UltimateAnalysisContext(
                UltimateStrainPlane plane,
                UltimateConcreteLaw law)
{
        /// <summary>
        /// Plane and law are fixed at construction, so every ConcreteLaw call resolves against the
        /// same pivot and law.
        /// </summary>
        public UltimateStrainPlane Plane { get; } = plane;

        public UltimateConcreteLaw Law { get; } = law;

        /// <summary>The single resolution call sites share.</summary>
        public StressStrainProfile ConcreteLaw(StressStrainProfile ultimate) =>
                Law.For(Plane.Pivot, ultimate);
}
