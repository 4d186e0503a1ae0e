using ZalroNo.DesignCodes.Eurocode2.Materials;

namespace ZalroNo.Section.Member;

/// <summary>
/// Where the creep and shrinkage of a member come from: typed, or worked out from its inputs.
/// </summary>
public abstract record CreepShrinkageInput
{
    /// <summary>
    /// Only the nested records can call this, so an input is always one of the two kinds below.
    /// </summary>
    private CreepShrinkageInput()
    {
    }

    /// <summary>
    /// <c>φ</c> and <c>ε<sub>cs</sub></c> beside one another, per stage, taken verbatim.
    /// </summary>
    /// <param name="Values">The pair at each stage.</param>
    public sealed record TypedEveryStage(PerStage<TypedAgeing> Values) : CreepShrinkageInput
    {
        /// <summary>
        /// The pairs for the final stage before and after the deck is cast, where given.
        /// </summary>
        public TypedToppingAgeing? Topping { get; init; }
    }

    /// <summary>Creep and shrinkage worked out from the stage inputs.</summary>
    public sealed record FromInputs : CreepShrinkageInput
    {
        public FromInputs(
            PerStage<double?> relativeHumidityFraction,
            CementClass? cementClass,
            PerStage<TypedOverride> typed)
        {
            foreach (var stage in Stages.InOrder)
            {
                // A missing humidity is skipped. A given one must lie in (0, 1], so 0.65 passes
                // and 65 fails. The negated test also refuses NaN.
                if (relativeHumidityFraction[stage] is { } value && !(value > 0 && value <= 1))
                    throw new ArgumentException(
                        $"{Stages.Name(stage)}'s relative humidity lies above 0 % and at most 100 %; got {value * 100} %.");
            }

            RelativeHumidityFraction = relativeHumidityFraction;
            CementClass = cementClass;
            Typed = typed;
        }

        /// <summary>
        /// Relative humidity per stage — a fraction, not per cent.
        /// </summary>
        public PerStage<double?> RelativeHumidityFraction { get; }

        /// <summary>The cement class, where given.</summary>
        public CementClass? CementClass { get; }

        /// <summary>A stage the engineer held a number for, in place of the calculation.</summary>
        public PerStage<TypedOverride> Typed { get; }
    }
}

/// <summary>
/// The creep coefficient and shrinkage for the final stage, before and after the deck is cast.
/// </summary>
/// <param name="FinalShort">The pair over the part of the final stage before the deck is cast.</param>
/// <param name="FinalLong">The pair once the member has stood through the whole of the final stage.</param>
public sealed record TypedToppingAgeing(TypedAgeing FinalShort, TypedAgeing FinalLong);

/// <summary>
/// A typed creep coefficient or shrinkage that replaces the calculated one, where given.
/// </summary>
public sealed record TypedOverride
{
    public TypedOverride(double? phi, double? epsCs_permille)
    {
        // Only the half that is given is checked, and a null half leaves that quantity to the
        // calculation.
        if (phi is { } creep)
            TypedAgeing.RefuseCreep(creep);
        if (epsCs_permille is { } shrinkage)
            TypedAgeing.RefuseShrinkage(shrinkage);
        Phi = phi;
        EpsCs_permille = epsCs_permille;
    }

    /// <summary>The typed creep coefficient, if any.</summary>
    public double? Phi { get; }

    /// <summary>The typed shrinkage in per mille, if any.</summary>
    public double? EpsCs_permille { get; }

    /// <summary>Nothing held — the stage is taken as the calculation has it.</summary>
    public static TypedOverride None { get; } = new(null, null);
}

/// <summary>
/// A creep coefficient and a shrinkage standing together.
/// </summary>
public sealed record TypedAgeing
{
    public TypedAgeing(double phi, double epsCs_permille)
    {
        // Both checks run before anything is stored, so no TypedAgeing holds a refused value.
        RefuseCreep(phi);
        RefuseShrinkage(epsCs_permille);
        Phi = phi;
        EpsCs_permille = epsCs_permille;
    }

    /// <summary>The creep coefficient.</summary>
    public double Phi { get; }

    /// <summary>
    /// The shrinkage strain <c>ε<sub>cs</sub></c> in per mille, zero or negative.
    /// </summary>
    public double EpsCs_permille { get; }

    internal static void RefuseCreep(double phi)
    {
        // The negation makes NaN fail too, and IsFinite then refuses positive infinity. Zero creep
        // is accepted.
        if (!(phi >= 0) || !double.IsFinite(phi))
            throw new ArgumentException($"A creep coefficient φ is zero or above; got {phi}.");
    }

    internal static void RefuseShrinkage(double epsCs_permille)
    {
        // This accepts -0.3 ‰ and 0 but refuses 0.1 ‰. NaN fails the negated test and negative
        // infinity fails IsFinite.
        if (!(epsCs_permille <= 0) || !double.IsFinite(epsCs_permille))
            throw new ArgumentException(
                $"Shrinkage shortens the concrete, so ε_cs is zero or negative; got {epsCs_permille} ‰.");
    }
}
