using ZalroNo.Section.Member;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Where the prefabricated element's self-weight comes from.
/// </summary>
public abstract record SelfWeightOrigin
{
    /// <summary>
    /// The private constructor means only the three nested records can derive, so Match always
    /// reaches exactly one of its three branches.
    /// </summary>
    private SelfWeightOrigin() { }

    /// <summary>The published self-weight per square metre, with the jointed one where it is given.</summary>
    public sealed record Printed(
        PublishedPerSquareMetre? Figure,
        double OverWidth_mm,
        PublishedPerSquareMetre? Jointed) : SelfWeightOrigin
    {
        /// <summary>
        /// Each case calls only its own delegate and ignores the other two.
        /// </summary>
        public override TResult Match<TResult>(
            Func<Printed, TResult> printed,
            Func<Typed, TResult> typed,
            Func<FromArea, TResult> fromArea) => printed(this);

        /// <summary>
        /// The published self-weight over the element's width, with the joint grout where a jointed
        /// figure is given.
        /// </summary>
        public override MemberSelfWeight OnTheMember
        {
            get
            {
                // Without a printed figure the member works the weight out from its section area.
                if (Figure is null)
                    return new MemberSelfWeight.FromArea();
                double perMetre = PerMetre(Figure);
                // Without a jointed figure the grout is marked NotPrinted rather than given as
                // zero. The cast gives both branches one type.
                var jointGrout = Jointed is null
                    ? (JointGrout)new JointGrout.NotPrinted()
                    : new JointGrout.Grouted(PerMetre(Jointed));
                return new MemberSelfWeight.Published(perMetre, jointGrout);
            }
        }

        /// <summary>
        /// A per-square-metre figure times the width in metres gives a load per metre run. For
        /// example, 3.5 kN/m² over 1200 mm gives 4.2 kN/m. A mass figure goes through WeightOfMass
        /// after the same scaling.
        /// </summary>
        private double PerMetre(PublishedPerSquareMetre figure) => figure.Match(
            mass => MemberSelfWeight.WeightOfMass(mass.PerSquareMetre_kg * OverWidth_mm * 0.001),
            weight => weight.PerSquareMetre_kN * OverWidth_mm * 0.001);
    }

    /// <summary>The direct downward uniform load, per metre of the element's length.</summary>
    public sealed record Typed(double Downward_kNPerM) : SelfWeightOrigin
    {
        public override TResult Match<TResult>(
            Func<Printed, TResult> printed,
            Func<Typed, TResult> typed,
            Func<FromArea, TResult> fromArea) => typed(this);

        /// <summary>
        /// The entered load passes straight through with no width scaling.
        /// </summary>
        public override MemberSelfWeight OnTheMember => new MemberSelfWeight.Typed(Downward_kNPerM);
    }

    /// <summary>The self-weight computed from the member's cross-section area.</summary>
    public sealed record FromArea : SelfWeightOrigin
    {
        public override TResult Match<TResult>(
            Func<Printed, TResult> printed,
            Func<Typed, TResult> typed,
            Func<FromArea, TResult> fromArea) => fromArea(this);

        /// <summary>
        /// No value is held here, because the member works the weight out from its own section
        /// area.
        /// </summary>
        public override MemberSelfWeight OnTheMember => new MemberSelfWeight.FromArea();
    }

    /// <summary>Dispatches on the choice.</summary>
    public abstract TResult Match<TResult>(
        Func<Printed, TResult> printed,
        Func<Typed, TResult> typed,
        Func<FromArea, TResult> fromArea);

    /// <summary>The section-design input this choice produces.</summary>
    public abstract MemberSelfWeight OnTheMember { get; }
}
