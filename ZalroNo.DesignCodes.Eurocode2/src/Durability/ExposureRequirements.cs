/*
 * Merges the requirements of a primary exposure class with optional freeze-thaw requirements,
 * keeping the stricter value of each. The stricter value is the higher concrete grade, the lower
 * MaxVctEkv, the larger cover or the smaller crack width. When one side is null, the other side's
 * value is returned. The governor methods report which side set the grade or the MaxVctEkv, or
 * that the two were equal.
 */
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability;

public static class ExposureRequirements
{
    public static (string Fck, bool IsAirEntrained) MinConcreteGrade(
        (string Fck, bool IsAirEntrained) primary,
        (string Fck, bool IsAirEntrained)? freezeThaw)
    {
        if (freezeThaw is not { } ft) return primary;
        int primaryNum  = ParseFck(primary.Fck);
        int ftNum       = ParseFck(ft.Fck);
        // Air entrainment is kept if either side asks for it, even when the primary grade wins.
        bool airEntrain = primary.IsAirEntrained || ft.IsAirEntrained;
        // A tie keeps the primary string. Example: for C30/37 against C35/45, 35 > 30, so the
        // freeze-thaw grade is returned.
        return ftNum > primaryNum
            ? (ft.Fck, airEntrain)
            : (primary.Fck, airEntrain);
    }

    public static double? MaxVctEkv(double? primary, double? freezeThaw)
    {
        if (primary is null) return freezeThaw;
        if (freezeThaw is null) return primary;
        return Math.Min(primary.Value, freezeThaw.Value);
    }

    public static Length? MinCover(Length? primary, Length? freezeThaw)
    {
        if (primary is null) return freezeThaw;
        if (freezeThaw is null) return primary;
        // Equal lengths return the freeze-thaw value.
        return primary.Value > freezeThaw.Value ? primary : freezeThaw;
    }

    public static Length? MaxCrackWidth(Length? primary, Length? freezeThaw)
    {
        if (primary is null) return freezeThaw;
        if (freezeThaw is null) return primary;
        // Equal widths return the freeze-thaw value.
        return primary.Value < freezeThaw.Value ? primary : freezeThaw;
    }

    public static GoverningClass GradeGovernor(
        (string Fck, bool IsAirEntrained) primary,
        (string Fck, bool IsAirEntrained)? freezeThaw)
    {
        if (freezeThaw is null) return GoverningClass.Primary;
        int primaryNum = ParseFck(primary.Fck);
        int ftNum      = ParseFck(freezeThaw.Value.Fck);
        if (ftNum > primaryNum) return GoverningClass.FreezeThaw;
        if (ftNum < primaryNum) return GoverningClass.Primary;
        return GoverningClass.Equal;
    }

    public static GoverningClass VctEkvGovernor(double? primary, double? freezeThaw)
    {
        // With neither value present, Primary is reported.
        if (primary is null && freezeThaw is null) return GoverningClass.Primary;
        if (freezeThaw is null) return GoverningClass.Primary;
        if (primary is null) return GoverningClass.FreezeThaw;
        if (freezeThaw.Value < primary.Value) return GoverningClass.FreezeThaw;
        if (freezeThaw.Value > primary.Value) return GoverningClass.Primary;
        return GoverningClass.Equal;
    }

    /// <summary>
    /// Reads the number between a leading C and the slash, so "C30/37" gives 30 and "C25" gives 25.
    /// Null, empty, no leading C, or text that is not a number gives 0, so such a grade loses to
    /// any grade that parses.
    /// </summary>
    private static int ParseFck(string grade)
    {
        if (string.IsNullOrEmpty(grade) || grade[0] is not ('C' or 'c'))
            return 0;
        int slash = grade.IndexOf('/');
        return int.TryParse(slash > 1 ? grade.AsSpan(1, slash - 1) : grade.AsSpan(1), out int fck)
            ? fck
            : 0;
    }
}
