/*
 * Sustainability-related selectors: Boverket concrete columns and steel qualities, plus
 * SvenskBetong application rows, construction types and levels. The application rows and
 * construction types are separate enums, and nothing in this file links a row to a construction
 * type.
 */
namespace ZalroNo.DesignCodes.Sustainability;

public enum BoverketConcreteColumn
{
    Typical,
    Conservative,
    KlimatForbattrad
}

public enum BoverketSteelQuality
{
    Typical,
    Conservative
}

/// <summary>
/// The 17 rows often share a construction prefix and differ only in the Vct suffix; for example,
/// three rows start with HusInvandigtRf85.
/// </summary>
public enum SvenskBetongApplicationRow
{
    HusInvandigtRf85_Vct032,
    HusInvandigtRf85_Vct035,
    HusInvandigtRf85_Vct040,
    HusInvandigtRf90_Vct045,
    HusInvandigtRf90_Vct050,
    HusInvandigtLagFukt_Vct055,
    HusInvandigtLagFukt_Vct060,
    HusInvandigtLagFukt_Vct065,
    HusInvandigtLagFukt_Vct070,
    ParkeringshusSlutet_Vct040,
    GrundFrostfritt_Vct055,
    GrundEjFrostfritt_Vct055,
    HusUtomhusEjSalt_Vct055,
    HusUtomhusSalt_Vct040,
    AnlaggningUtanforZon2_Vct050,
    AnlaggningZon2_Vct045,
    TosaltadeVagar_Vct040
}

public enum SvenskBetongConstructionType
{
    HusInvandigtRf85,
    HusInvandigtRf90Bjalklag,
    HusInvandigtLagFuktighet,
    ParkeringshusSlutet,
    GrundkonstruktionerFrostfritt,
    GrundkonstruktionerEjFrostfritt,
    HusUtomhusEjSalt,
    HusUtomhusSalt,
    AnlaggningUtomhusUtanforZon2,
    AnlaggningUtomhusZon2,
    TosaltadeVagarBroar
}

public enum SvenskBetongLevel
{
    BranschReferens,
    Niva1,
    Niva2,
    Niva3,
    Niva4
}
