/*
 * Models an editable, possibly incomplete choice of support material as a closed set of nested
 * records, each with a display label. ToMaterial turns a draft into a PrecastSupportMaterial, or
 * null while required values are still missing. Of builds the matching draft from a finished
 * material, so the two convert both ways.
 */
using System;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public abstract record SupportDraft
{
    /// <summary>
    /// The private constructor lets only the records nested here derive from this type.
    /// </summary>
    private SupportDraft()
    {
    }

    public sealed record Concrete(ConcreteGrade? Grade, SupportReinforcement? Reinforcement, SupportCasting? Casting) : SupportDraft
    {
        public override String Label => "Concrete";

        internal override PrecastSupportMaterial? ToMaterial()
        {
            ConcreteGrade? grade = this.Grade;
            SupportReinforcement? reinf = this.Reinforcement;
            SupportCasting? casting = this.Casting;
            // All three parts must be set; if any is null, the draft yields null.
            if (grade is not null && reinf is SupportReinforcement r && casting is SupportCasting c)
                return new PrecastSupportMaterial.Concrete(grade, r, c);
            return null;
        }
    }

    public sealed record Steel : SupportDraft
    {
        public override String Label => "Steel";

        internal override PrecastSupportMaterial? ToMaterial() => new PrecastSupportMaterial.Steel();
    }

    public sealed record Brickwork(Double? Strength_MPa) : SupportDraft
    {
        public override String Label => "Brickwork";

        internal override PrecastSupportMaterial? ToMaterial()
        {
            Double? strength = this.Strength_MPa;
            // A missing strength yields null, while any given value is passed on as is.
            return strength is null ? null : new PrecastSupportMaterial.Brickwork(strength.Value);
        }
    }

    public sealed record NotStated : SupportDraft
    {
        public override String Label => "Not stated";

        /// <summary>
        /// This case and Steel always yield a material.
        /// </summary>
        internal override PrecastSupportMaterial ToMaterial() => new PrecastSupportMaterial.NotStated();
    }

    public abstract String Label { get; }

    internal abstract PrecastSupportMaterial? ToMaterial();

    /// <summary>
    /// The switch has no fallback arm, so a null or unlisted material throws a
    /// SwitchExpressionException.
    /// </summary>
    public static SupportDraft Of(PrecastSupportMaterial material)
        => material switch
        {
            PrecastSupportMaterial.NotStated => new NotStated(),
            PrecastSupportMaterial.Concrete c => new Concrete(c.Grade, c.Reinforcement, c.Casting),
            PrecastSupportMaterial.Steel => new Steel(),
            PrecastSupportMaterial.Brickwork b => new Brickwork(b.DesignCompressiveStrength_MPa),
        };
}
