using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

namespace ZalroNo.Section.Core.ViewModels;
/// <summary>
/// Which strain level the EC2 crack-width strain is read at. Only the rail copy varies.
/// </summary>
public sealed class CrackWidthStrainLevelEditorViewModel : RailChoiceEditorViewModel<CrackWidthStrainLevel>
{
    /// <summary>
    /// The lambdas read and replace only CrackWidthStrainLevel, so `with` keeps the other settings
    /// in the record.
    /// </summary>
    public CrackWidthStrainLevelEditorViewModel(StateStore stateStore)
        : base(
            stateStore,
            CrackWidthStrainLevelCopy.Rail,
            static designCheckSettings => designCheckSettings.CrackWidthStrainLevel,
            static (designCheckSettings, value) => designCheckSettings with { CrackWidthStrainLevel = value },
            EditDescriptors.SetCrackWidthStrainLevel) { }
}
