/*
 * Edits the hollow-core web shear method as a rail choice: options come from
 * HollowCoreWebShearMethodCopy.Rail, the value is read from and copied into
 * HollowCoreWebShearMethod on the state record, and changes are described by
 * SetHollowCoreWebShearMethod.
 */
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.EN1168;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// The web shear method as a rail choice.
/// </summary>
public sealed class HollowCoreWebShearMethodEditorViewModel
    : RailChoiceEditorViewModel<HollowCoreWebShearMethod>
{
    public HollowCoreWebShearMethodEditorViewModel(IEditableState stateStore)
        : base(
              stateStore,
              HollowCoreWebShearMethodCopy.Rail,
              d => d.HollowCoreWebShearMethod,
              (d, v) => d with { HollowCoreWebShearMethod = v },
              EditDescriptors.SetHollowCoreWebShearMethod)
    {
    }
}
