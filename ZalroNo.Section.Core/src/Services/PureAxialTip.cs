/*
 * Turns an engine pure-axial resistance into a tip record with forces in kN and kNm, plus a state
 * that records how the tip's strain was reached. FromEngine chooses that state. A zero-moment
 * result re-reads the ultimate strain profile at its neutral-axis depth at angle zero. A fully
 * plastic result becomes a plateau. Replay maps the state to a replay key for the same snapshot at
 * angle zero.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Axial;

namespace ZalroNo.Section.Core.Services;

public abstract record AxialTipState
{
    /// <summary>
    /// The private constructor means only the nested records can derive from this type, so the
    /// switch in Replay covers every case.
    /// </summary>
    private AxialTipState()
    {
    }

    public sealed record AtDepth(
        UnitsNet.Length DepthNA,
        double          ConcreteStrainAtExtremeFibre,
        double?         SteelStrainAtExtremeBar) : AxialTipState;

    public sealed record CompressionPlateau(double ConcreteUltimateStrain) : AxialTipState;

    public sealed record TensionPlateau : AxialTipState
    {
        public static readonly TensionPlateau Instance = new();
    }

    public static AxialTipState Read(EnvelopeStrainProfileReader profiles, UnitsNet.Length depthNA)
    {
        // The steel strain is the smallest strain among the bars, or null when the section has no
        // bars. For example, strains of -0.002 and 0.010 give -0.002.
        var strainState = profiles.Section.GetUltimateStrainState(depthNA, UnitsNet.Angle.Zero);
        return new AtDepth(
            depthNA,
            strainState.ExtremeFibreStrain,
            strainState.Reinforcement.Count != 0
                ? strainState.Reinforcement.Min(r => r.Strain)
                : null);
    }
}

public sealed record PureAxialTip(
    AxialSense                      Sense,
    double                          N_kN,
    double                          Mx_kNm,
    double                          My_kNm,
    double?                         FullyPlasticN_kN,
    SectionSnapshotId               Snapshot,
    AxialTipState                   State
)
{
    public EnvelopeReplayKey Replay => State switch
    {
        AxialTipState.AtDepth d           => new EnvelopeReplayKey(Snapshot, UnitsNet.Angle.Zero, d.DepthNA),
        AxialTipState.CompressionPlateau => EnvelopeReplayKey.CompressionPlateau(Snapshot, UnitsNet.Angle.Zero),
        AxialTipState.TensionPlateau     => EnvelopeReplayKey.TensionPlateau(Snapshot, UnitsNet.Angle.Zero)
    };

    /// <summary>
    /// The zero-moment case fixes Mx at 0 and keeps the fully plastic axial force alongside. The
    /// plastic case leaves FullyPlasticN_kN null, and any sense except Compression gives
    /// TensionPlateau.
    /// </summary>
    public static PureAxialTip FromEngine(AxialSense sense, PureAxialResistance resistance, EnvelopeStrainProfileReader profiles) =>
        resistance switch
        {
            PureAxialResistance.AtZeroMoment c =>
                new PureAxialTip(
                    sense,
                    c.N_Rd.Kilonewtons,
                    0.0,
                    c.AccompanyingMy.KilonewtonMeters,
                    c.FullyPlastic.N_Rd.Kilonewtons,
                    profiles.Snapshot,
                    AxialTipState.Read(profiles, c.DepthNA)),

            PureAxialResistance.AtFullyPlasticLimit f =>
                new PureAxialTip(
                    sense,
                    f.FullyPlastic.N_Rd.Kilonewtons,
                    f.FullyPlastic.AccompanyingMx.KilonewtonMeters,
                    f.FullyPlastic.AccompanyingMy.KilonewtonMeters,
                    FullyPlasticN_kN: null,
                    profiles.Snapshot,
                    sense != AxialSense.Compression
                        ? AxialTipState.TensionPlateau.Instance
                        : new AxialTipState.CompressionPlateau(profiles.Section.ConcreteUltimateStrain))
        };
}
