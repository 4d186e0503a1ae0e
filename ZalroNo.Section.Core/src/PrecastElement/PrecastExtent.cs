using ZalroNo.Section.Member;
using UnitsNet;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Where along a member's span a <see cref="PrecastElement"/> goes.
/// <see cref="FullLength"/> covers the entire span; <see cref="Between"/> covers an
/// arbitrary sub-range.
/// </summary>
[System.Text.Json.Serialization.JsonDerivedType(typeof(FullLength), typeDiscriminator: "fullLength")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(Between), typeDiscriminator: "between")]
public abstract record PrecastExtent {
    /// <summary>
    /// Private so only the nested records can derive, which keeps the two JSON discriminators above
    /// exhaustive.
    /// </summary>
    private PrecastExtent() { }

    public sealed record FullLength : PrecastExtent {
        public override Extent ToExtent() => new Extent.FullLength();
    }
    public sealed record Between : PrecastExtent {
        public double Start_m { get; }
        public double End_m { get; }
        public Between(double start_m, double end_m) {
            // Built only to run its range check, so an invalid range fails here rather than later
            // in ToExtent.
            _ = new Extent.Between(start_m, end_m);  // validates the range
            Start_m = start_m;
            End_m = end_m;
        }

        public override Extent ToExtent() => new Extent.Between(Start_m, End_m);
    }

    /// <summary>Bridge to the <see cref="Extent"/> hierarchy.</summary>
    public abstract Extent ToExtent();
}
