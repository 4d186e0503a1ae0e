namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;
using UnitsNet.Units;

/// <summary>
/// Builds a <see cref="SectionBond"/> for any position.  The position lives on the lengths as an
/// expression rather than a number, and the section is rebuilt by scaling the tendons' totals by
/// each layer's transmitted share.
/// </summary>
public sealed class SectionBondBuilder
{
   private static readonly string Clause = ClauseCitation.Reference("8.10.2.2(3)");

   private readonly PrestressingSteelGrade _grade;
   private readonly StrandStage _transfer;
   private readonly StrandStage _final;

   /// <summary>Which layer each tendon is drawn from, so its force can be scaled by the same factor as its row.</summary>
   private readonly ImmutableDictionary<Guid, int> _layerOf;

   /// <summary>The lowest effective prestress among each layer's tendons, which bounds that layer's anchorage cap.</summary>
   private readonly ImmutableArray<CalcValue<Pressure>> _capStress;

   public SectionBondBuilder(
      ImmutableArray<StrandLayer> layers,
      PrestressingSteelGrade grade,
      StrandStage transfer,
      StrandStage final,
      ImmutableDictionary<Guid, CalcValue<Pressure>> sigmaPmInfinityPerLevel)
   {
      Layers = layers;
      _grade = grade;
      _transfer = transfer;
      _final = final;
      // ToImmutableDictionary throws if one tendon id appears in two layers, so each tendon
      // belongs to exactly one layer and is scaled by that layer's share.
      _layerOf = layers.SelectMany((layer, i) => layer.TendonIds.Select(id => KeyValuePair.Create(id, i))).ToImmutableDictionary();
      // Every tendon of every layer must have an entry in sigmaPmInfinityPerLevel, or the indexer
      // throws. The cap for a layer uses its weakest tendon's effective prestress.
      _capStress = layers
         .Select(layer => layer.TendonIds.Select(id => sigmaPmInfinityPerLevel[id]).MinBy(s => s.Value))
         .ToArray()
         .ToImmutableArray();
   }

   public ImmutableArray<StrandLayer> Layers { get; }

   /// <summary>The section's bond at a distance, with every layer's bonded length taken the same.</summary>
   public BondReading AtDistance(Length l_x, CancellationToken ct) =>
      At(new(Layers.Select(_ => l_x).ToArray().ToImmutableArray()), ct);

   /// <summary>The section's bond, with each layer anchored over its own length.</summary>
   public BondReading At(BondedLengths lengths, CancellationToken ct)
   {
      // With no layers, this returns before the length count is checked, so any lengths are
      // accepted. CapsAt checks the count first instead.
      if (Layers.IsEmpty) return BondReading.FullyBonded;

      if (lengths.PerLayer.Length != Layers.Length)
         throw new ArgumentException($"{lengths.PerLayer.Length} bonded lengths for {Layers.Length} strand layers.", nameof(lengths));

      // The symbols are built once and shared by the bond and the anchorage, so both results refer
      // to the same l_x.
      ImmutableArray<Expr> l_x = LengthSymbols(lengths);
      SectionBond bond = BondAt(lengths, l_x, ct);
      return new(bond, AnchorageAt(lengths, l_x, bond, ct));
   }

   /// <summary>One symbol when every layer is anchored over the same length, a formula in its number otherwise.</summary>
   private static ImmutableArray<Expr> LengthSymbols(BondedLengths lengths)
   {
      if (lengths.AreUniform)
      {
         // When all lengths are equal, a single unindexed l_x taken from the first layer stands
         // for every layer. For example, three layers at 400 mm give one l_x = 400 mm repeated
         // three times.
         var l_x = Expr.Var("l_x", lengths.PerLayer[0], LengthUnit.Millimeter) with { Label = "bonded length to the section" };
         return lengths.PerLayer.Select(_ => (Expr)l_x).ToArray().ToImmutableArray();
      }

      // Otherwise the symbols are indexed from 1: l_x,1, l_x,2 and so on.
      return lengths.PerLayer
         .Select((l, i) => (Expr)(Expr.Var(SymbolDef.Natural("l_x").Indexed(i + 1), l, LengthUnit.Millimeter) with { Label = "bonded length to the section" }))
         .ToArray().ToImmutableArray();
   }

   /// <summary>The section's bond at a position, with each layer's transmission belonging to that layer alone.</summary>
   private SectionBond BondAt(BondedLengths lengths, ImmutableArray<Expr> l_x, CancellationToken ct)
   {
      // The shares at the upper transmission length are worked out first. If every layer already
      // reaches 1 there, the section is fully bonded and the lower-bound shares are never
      // computed.
      ImmutableArray<StepExpr> fullShares = Shares(SymbolDef.Natural("α_l,pt2"), l_x, t => t.Upper);

      if (AllBonded(fullShares)) return new SectionBond.FullyBonded();

      ImmutableArray<StepExpr> partialShares = Shares(SymbolDef.Natural("α_l,pt1"), l_x, t => t.Lower);

      return new SectionBond.Within(
         lengths,
         BondedAtShares(SymbolDef.Natural("α_l,pt1"), partialShares, ct),
         BondedAtShares(SymbolDef.Natural("α_l,pt2"), fullShares, ct),
         AllBonded(partialShares) ? _transfer.Section : _transfer.Restrand(Scaled(_transfer, partialShares), ct));
   }

