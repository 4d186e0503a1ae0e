namespace ZalroNo.Section.Member;

/// <summary>
/// Heat curing — the racked steam that warms a precast unit for its gain of strength before
/// striking — stated for the flat sections only (hea29905, sec06439). Steam is the supplier's
/// own manufacturing decision that Clause 11.3.7.2 brackets but never requires, and the decision
/// is taken in design rather than read off the drawing, so PCMakr does not infer its absence from
/// a drawing that says nothing: the typical data hand and design data sheets state it expressly
/// either way.
///
/// The temperature <i>rise</i> is what the cambers take. Clause 11.3.7.2 calls heat curing a rise
/// in the concrete temperature, and the camber difference over the curing — the prestressed
/// lifting camber less the cambers transfer left in it — is camber produced by a temperature
/// change, so (Gilbert &amp; Ranzi section 9.4.1.6 Eq 9.23, the minus single curvature drop rendered
/// by <see cref="Derivations.HeatCuring.ReleaseCamberRatio"/>) it scales with the change itself, not
/// with its absolute level: kelvin are a difference of temperatures, so the conversion between
/// degrees Celsius and kelvin vanishes from the arithmetic and no reference temperature is wanted.
/// </summary>
public abstract record HeatCuring
{
    /// <summary>
    /// The private constructor means only the nested records can derive from this one. NotStated
    /// and Rise are therefore every case a switch must handle.
    /// </summary>
    private HeatCuring()
    {
    }

    /// <summary>
    /// The supplier stated that it does not heat cure; the camber-difference rules of Clause
    /// 11.3.7.2 then bind without heat-cure allowances.
    /// </summary>
    public sealed record NotStated : HeatCuring;

    /// <summary>
    /// Heat curing is stated; the member restrains the camber at transfer by the
    /// release camber ratio over the stated rise.
    /// </summary>
    public sealed record Rise : HeatCuring
    {
        public Rise(double kelvin)
        {
            // Comparisons with NaN are false, so the negated test rejects NaN as well as zero and
            // negative values. IsFinite rejects infinities. A unit with no rise is NotStated, not
            // Rise(0).
            if (!(kelvin > 0) || !double.IsFinite(kelvin))
            {
                throw new ArgumentOutOfRangeException(nameof(kelvin), kelvin,
                    "A heat-curing temperature rise is a finite number of kelvin above zero.");
            }

            Kelvin = kelvin;
        }

        public double Kelvin { get; }
    }
}
