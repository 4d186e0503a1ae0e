using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Member;

/// <summary>
/// The LaTeX symbols for the camber components, one <see cref="SymbolDef"/> for the total and a value and curvature pair for each part.
/// </summary>
/// <param name="Total">The whole camber at midspan</param>
/// <param name="Prestress">The part from the prestress and its curvature</param>
/// <param name="SelfWeight">The part from the self-weight and its curvature</param>
/// <param name="Topping">The part from the topping's self-weight and its curvature</param>
/// <param name="AddedLoads">The part from the added loads and its curvature</param>
/// <param name="Creep">The part from creep and its curvature</param>
/// <param name="Shrinkage">The part from shrinkage and its curvature</param>
/// <param name="DifferentialShrinkage">The part from differential shrinkage and its curvature</param>
internal sealed record CamberSymbols(SymbolDef Total,
        (SymbolDef Value, SymbolDef Curvature) Prestress,
        (SymbolDef Value, SymbolDef Curvature) SelfWeight,
        (SymbolDef Value, SymbolDef Curvature) Topping,
        (SymbolDef Value, SymbolDef Curvature) AddedLoads,
        (SymbolDef Value, SymbolDef Curvature) Creep,
        (SymbolDef Value, SymbolDef Curvature) Shrinkage,
        (SymbolDef Value, SymbolDef Curvature) DifferentialShrinkage) {

    /// <summary>
    /// The camber as it is reported, up positive.
    /// </summary>
    public static CamberSymbols Camber { get; } = new(
        Total: new SymbolDef(@"\delta", "c", true),
        Prestress: (new SymbolDef(@"\delta", "c,P", true), new SymbolDef(@"\kappa", "P", true)),
        SelfWeight: (new SymbolDef(@"\delta", "c,sw", true), new SymbolDef(@"\kappa", "sw", true)),
        Topping: (new SymbolDef(@"\delta", "c,top", true), new SymbolDef(@"\kappa", "top", true)),
        AddedLoads: (new SymbolDef(@"\delta", "c,add", true), new SymbolDef(@"\kappa", "add", true)),
        Creep: (new SymbolDef(@"\delta", "c,cr", true), new SymbolDef(@"\kappa", "cr", true)),
        Shrinkage: (new SymbolDef(@"\delta", "c,cs", true), new SymbolDef(@"\kappa", "cs", true)),
        DifferentialShrinkage: (new SymbolDef(@"\delta", "c,diff", true), new SymbolDef(@"\kappa", "diff", true)));

    /// <summary>
    /// The deflection at the end of the design working life, up positive.
    /// </summary>
    public static CamberSymbols Final { get; } = new(
        Total: new SymbolDef(@"\delta", "fin", true),
        Prestress: (new SymbolDef(@"\delta", "fin,P", true), new SymbolDef(@"\kappa", "P", true)),
        SelfWeight: (new SymbolDef(@"\delta", "fin,sw", true), new SymbolDef(@"\kappa", "sw", true)),
        Topping: (new SymbolDef(@"\delta", "fin,top", true), new SymbolDef(@"\kappa", "top", true)),
        AddedLoads: (new SymbolDef(@"\delta", "fin,add", true), new SymbolDef(@"\kappa", "add", true)),
        Creep: (new SymbolDef(@"\delta", "fin,cr", true), new SymbolDef(@"\kappa", "cr", true)),
        Shrinkage: (new SymbolDef(@"\delta", "fin,cs", true), new SymbolDef(@"\kappa", "cs", true)),
        DifferentialShrinkage: (new SymbolDef(@"\delta", "fin,diff", true), new SymbolDef(@"\kappa", "diff", true)));

    /// <summary>
    /// The deflection when the finishes go on.
    /// </summary>
    public static CamberSymbols FinishesOn { get; } = new(
        Total: new SymbolDef(@"\delta", "0", true),
        Prestress: (new SymbolDef(@"\delta", "0,P", true), new SymbolDef(@"\kappa", "0,P", true)),
        SelfWeight: (new SymbolDef(@"\delta", "0,sw", true), new SymbolDef(@"\kappa", "0,sw", true)),
        Topping: (new SymbolDef(@"\delta", "0,top", true), new SymbolDef(@"\kappa", "0,top", true)),
        AddedLoads: (new SymbolDef(@"\delta", "0,add", true), new SymbolDef(@"\kappa", "0,add", true)),
        Creep: (new SymbolDef(@"\delta", "0,cr", true), new SymbolDef(@"\kappa", "0,cr", true)),
        Shrinkage: (new SymbolDef(@"\delta", "0,cs", true), new SymbolDef(@"\kappa", "0,cs", true)),
        DifferentialShrinkage: (new SymbolDef(@"\delta", "0,diff", true), new SymbolDef(@"\kappa", "0,diff", true)));
}
