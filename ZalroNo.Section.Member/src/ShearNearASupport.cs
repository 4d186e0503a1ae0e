namespace ZalroNo.Section.Member;

using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using System.Collections.Immutable;

/// <summary>
/// Closed set of ways to place the shear reading, so a switch over TakenAtD and
/// ReadHereForAPointLoad covers every case.
/// </summary>
public abstract record ShearNearASupport
{
    /// <summary>
    /// Private so that only the nested records can derive from this type.
    /// </summary>
    private ShearNearASupport()
    {
    }
    
    public sealed record TakenAtD : ShearNearASupport
    {
        public double Face_m { get; init; }
        /// <summary>The effective depth, measured perpendicular to the longitudinal axis in meters.</summary>
        /// <remarks>
        ///  <para>
        ///   EN1992-1-1:2004 Section 6.2.1 (7) states
        ///   "as an alternative, the value of ` V_Ed,red ` may be determined at a distance
        ///   ` x = d ` from the face of the support."
        ///  </para>
        /// </remarks>
        public double D_m { get; init; }
        /// <summary>
        /// Sets the sign in At_m: true steps d rightward into the span from the face, false steps
        /// leftward. Example: face 0.30 m and d 0.45 m give 0.75 m when true; a right face at 6.00
        /// m gives 5.55 m when false.
        /// </summary>
        public bool FromTheLeft { get; init; }
        public ImmutableArray<DesignAction> Actions { get; init; }
        public TakenAtD(double Face_m, double D_m, bool FromTheLeft, ImmutableArray<DesignAction> Actions)
        {
            this.Face_m = Face_m;
            this.D_m = D_m;
            this.FromTheLeft = FromTheLeft;
            this.Actions = Actions;
        }

        /// <summary>Distance from the left edge of the span as `m`</summary>
        public double At_m => FromTheLeft
            ? Face_m + D_m
            : Face_m - D_m;
        /// <summary>Deconstructs the object into its constituent parts.</summary>
        public void Deconstruct(out double Face_m, out double D_m, out bool FromTheLeft, out ImmutableArray<DesignAction> Actions)
        {
            Face_m = this.Face_m;
            D_m = this.D_m;
            FromTheLeft = this.FromTheLeft;
            Actions = this.Actions;
        }
    }
    public sealed record ReadHereForAPointLoad : ShearNearASupport
    {
        /// <summary>Distance from the left edge of the span as `m`</summary>
        public double PointLoad_m { get; init; }
        public ReadHereForAPointLoad(double PointLoad_m) => this.PointLoad_m = PointLoad_m;

        public void Deconstruct(out double PointLoad_m)
        {
            PointLoad_m = this.PointLoad_m;
        }
    }
}
