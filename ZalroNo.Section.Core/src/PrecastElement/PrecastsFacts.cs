using System;
using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Method for establishing a structural member's maximum <see cref="Tr34Limits{TUnit}.PermissibleCrackOpening"/> as regulated in Section 4.11.3 in <i>The Concrete Society's Technical Report 34 (4ᵗʰ edition)</i>.
/// </summary>
[JsonDerivedType(typeof(FromTheAnnex), "fromTheAnnex")]
[JsonDerivedType(typeof(Stated), "stated")]
public abstract record PrecastMaxCrackWidth
{
    /// <summary>
    /// A private constructor means only the nested records can derive, so the set of kinds stays
    /// closed and matches the JsonDerivedType list above.
    /// </summary>
    private PrecastMaxCrackWidth()
    {
    }

    /// <summary>
    /// Take the structural <see cref="Length"/>, in <see cref="LengthUnit.Meter"/>, integer part as a multiple of 
    /// <strong>150</strong>, except the maximum permissible crack width cannot be <u>less</u> than <strong>0.1 mm</strong>.
    /// </summary>
    public sealed record FromTheAnnex : PrecastMaxCrackWidth;

    /// <summary>
    /// State the maximum permissible crack width.
    /// </summary>
    /// <param name="width_mm">
    /// The stated/pre-specified width of the internal structural member's crack, in [mm]. 
    /// </param>
    public sealed record Stated : PrecastMaxCrackWidth
    {
        private readonly double _width_mm;

        /// <summary>
        /// Create a new maximum limit of a internal structural member's crack.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// When the stated or pre-specified nominal is not a number greater than 0.
        /// </exception>
        public Stated(double width_mm)
        {
            // IsFinite is needed because NaN <= 0 is false, so NaN would otherwise pass; positive
            // infinity is rejected here too.
            if (!double.IsFinite(width_mm) || width_mm <= 0D) 
                throw new ArgumentOutOfRangeException(nameof(width_mm), width_mm, "A max crack width above 0 mm.");
            // Assigned only after validation, so a Stated instance always holds a finite width
            // above 0 mm.
            _width_mm = width_mm;
        }

        /// <inheritdoc cref="Stated(double)"/>
        public double Width_mm => _width_mm;
    }
}

/// <inheritdoc cref="IFinalBearings"/> 
public sealed record PrecastFinalBearings
{
    private readonly PrecastBearing _left;
    private readonly PrecastBearing _right;
    
    /// <inheritdoc cref="IFinalBearings.Left"/>
    public required PrecastBearing Left

    {
        get => _left;
        // Init-only, so an instance never changes after creation; With returns a copy through a
        // with-expression instead.
        init => _left = value;
    }

    /// <inheritdoc cref="IFinalBearings.Right"/>
    public required PrecastBearing Right

    {
        get => _right;
        init => _right = value;
    }

    /// <summary>
    /// Sweep all bearings.
    /// </summary>
    /// <param name="end">
    /// The bearing's end to seek.
    /// </param>
    public PrecastBearing At(BearingEnd end) => end switch {
        BearingEnd.Left => Left,
        BearingEnd.Right => Right
    };

    /// <summary>
    /// Alter a bearing.
    /// </summary>
    /// <param name="end">
    /// The bearing's <see cref="BearingEnd"/> to target.
    /// </param>
    /// <param name="bearing">
    /// The <see cref="PrecastBearing"/> to add.
    /// </param>
    public PrecastFinalBearings With(BearingEnd end, PrecastBearing bearing) => end switch
    {
        BearingEnd.Left => this with { Left = bearing },
        BearingEnd.Right => this with { Right = bearing },
        _ => throw new ArgumentOutOfRangeException(nameof(end), end, null)
    };

    /// <summary>
    /// Take the supertype.
    /// </summary>
    public FinalBearings ToFinalBearings()
        => new(Left.ToBearingSupport(),
            Right.ToBearingSupport(),
            Left.Fill.ToCoreFill(),
            Right.Fill.ToCoreFill());

    /// <summary>
    /// The defaults as per <see cref="IFinalBearings.NotStated"/> values.
    /// </summary>
    public static PrecastFinalBearings NotStated { get; } = new()
    {
        Left = PrecastBearing.NotStated,
        Right = PrecastBearing.NotStated
    };

