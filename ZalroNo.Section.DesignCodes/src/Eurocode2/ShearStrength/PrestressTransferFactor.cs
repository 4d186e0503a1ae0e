using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The transfer factor <c>αₗ</c> of EN 1992-1-1 §6.2.2(2): the share of the full
/// prestress <c>Pₘ₀</c> that acts where the prestress has travelled a distance <c>lₓ</c>
/// from the start of its bond. Its value is <c>min(lₓ / l_pt, 1,0)</c>.
/// <para>
/// Where several strands are bonded, each at its own length, the share is taken from the
/// strands already bonded there and weighted by each strand's own force; see
/// <see cref="Weighted"/>.
/// </para>
/// </summary>
public static class PrestressTransferFactor
{
    /// <summary>
    /// The transfer factor <c>αₗ</c>, or <c>αₗ = 1,0</c> assumed if no position is supplied.
    /// </summary>
    /// <param name="position">The pretensioning and the distance from a member end, if known.</param>
    /// <param name="eurocodeRef">The Eurocode reference of the check the share feeds.</param>
    public static Expr AlphaL(PretensionedTransferPosition? position, string eurocodeRef = "EC2 6.2.2(2)")
    {
        // With no position the transfer cannot be checked, so the full prestress is assumed.
        // AlphaLValue returns the same 1,0 for null, and the two must agree.
        if (position is null)
        {
            return Expr.Var("α_l", 1)
                   with
                   {
                       Label = "share of prestress transferred",
                       Annotation = "Assumed fully transferred "
                                    + $"($\\alpha_l=1.0$): no distance from the member end given, so transfer within "
                                    + $"$l_{{\\mathrm{{pt2}}}}$ is unchecked ({eurocodeRef})."
                   };
        }

        // Only the member-end distance is passed on. Layers bonded from a face read their own
        // bonded lengths in BondedLength instead.
        return AlphaL(Expr.Var("l_x", position.DistanceFromMemberEnd, LengthUnit.Millimeter)
                      with {Label = "distance from member end"},
                      position.Layers,
                      eurocodeRef);
    }

    /// <summary>
    /// The value of the transfer factor <c>αₗ</c>, computed as <see cref="AlphaL(PretensionedTransferPosition?, string)"/>
    /// does, or <c>1,0</c> if no position is supplied.
    /// </summary>
    /// <param name="position">The pretensioning and the distance from a member end, if known.</param>
    internal static double AlphaLValue(PretensionedTransferPosition? position)
    {
        // Must give the value that the printed formula of AlphaL gives. Each branch below mirrors
        // one of its branches, in the same order.
        if (position is null)
        {
            return 1.0;
        }

        // Lengths are all taken in millimetres. Only their ratios are used, so any single shared
        // unit would give the same result.
        double l_x = position.DistanceFromMemberEnd.Millimeters;
        ImmutableArray<StrandLayerTransfer> layers = position.Layers;
        // Needs at least one layer. layers[0] is read without a check, and an empty array throws.
        double anchored = layers[0].UpperTransmissionLength.Value.Millimeters;

        bool uniform = true;
        for (int i = 0; i < layers.Length; i++)
        {
            // Lengths are compared exactly, as in AlphaL. A difference in the last digit sends the
            // layers on to the weighted branch.
            if (layers[i].Start is TransferStart.MemberEnd && layers[i].UpperTransmissionLength.Value.Millimeters == anchored)
            {
                continue;
            }

            uniform = false;
            break;
        }

        if (uniform)
        {
            // Example: l_x = 300 mm and l_pt = 600 mm give 0,5. From l_x = 600 mm on, the share
            // stays at 1,0.
            return Math.Min(l_x / anchored, 1.0);
        }

        // Reached only by a layer that does not start at the member end, since a single member-end
        // layer always passes the uniform check.
        if (layers.Length == 1)
        {
            // A bonded face reads its own bonded length. Any other start reads l_x.
            double? bonded = layers[0].Start is TransferStart.BondedFace { BondedLength: var bl } ? bl.Millimeters : null;

            return Math.Min((bonded ?? l_x) / anchored, 1.0);
        }

        double numerator = 0.0, denominator = 0.0;

        for (int i = 0; i < layers.Length; i++)
        {
            StrandLayerTransfer layer = layers[i];
            double? bonded = layer.Start is TransferStart.BondedFace { BondedLength: var bl } ? bl.Millimeters : null;
            // Each share is capped before weighting, so a layer past its transmission length adds
            // its force once and never more.
            double share = Math.Min((bonded ?? l_x) / layer.UpperTransmissionLength.Value.Millimeters, 1.0);
            double force = layer.Force.Kilonewtons;

            // Example: shares 1,0 and 0,5 with forces 400 kN and 600 kN give (400 + 300) / 1000 =
            // 0,7.
            numerator += share * force;
            denominator += force;
        }

        return numerator / denominator;
    }

