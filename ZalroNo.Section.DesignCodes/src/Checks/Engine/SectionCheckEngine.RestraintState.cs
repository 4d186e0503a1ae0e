using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.DesignCodes.Eurocode2.Materials;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>The restrained member's concrete as the restraint arms read it, at 28 days and at the cracking age.</summary>
    private sealed partial class RestraintAgeState
    {
        public IEurocode2Version version;
        public Pressure fck;
        public Pressure fcm;
        public CementClass cementClass;
        public RestraintReading.Restrained restrained;
        public ConcreteAtAge early;
        public double fctm28_MPa;
        public double Ecm28_MPa;
        public double epsCa;
        public IEurocode2NationalAnnex nationalAnnex;
    }

    /// <summary>
    /// The clause and direction where the concrete alone carries no shear and no stirrup is counted; null where
    /// every carried direction stands on its concrete or its stirrups.
    /// </summary>
    private static (string clause, string stream)? UncarriedShear((Force Vd, bool Unit, bool HasStirrups)? partY,
        (Force Vd, bool Unit, bool HasStirrups)? partX)
        => partY is { Unit: true, HasStirrups: false } ? ("EC2 6.2.1(4)", "Vy")
            : partX is { Unit: true, HasStirrups: false } ? ("EC2 6.2.1(4)", "Vx")
            : null;
}