    /// <inheritdoc />
    public PrecastFinalBearings()
    {
    }
}

/// <inheritdoc />
public sealed record PrecastBearing
{
    private readonly PrecastSupportMaterial _material;
    private readonly PrecastBedding _bedding;
    private readonly PrecastCoreFill _fill;

    /// <inheritdoc cref="IBearing.Material"/>
    public required PrecastSupportMaterial Material

    {
        get => _material;
        // Init-only together with required, so every bearing states its material, bedding and fill
        // at creation and keeps them.
        init => _material = value;
    }

    /// <inheritdoc cref="IBearing.Bedding"/>
    public required PrecastBedding Bedding

    {
        get => _bedding;
        init => _bedding = value;
    }

    /// <inheritdoc cref="IBearing.Fill"/>
    public required PrecastCoreFill Fill

    {
        get => _fill;
        init => _fill = value;
    }

    /// <summary>
    /// Take the supertype.
    /// </summary>
    public BearingSupport ToBearingSupport() => Material.ToBearingSupport(Bedding);

    /// <summary>
    /// The defaults as per <see cref="IBearing.NotStated"/> values.
    /// </summary>
    public static PrecastBearing NotStated { get; } = new()
    {
        Material = new PrecastSupportMaterial.NotStated(),
        Bedding = new PrecastBedding.NotStated(),
        Fill = new PrecastCoreFill.None()
    };

    /// <inheritdoc />
    public PrecastBearing()
    {
    }
}

/// <inheritdoc />
[JsonDerivedType(typeof(None), "none")]
[JsonDerivedType(typeof(Filled), "filled")]
public abstract record PrecastCoreFill
{
    /// <summary>
    /// A private constructor keeps the derived kinds to the nested None and Filled, the same two
    /// the JsonDerivedType attributes map for serialization.
    /// </summary>
    private PrecastCoreFill()
    {
    }

    /// <inheritdoc />
    public abstract CoreFill ToCoreFill();

    /// <summary>
    /// The individual <strong>not</strong>-filled <see cref="PrecastElement"/>.
    /// </summary>
    public sealed record None : PrecastCoreFill
    {
        /// <inheritdoc />
        public override CoreFill ToCoreFill()
            => new CoreFill.None();
    }

    /// <summary>
    /// The individual filled core, filled as per the <see cref="Tr34.StrengthProperties"/>.
    /// </summary>
    /// <param name="cores">
    /// The filled core. 
    /// <remarks>
    /// This value must be in the range 1-4.
    /// </remarks>
    /// </param>
    /// <param name="length_m">
    /// The length of the filling. Must be in [m], greater than 0 and finite.
    /// </param>
    /// <param name="grade">
    /// The queried <see cref="ConcreteGrade"/>.
    /// </param>
    public sealed record Filled : PrecastCoreFill
    {
        private readonly int _cores;
        private readonly double _length_m;
        private readonly ConcreteGrade _grade;

        /// <inheritdoc />
        public Filled(int cores, double length_m, ConcreteGrade grade)
        {
            // The result is discarded; the call runs whatever checks CoreFill.Filled applies to
            // these values before any field is set. ToCoreFill later builds the same object from
            // the same stored values, so it cannot then fail on checks this constructor already
            // passed.
            _ = new CoreFill.Filled(cores, Length.FromMeters(length_m), grade);
            // Stored as given; ToCoreFill rebuilds the CoreFill.Filled from these three values on
            // each call.
            _cores = cores;
            _length_m = length_m;
            _grade = grade;
        }

        /// <summary>
        /// The individual filled core, filled as per the <see cref="Tr34.StrengthProperties"/>.
        /// <remarks>
        /// This value must be in the range 1-4.
        /// </remarks>
        /// </summary>
        public int Cores => _cores;

        /// <inheritdoc cref="Filled(int,double,ZalroNo.Section.DomainObjects.Materials.ConcreteGrade)"/>
        public double Length_m => _length_m;

        /// <summary>
        /// The queried <see cref="ConcreteGrade"/>.
        /// </summary>
        public ConcreteGrade Grade => _grade;

        /// <inheritdoc />
        public override CoreFill ToCoreFill()
            => new CoreFill.Filled(Cores, Length.FromMeters(Length_m), Grade);
    }
}
