namespace ZalroNo.Section.Core.PrecastElement;

using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;
using System;
using System.Globalization;
using System.Text.Json.Serialization;

/// 
/// Describes what one group of loads is, for the purposes of automatic load
/// combinations.
/// 
[JsonDerivedType(typeof(Permanent), "permanent")]
[JsonDerivedType(typeof(Imposed), "imposed")]
[JsonDerivedType(typeof(Snow), "snow")]
[JsonDerivedType(typeof(Wind), "wind")]
[JsonDerivedType(typeof(Construction), "construction")]
[JsonDerivedType(typeof(Custom), "custom")]
public abstract record PrecastLoadCategory
{
    /// <summary>
    /// The only constructor is private, so only the nested records can derive from this one. That
    /// keeps the categories to the six registered above as JSON type discriminators.
    /// </summary>
    private PrecastLoadCategory()
    {
    }

    /// The code action metadata EN 1990 needs to weight this group
    /// when there is no explicit combination.
    public abstract LoadAction ToAction();

    /// The stages a group of this category is dormant and then
    /// live across.
    /// 
    /// [JsonIgnore]: the window is derivable from the category, so
    /// it is not the record's truth and is not stored.
    /// 
    [JsonIgnore]
    public abstract StageWindow NewWindow { get; }

    // Only the construction and custom categories carry their own
    // ψ factors, and each must lie in [0, 1].
    private static void RefusePsi(double psi0, double psi1, double psi2)
    {
        // Factors are checked in order ψ₀, ψ₁, ψ₂, and only the first bad one is reported.
        foreach (var (value, name) in new[]
        {
            (psi0, "ψ₀"), (psi1, "ψ₁"), (psi2, "ψ₂"),
        })
        {
            // Written as a negated pattern so that NaN, which fails both comparisons, is refused
            // too. Both ends are allowed: 0 and 1 pass, while -0.1 or 1.5 throw.
            if (!(value is >= 0.0 and <= 1.0))
            {
                // Invariant culture keeps the number's format fixed whatever the thread culture,
                // e.g. "1.5" rather than "1,5".
                throw new ArgumentException(
                    string.Create(CultureInfo.InvariantCulture, $"{name} must be between 0 and 1, not {value}."));
            }
        }
    }

    /// 
    /// A permanent load group — self-weight.
    /// 
    public sealed record Permanent : PrecastLoadCategory
    {
        public override LoadAction ToAction() => new LoadAction.Permanent();

        [JsonIgnore]
        public override StageWindow NewWindow =>
            StageWindow.StartingIn(Stage.FinalShort);
    }

    /// 
    /// An imposed load group, in one of EN 1991-1-1's
    /// categories. The category is what the annex A.1 ψ factors
    /// key on — two imposed groups of different categories get
    /// different ψ₀/ψ₁/ψ₂.
    /// 
    public sealed record Imposed(ImposedCategory Occupancy) : PrecastLoadCategory
    {
        public override LoadAction ToAction() => new LoadAction.Imposed(Occupancy);

        [JsonIgnore]
        public override StageWindow NewWindow =>
            StageWindow.StartingIn(Stage.FinalShort);
    }

    /// A snow load group, keyed on the EN 1991-1-3 snow zone.
    public sealed record Snow(SnowClass Zone) : PrecastLoadCategory
    {
        public override LoadAction ToAction() => new LoadAction.Snow(Zone);

        [JsonIgnore]
        public override StageWindow NewWindow =>
            StageWindow.StartingIn(Stage.FinalShort);
    }

    /// 
    /// A wind load group.
    /// 
    public sealed record Wind : PrecastLoadCategory
    {
        public override LoadAction ToAction() => new LoadAction.Wind();

        [JsonIgnore]
        public override StageWindow NewWindow =>
            StageWindow.StartingIn(Stage.FinalShort);
    }

    /// 
    /// Temporary actions during execution, EN 1990 §6.4.3.2. The ψ
    /// factors are the element's to name. Live only during the
    /// execution stage. Refuses a ψ outside [0, 1].
    /// 
    public sealed record Construction : PrecastLoadCategory
    {
        public Construction(double psi0, double psi1, double psi2)
        {
            // The check runs before any property is set, so a Construction with a ψ outside [0, 1]
            // never exists.
            RefusePsi(psi0, psi1, psi2);
            Psi0 = psi0;
            Psi1 = psi1;
            Psi2 = psi2;
        }

        public double Psi0 { get; }

        public double Psi1 { get; }

        public double Psi2 { get; }

        /// <summary>
        /// This produces the same action as Custom. The two categories differ only in their stage
        /// window.
        /// </summary>
        public override LoadAction ToAction() => new LoadAction.Custom(Psi0, Psi1, Psi2);

        [JsonIgnore]
        public override StageWindow NewWindow =>
            new(Stage.Erection, Stage.Erection);
    }

    /// 
    /// A one-off category whose ψ factors the element carries. For
    /// a load that is in none of the named categories, and is not
    /// construction either. Refuses a ψ outside [0, 1].
    /// 
    public sealed record Custom : PrecastLoadCategory
    {
        public Custom(double psi0, double psi1, double psi2)
        {
            RefusePsi(psi0, psi1, psi2);
            Psi0 = psi0;
            Psi1 = psi1;
            Psi2 = psi2;
        }

        public double Psi0 { get; }

        public double Psi1 { get; }

        public double Psi2 { get; }

        public override LoadAction ToAction() => new LoadAction.Custom(Psi0, Psi1, Psi2);

        [JsonIgnore]
        public override StageWindow NewWindow =>
            StageWindow.StartingIn(Stage.FinalShort);
    }
}
