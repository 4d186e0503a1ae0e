using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

namespace ZalroNo.DesignCodes.Eurocode2.Tests;

public class NationalAnnexTests
{
    [Fact]
    public void AlphaCcDiffersBetweenGeneralAndNorwegianAnnex()
    {
        // EN 1992-1-1 recommends α_cc = 1.0; the Norwegian annex sets 0.85.
        Assert.Equal(1.0, NationalAnnexFactory.Create("EU").AlphaCC);
        Assert.Equal(0.85, NationalAnnexFactory.Create("no").AlphaCC);
    }

    [Fact]
    public void FactoryPicksNewestSwedishEditionAndRejectsUnknownCodes()
    {
        Assert.Same(NationalAnnex.SwedishBfs2024_6(), NationalAnnexFactory.Create("SE"));
        Assert.Throws<ArgumentOutOfRangeException>(() => NationalAnnexFactory.Create("xx"));
    }

    [Theory]
    // 0.035 · 2^1.5 · √25 = 0.035 · 2.8284 · 5 = 0.49497
    [InlineData("en", 2.0, 25.0, 0.49497)]
    // Norway caps f_ck at 65 MPa: 0.035 · 2.8284 · √65 = 0.035 · 2.8284 · 8.0623 = 0.79812
    [InlineData("no", 2.0, 80.0, 0.79812)]
    public void VMinUsesTheAnnexStrengthLimit(string country, double k, double fck, double expected) =>
        Assert.Equal(expected, NationalAnnexFactory.Create(country).GetVMin(k, Pressure.FromMegapascals(fck)), 4);

    [Theory]
    // Table 4.4N, S4 (the default structural class): XC3 25 mm, XD3 45 mm.
    [InlineData(ExposureClass.XC3, 25)]
    [InlineData(ExposureClass.XD3, 45)]
    public void GeneralCoverComesFromStructuralClassTable(ExposureClass ec, double mm) =>
        Assert.Equal(mm, NationalAnnex.General().GetMinimumCover(ec).Millimeters, 6);

    [Theory]
    // Norway XC3: w_max 0.30 mm, c_min,dur 25 mm; c_nom 30 → 0.30 · 30/25 = 0.36 mm.
    [InlineData(ExposureClass.XC3, 30.0, 0.36)]
    // c_nom 40 → ratio 1.6 capped at 1.3 → 0.39 mm.
    [InlineData(ExposureClass.XC3, 40.0, 0.39)]
    // X0 is not scaled: 0.4 mm stands.
    [InlineData(ExposureClass.X0, 40.0, 0.40)]
    public void NorwegianCrackWidthScalesWithCover(ExposureClass ec, double cover, double expected)
    {
        var w = NationalAnnex.Norwegian().GetMaxCrackWidth(ec, new DurabilityInputParameters(),
            new MemberNominalCovers(Length.FromMillimeters(cover), null));
        Assert.Equal(expected, w!.Value.Millimeters, 6);
    }

    [Fact]
    public void NorwegianCrackWidthUnscaledWhenPrestressingCoverIsNotModelled()
    {
        // Only a tendon cover is given and Norway models no prestressing c_min,dur → table 0.30 mm.
        var w = NationalAnnex.Norwegian().GetMaxCrackWidth(ExposureClass.XC3, new DurabilityInputParameters(),
            new MemberNominalCovers(null, Length.FromMillimeters(40)));
        Assert.Equal(0.30, w!.Value.Millimeters, 6);
    }

    [Theory]
    // Lo = 1.0 up to 300 mm, Hi = 0.65 from 800 mm; at 550 mm: 1.0 − 0.35 · 250/500 = 0.825.
    [InlineData(200, 1.0)]
    [InlineData(550, 0.825)]
    [InlineData(1000, 0.65)]
    public void KFactorInterpolatesBetweenBreaks(double h, double expected) =>
        Assert.Equal(expected, NationalAnnex.General().GetKFactor(Length.FromMillimeters(h)), 6);
}
