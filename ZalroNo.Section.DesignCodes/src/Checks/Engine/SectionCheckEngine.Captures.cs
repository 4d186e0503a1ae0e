using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

// The values the helpers below their callers read by reference.
public static partial class SectionCheckEngine
{
    /// <summary>The fire case's actions with the options and units its minimum moment is written in.</summary>
    private struct FloorActions
    {
        public UlsDesignActions actions;
        public BendingCalculationOptions options;
        public PerMetreUnits units;
    }

    /// <summary>The cracked part of an angle label.</summary>
    private struct CrackedAngleLabel
    {
        public string cracked;
    }

    /// <summary>Which stress limit a web's concrete stress is read against, and its coefficients.</summary>
    private struct WebStraight
    {
        public bool quasiPermanent;
        public StressLimitCoefficients limits;
    }

    /// <summary>An end-restrained pour: its cement class coefficient, age and total steel area.</summary>
    private struct RestrainedPour
    {
        public double sCement;
        public double t_days;
        public double asTotal_mm2;
    }
}
