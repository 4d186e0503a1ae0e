namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// Whether a ULS check's row is drawn with a strain profile and a force block above its stage bar.
/// Decided once, from the check's type, so the drawing and the check's words cannot disagree about
/// which checks have one.
/// </summary>
public static class CheckRowDrawing
{
    /// <summary>
    /// There is no discard arm, so a DesignCheckType not listed here throws
    /// SwitchExpressionException at run time. Every new check type therefore needs its own arm.
    /// Return true only if that row should draw a strain profile and force block above its stage
    /// bar, as StrainForce, ColdFormedStrengthIso, both EurocodeBendingEc5 checks, GostStrength and
    /// Ec5KwgSizeEffect do. Every other listed type returns false, including the combined or-arms,
    /// so adding a type to one of those groups keeps it without a drawing.
    /// </summary>
    public static bool ShowsStrainForce(DesignCheckType type) => type switch
    {
        DesignCheckType.StrainForce => true,
        DesignCheckType.Warnings => false,
        DesignCheckType.MinMaxReinforcement => false,
        DesignCheckType.AnalysisStrategy => false,
        DesignCheckType.ColdFormedStrengthIso => true,
        DesignCheckType.EurocodeBendingEc5Asp => true,
        DesignCheckType.EurocodeBendingEc5Nasp => true,
        DesignCheckType.AxialResistance => false,
        DesignCheckType.BareConcreteCrushing => false,
        DesignCheckType.ColdFormedRestrictionAssessment => false,
        DesignCheckType.ColdFormedSmeasuredOverSeffImpossible => false,
        DesignCheckType.ColdFormedShift => false,
        DesignCheckType.ColdFormedOuterFibreNotInDfwIso => false,
        DesignCheckType.ConcreteCrushing => false,
        DesignCheckType.ColdFormedDistributedUlsIso => false,
        DesignCheckType.GostStrength => true,
        DesignCheckType.Ec5KwgSizeEffect => true,
        DesignCheckType.ColdFormedUlsNeutralAxis => false,
        DesignCheckType.ColdFormedLocalBuckling => false,
        DesignCheckType.ColdFormedModelledConfinement => false,
        DesignCheckType.ColdFormedCanOnA4Versus2016 => false,
        DesignCheckType.ColdFormedActive => false,
        DesignCheckType.ColdFormedOrientation => false,
        DesignCheckType.Rules118162Active => false,
        DesignCheckType.Rules118162Phase => false,
        DesignCheckType.BondStrengthF => false,
        DesignCheckType.BondStrengthH => false,
        DesignCheckType.Snos => false,
        DesignCheckType.LongSpanAccMax => false,
        DesignCheckType.Ec5SlendernessHGradient => false,
        DesignCheckType.Ec5SlendernessStability => false,
        DesignCheckType.Ec5SlendernessPreCrisisBuckling => false,
        DesignCheckType.Ec5KwgBehaviourClass => false,
        DesignCheckType.LinkSpacingMaximum => false,
        DesignCheckType.LinkSpacingMinimum => false,
        DesignCheckType.Rules93651ResistanceApproximation => false,
        DesignCheckType.Gb50010Beff => false,
        DesignCheckType.Rules93651Es => false,
        DesignCheckType.EsLimit => false,
        DesignCheckType.Rules93651TbbiSharp259 => false,
        DesignCheckType.Rules936512016FycPartialFactor110 => false,
        DesignCheckType.BoxWallThickness => false,
        DesignCheckType.BoxWallSlenderness => false,
        DesignCheckType.Gb500100274Ncrco => false,
        DesignCheckType.Rules94da1Resistance or DesignCheckType.Rules94da1Teff => false,
        DesignCheckType.Rules936512016Gamma7 => false,
        DesignCheckType.ShearResistance => false,
        DesignCheckType.SlsCrackWidth => false,
        DesignCheckType.Deflection => false,
        DesignCheckType.ConcreteStressLimit or DesignCheckType.SteelStressLimit or DesignCheckType.ConcreteFatigue
            or DesignCheckType.SteelFatigue or DesignCheckType.TorsionResistance => false,
        DesignCheckType.Punching => false,
        DesignCheckType.Anchorage => false,
    };
}
