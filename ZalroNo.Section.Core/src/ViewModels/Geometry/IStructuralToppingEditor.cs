using ZalroNo.Section.Core.ViewModels.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The rows of a structural topping, as the topping rows show them: the section's own topping and a
/// precast member's alike.
/// </summary>
public interface IStructuralToppingEditor
{
    bool IsCast { get; set; }
    double? Thickness { get; set; }
    bool OffersCastingAge { get; }
    double? CastingAge { get; set; }
    bool CastingAgeIsUnstated { get; }
    bool OffersDaysBeforeItActs { get; }
    double? DaysBeforeItActs { get; set; }
    GradePickerViewModel GradePicker { get; }
    InterfaceRoughness? Roughness { get; set; }
    bool RoughnessIsUnstated { get; }
    bool OffersLinksAcrossTheInterface { get; }
    bool LinksCrossTheInterface { get; set; }
    bool HasMesh { get; set; }
    double? MeshDiameter { get; set; }
    double? MeshSpacing { get; set; }
    double? MeshCover { get; set; }
}
