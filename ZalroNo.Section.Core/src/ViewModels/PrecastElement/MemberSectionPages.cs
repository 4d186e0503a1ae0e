using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Materials.Services;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// 
/// the five sub-tab pages that lay a section out instead of reading it, gathered into one scope
/// that disposes them, and then the scope it was given, together
/// </summary>
public sealed class MemberSectionPages : IDisposable
{
    /// <summary>
    /// Disposed last, after every page.
    /// </summary>
    private readonly IDisposable scope;

    /// <param name="store">The model the pages edit, the one the member tab is made from</param>
    /// <param name="bars">The main reinforcement sub-tab</param>
    /// <param name="links">The link reinforcement sub-tab</param>
    /// <param name="strandLayers">The tensile strand layers</param>
    /// <param name="barLayers">The non-prestressed side bar layers</param>
    /// <param name="drawing">The cross-section picture sub-tab's view model</param>
    /// <param name="steelGrades">The reinforcement grade catalog</param>
    /// <param name="scope">What is disposed after the pages</param>
    public MemberSectionPages(
        StateStore store,
        ReinforcementViewModel bars,
        ShearReinforcementViewModel links,
        SlabPrestressViewModel strandLayers,
        SlabReinforcementViewModel barLayers,
        ReactiveObject drawing,
        ReinforcementGradeCatalog steelGrades,
        IDisposable scope)
    {
        this.scope = scope;

        Store = store;
        Bars = bars;
        Links = links;
        StrandLayers = strandLayers;
        BarLayers = barLayers;
        Drawing = drawing;
        SteelGrades = steelGrades;
    }

    public StateStore Store { get; }

    public ReinforcementViewModel Bars { get; }

    public ShearReinforcementViewModel Links { get; }

    public SlabPrestressViewModel StrandLayers { get; }

    public SlabReinforcementViewModel BarLayers { get; }

    public ReactiveObject Drawing { get; }

    public ReinforcementGradeCatalog SteelGrades { get; }

    /// <summary>
    /// Only the four sub-tab view models are disposed here. Store, Drawing and SteelGrades are
    /// exposed but not disposed by this class.
    /// </summary>
    public void Dispose()
    {
        Bars.Dispose();
        Links.Dispose();
        StrandLayers.Dispose();
        BarLayers.Dispose();

        // The scope goes last, so it outlives every page it was given with.
        scope.Dispose();
    }
}
