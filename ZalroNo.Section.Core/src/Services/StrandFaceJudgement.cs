using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.Validation;


namespace ZalroNo.Section.Core.Services;

/// <summary>
/// 緊張材 1 本の、切断した後もデッキに残る縁の被りに対する判定。
/// </summary>
public readonly record struct StrandFaceJudgement(
    double Provided_mm,
    double Required_mm,
    BarCoverMovability Movability,
    bool MoveGivesUpTestEvidence,
    double PlacedExposed_mm,
    double PlacedEveryFace_mm);
