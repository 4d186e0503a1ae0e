using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

namespace ZalroNo.Section.Core.ViewModels;
/// <summary>The serviceability beyond-mid-depth (effective-tensile-area) rule choice.</summary>
public sealed class BeyondMidDepthCrackingEditorViewModel : RailChoiceEditorViewModel<BeyondMidDepthCracking>
{ public BeyondMidDepthCrackingEditorViewModel(StateStore stateStore) : base(stateStore, BeyondMidDepthCrackingCopy.Rail, static d => d.BeyondMidDepthCracking, static (d, v) => d with { BeyondMidDepthCracking = v }, EditDescriptors.SetBeyondMidDepthCracking) { } }