    /// <summary>
    /// The transfer factor <c>αₗ</c> for a position given by its own symbol.
    /// </summary>
    /// <param name="l_x">The distance of the section from the start of the transmission length.</param>
    /// <param name="layers">The layers of the pretensioning, with their own anchored lengths and forces.</param>
    /// <param name="eurocodeRef">The Eurocode reference of the check the share feeds.</param>
    public static StepExpr AlphaL(Expr l_x, ImmutableArray<StrandLayerTransfer> layers, string eurocodeRef)
    {
        // Every layer bonds from the member end at the same transmission length: the share is
        // that of this transmission length.
        if (layers.All(l => l.Start is TransferStart.MemberEnd
                          && l.UpperTransmissionLength.Value.Millimeters == layers[0].UpperTransmissionLength.Value.Millimeters))
        {
            // All layers share one transmission length here, so the first layer stands for them
            // all and no weighting is printed.
            return Share("α_l", l_x, layers[0].UpperTransmissionLength, eurocodeRef);
        }

        // A single bond, whichever end it starts at, has the share the EC2
        // transfer-length relation gives its length — the factor of the tendon itself.
        if (layers.Length == 1)
        {
            // Checked after the uniform case, so this layer does not start at the member end with
            // a shared length. A single layer needs no force weighting.
            return Share("α_l", BondedLength(l_x, layers[0].Start, layer: 0), layers[0].UpperTransmissionLength, eurocodeRef);
        }

        string symbol = "α_l";
        var terms = new List<(StepExpr Alpha, Force Force)>();

        // Each layer reads its own bonded length against its own transmission length.
        terms.AddRange(layers
                          .Select((layer, i) => (Share($"α_l,{i + 1}",
                                                      BondedLength(l_x, layer.Start, i),
                                                      layer.UpperTransmissionLength,
                                                      eurocodeRef),
                                                 layer.Force)));

        // Terms are numbered from 1, so α_l,i here and P_i in Weighted refer to the same layer.
        return Weighted(symbol, terms, eurocodeRef);
    }

    /// <summary>
    /// The distance over which the prestress of <paramref name="layer"/> has bonded: <c>lₓ</c>
    /// where the bond starts at the member end, otherwise the layer's own bonded length.
    /// </summary>
    /// <param name="l_x">The distance of the section from the member end.</param>
    /// <param name="start">Where the layer's bond starts.</param>
    /// <param name="layer">The layer, for a distinct symbol each.</param>
    private static Expr BondedLength(Expr l_x, TransferStart start, int layer) => start switch
    {
        TransferStart.MemberEnd => l_x,
        TransferStart.BondedFace { BondedLength: var x0 }
            => Expr.Var(SymbolDef.Natural("l_x").Indexed(layer + 1),
                        x0,
                        LengthUnit.Millimeter)
               with
               {
                   Label = "distance from start of bond",
                   Explanation = "Bonded length of these strands, measured from where their bond starts."
               }
    };

