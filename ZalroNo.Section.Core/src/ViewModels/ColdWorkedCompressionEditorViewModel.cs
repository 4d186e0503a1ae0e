using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Core.ViewModels;
/// <summary>Which compressive strength source a cold-worked bar reads.</summary>
public sealed class ColdWorkedCompressionEditorViewModel : RailChoiceEditorViewModel<ColdWorkedCompressionSource>
{ public ColdWorkedCompressionEditorViewModel(StateStore stateStore) : base(stateStore, ColdWorkedCompressionCopy.Rail, static d => d.ColdWorkedCompressionSource, static (d, v) => d with { ColdWorkedCompressionSource = v }, EditDescriptors.SetColdWorkedCompressionSource) { } }