   /// <summary>Whether any strand's stress at the position is capped by its anchorage.</summary>
   private StrandAnchorage AnchorageAt(BondedLengths lengths, ImmutableArray<Expr> l_x, SectionBond bond, CancellationToken ct)
   {
      // The upper shares already held by a partial bond are reused. Only a fully bonded section
      // has them worked out again.
      ImmutableArray<StepExpr> shares = bond is SectionBond.Within within
         ? within.Upper.Shares
         : Shares(SymbolDef.Natural("α_l,pt2"), l_x, t => t.Upper);
      ImmutableArray<StepExpr> caps = Caps(l_x, shares);

      // Every final level's id must be in some layer, or _layerOf throws. The stress is scaled by
      // the layer's share, and the cap is passed in megapascals.
      Dictionary<Guid, SteelStrand> strands = _final.StressPerLevel.ToDictionary(kv => kv.Key, kv =>
         EC2PrestressingSteel.CreateAnchored(_grade, kv.Value * shares[_layerOf[kv.Key]].Evaluate(), Pressure.FromMegapascals(caps[_layerOf[kv.Key]].Evaluate())));

      // This counts as developed only if no strand ended up with an anchorage-capped profile.
      if (strands.Values.All(s => s.StressStrainProfile is not AnchorageCappedStrandProfile))
         return new StrandAnchorage.Developed();

      return new StrandAnchorage.Capped(lengths, caps, _final.Restrand(id => strands[id], ct));
   }

   /// <summary>The anchorage cap of each layer at a single length everywhere.</summary>
   public ImmutableArray<StepExpr> CapsAt(Length l_x) => CapsAt(new BondedLengths(Layers.Select(_ => l_x).ToArray().ToImmutableArray()));

   /// <summary>The anchorage cap of each layer, each anchored over its own length.</summary>
   public ImmutableArray<StepExpr> CapsAt(BondedLengths bonded)
   {
      if (bonded.PerLayer.Length != Layers.Length)
         throw new ArgumentException($"{bonded.PerLayer.Length} bonded lengths for {Layers.Length} strand layers.", nameof(bonded));

      if (Layers.IsEmpty) return ImmutableArray<StepExpr>.Empty;

      ImmutableArray<Expr> l_x = LengthSymbols(bonded);
      return Caps(l_x, Shares(SymbolDef.Natural("α_l,pt2"), l_x, t => t.Upper));
   }

   /// <summary>
   /// The anchorage cap on each layer's stress, from its transmitted share, its lowest effective prestress
   /// and the stress gained over its bonded length.
   /// </summary>
   private ImmutableArray<StepExpr> Caps(ImmutableArray<Expr> l_x, ImmutableArray<StepExpr> shares) =>
      Layers.Select((layer, i) => EC2StrandAnchorage.CapAt(shares[i], _capStress[i],
            EC2StrandAnchorage.StressGainAt(l_x[i], layer.TransmissionLengths.Upper, layer.NominalDiameter, layer.BondStrength, Index(i)), Index(i)))
         .ToArray().ToImmutableArray();

   /// <summary>Each layer's transmitted share at a length, of the anchorage of whichever limit bounds it.</summary>
   private ImmutableArray<StepExpr> Shares(SymbolDef symbol, ImmutableArray<Expr> l_x, Func<TransmissionLengths, CalcValue<Length>> bound) =>
      Layers.Select((layer, i) => PrestressTransferFactor.Share(symbol.Indexed(Layers.Length == 1 ? null : i + 1), l_x[i], bound(layer.TransmissionLengths), Clause)).ToArray().ToImmutableArray();

   /// <summary>A level's total at the stage named, each of a layer scaled by that layer's share at the position.</summary>
   private Func<Guid, SteelStrand> Scaled(StrandStage stage, ImmutableArray<StepExpr> shares) => id =>
      EC2PrestressingSteel.Create(_grade, stage.StressPerLevel[id] * shares[_layerOf[id]].Evaluate());

   /// <summary>The layers' forces weighted by their shares.</summary>
   private StepExpr Weighted(SymbolDef symbol, ImmutableArray<StepExpr> shares, Func<StrandLayer, Force> force) =>
      PrestressTransferFactor.Weighted(
         symbol,
         [.. Layers.Select((layer, i) => (shares[i], force(layer)))], Clause);

   /// <summary>
   /// A single layer gets a null index, so its symbols stay unindexed, matching the Shares naming.
   /// </summary>
   private string Index(int i) => Layers.Length == 1 ? null : $"{i + 1}";

   private BondedAt BondedAtShares(SymbolDef symbol, ImmutableArray<StepExpr> shares, CancellationToken ct) =>
      new(shares, AllBonded(shares) ? _final.Section : _final.Restrand(Scaled(_final, shares), ct), Weighted(symbol, shares, l => l.TransferForce), Weighted(symbol, shares, l => l.FinalForce));

   /// <summary>
   /// A share of 1 or more counts as bonded.
   /// </summary>
   private static bool AllBonded(ImmutableArray<StepExpr> shares) => shares.All(s => s.Evaluate() >= 1);
}