    /// <summary>
    /// The share of the full prestress of a section after some of it has bonded: each
    /// layer's share — the share the EC2 transfer-length relation gives its own bonded
    /// length — weighted by the force of that layer. A single term is returned unchanged;
    /// where several layers bond at the same length the weighted share is that share.
    /// </summary>
    /// <param name="symbol">The symbol of the share.</param>
    /// <param name="layers">Per group: how far that group's prestress has arrived, and the
    /// force it contributes.</param>
    /// <param name="eurocodeRef">The Eurocode reference of the check.</param>
    public static StepExpr Weighted(
        [NaturalNotation]
        string symbol,
        IReadOnlyList<(StepExpr Alpha, Force Force)> layers,
        string eurocodeRef)
        => Weighted(SymbolDef.Natural(symbol), layers, eurocodeRef);

    /// <summary>The weighted share, as above, under a symbol built too.</summary>
    public static StepExpr Weighted(
        SymbolDef symbol,
        IReadOnlyList<(StepExpr Alpha, Force Force)> layers,
        string eurocodeRef)
    {
        // A single term keeps its own symbol, and the symbol argument is not applied. With no
        // terms at all, weighted[0] below throws.
        if (layers.Count == 1)
        {
            return layers[0].Alpha;
        }

        var weighted = layers.Select((layer, i) => (layer.Alpha,
                                                    P: Expr.Var($"P_{i + 1}", layer.Force, ForceUnit.Kilonewton)
                                                       with {Label = "prestressing force of the layer"}))
                             .ToList();

        // Seeded with the first product, so the printed sum starts with α·P of the first layer and
        // carries no zero term.
        Expr weightedSum = weighted.Skip(1).Aggregate(weighted[0].Alpha * weighted[0].P,
                                                      (sum, w) => sum + (w.Alpha * w.P));

        // The cast fixes the accumulator type as Expr, so each sum can be assigned back.
        Expr forces = weighted.Skip(1).Aggregate((Expr)weighted[0].P, (sum, w) => sum + w.P);

        // Force units cancel between numerator and denominator, which leaves a dimensionless
        // share.
        return Expr.Step(symbol,
                         weightedSum / forces,
                         "Share of the prestress transferred at this section, weighted by each layer's force",
                         UnitConversion.Dimensionless)
               with
               {
                   EurocodeRef = eurocodeRef
               };
    }

    /// <summary>
    /// A share of the full prestress: the distance travelled along the transmission length,
    /// capped at <c>1,0</c> (§6.2.2(2)). Its <paramref name="l_x"/> and <paramref name="l_pt"/>
    /// arrive as the expressions the measurements are recorded under, so the formula prints
    /// the symbol and the number.
    /// </summary>
    /// <param name="symbol">The symbol of the share.</param>
    /// <param name="l_x">The distance of the section from the start of the transmission length.</param>
    /// <param name="l_pt">The transmission length the bond counts towards.</param>
    /// <param name="eurocodeRef">The Eurocode reference of the check.</param>
    public static StepExpr Share([NaturalNotation] string symbol, Expr l_x, CalcValue<Length> l_pt, string eurocodeRef)
        => Share(SymbolDef.Natural(symbol), l_x, l_pt, eurocodeRef);

    /// <summary>A share of the full prestress, as above, under a symbol built too.</summary>
    /// <param name="symbol">The symbol of the share.</param>
    /// <param name="l_x">The distance of the section from the start of the transmission length.</param>
    /// <param name="l_pt">The transmission length the bond counts towards.</param>
    /// <param name="eurocodeRef">The Eurocode reference of the check.</param>
    public static StepExpr Share(SymbolDef symbol, Expr l_x, CalcValue<Length> l_pt, string eurocodeRef)
        => Expr.Step(symbol,
                     Expr.Min(l_x / l_pt.Expr, 1.0),
                     "Share of the prestress transferred at this section",
                     UnitConversion.Dimensionless)
           with
           {
               EurocodeRef = eurocodeRef
           };
}
