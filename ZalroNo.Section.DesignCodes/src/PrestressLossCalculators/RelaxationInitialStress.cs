using System.Runtime.CompilerServices;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

/// <summary>
/// The prestress force a relaxation loss is computed from — its value and the
/// natural-form symbol the relaxation equation displays (isc-002.7).
/// </summary>
public abstract record RelaxationInitialStress
{
    /// <summary>
    /// Private, so only the nested records can derive and the stress is always one of the two
    /// tendon cases.
    /// </summary>
    private RelaxationInitialStress(Pressure value, [NaturalNotation] string symbol)
    {
        Value  = value;
        // The symbol is kept in natural form so the relaxation equation shows σ_p0 or σ_pm0 as
        // written.
        Symbol = SymbolDef.Natural(symbol);
    }

    public Pressure  Value  { get; }
    public SymbolDef Symbol { get; }

    /// <summary>
    /// Tensioning-state stress for a pre-tensioned tendon, post-transfer stress for a
    /// post-tensioned tendon.
    /// </summary>
    public static RelaxationInitialStress For(
        ElasticShorteningMethod method, Pressure sigmaP0, Pressure sigmaPm0) => method switch
    {
        ElasticShorteningMethod.Pretensioned   => new AtTensioning(sigmaP0),
        ElasticShorteningMethod.PostTensioned => new AfterTransfer(sigmaPm0),
        _ => throw new SwitchExpressionException(method)
    };

    public sealed record AtTensioning(Pressure SigmaP0) : RelaxationInitialStress(SigmaP0, "σ_p0");

    public sealed record AfterTransfer(Pressure SigmaPm0 ) : RelaxationInitialStress(SigmaPm0, "σ_pm0");
}
