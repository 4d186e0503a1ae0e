using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// The rail's load-path choice: which input drives the bending ULS — moment only, or
/// moment + axial force (combined), as a <see cref="UlsLoadPath"/>.
///
/// The binding machinery lives in <see cref="RailChoiceEditorViewModel{TValue}"/>; this class is
/// wiring.
/// </summary>
public sealed class UlsLoadPathEditorViewModel
    : RailChoiceEditorViewModel<UlsLoadPath>
{
    /// <summary>
    /// The lambdas read UlsFailureLoadPath and replace it through a record copy. Every choice is
    /// recorded as a SetUlsFailureLoadPath edit.
    /// </summary>
    public UlsLoadPathEditorViewModel(StateStore stateStore)
        : base(
            stateStore,
            UlsLoadPathCopy.Rail,
            d => d.UlsFailureLoadPath,
            (d, v) => d with { UlsFailureLoadPath = v },
            EditDescriptors.SetUlsFailureLoadPath)
    {
    }
}
