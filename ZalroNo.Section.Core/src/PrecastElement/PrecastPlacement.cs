using ZalroNo.Section.Member;
using UnitsNet;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Where across a member's face a <see cref="PrecastElement"/> sits.
/// Reuses the <see cref="Footprint"/> hierarchy so the same set of placement
/// vocabularies applies as for cast-in-place infill: full-width or strip.
/// </summary>
[System.Text.Json.Serialization.JsonDerivedType(typeof(FullWidth), typeDiscriminator: "fullWidth")]
[System.Text.Json.Serialization.JsonDerivedType(typeof(Strip), typeDiscriminator: "strip")]
public abstract record PrecastPlacement {
    /// <summary>
    /// Private so only the nested records can derive, keeping the JSON discriminators exhaustive.
    /// </summary>
    private PrecastPlacement() { }

    public sealed record FullWidth : PrecastPlacement {
        public override Footprint ToFootprint() => new Footprint.FullWidth();
    }
    public sealed record Strip : PrecastPlacement {
        public double Offset_m { get; }
        public double Width_m { get; }
        public Strip(double offset_m, double width_m) {
            // Built only to run its checks, so a bad offset or width fails at construction rather
            // than in ToStrip.
            _ = new Footprint.Strip(offset_m, width_m);  // validates offset and width
            Offset_m = offset_m;
            Width_m = width_m;
        }

        public override Footprint ToFootprint() => ToStrip();

        /// <summary>
        /// Gives callers that need the strip's own type a result without a cast from Footprint.
        /// </summary>
        public Footprint.Strip ToStrip() => new Footprint.Strip(Offset_m, Width_m);
    }

    /// <summary>Bridge to the <see cref="Footprint"/> hierarchy.</summary>
    public abstract Footprint ToFootprint();
}
