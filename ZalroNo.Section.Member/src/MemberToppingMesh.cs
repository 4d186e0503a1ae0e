/*
 * Holds a topping mesh's bar diameter, bar spacing and cover, in millimetres.
 */
namespace ZalroNo.Section.Member;

public sealed record MemberToppingMesh(
    double Diameter_mm,
    double Spacing_mm,
    double Cover_mm);
