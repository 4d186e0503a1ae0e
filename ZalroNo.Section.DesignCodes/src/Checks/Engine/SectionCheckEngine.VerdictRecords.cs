/*
 * Declares private nested types for the static check engine: a partial StagedVerdict record with
 * no members here, and a value-type record that pairs a web–flange shear result with the flange
 * junction it was computed for.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using System.Collections.Concurrent;
using System.Collections.Immutable;

using UnitsNet;

using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;

using UnitsNet.Units;

public static partial class SectionCheckEngine
{
	private sealed partial record StagedVerdict;

	/// <summary>
	/// As a readonly record struct, it compares by value across all five fields and is copied on
	/// assignment; the three flags record whether the flange is in compression, whether it carries
	/// no tension, and whether there is no shear.
	/// </summary>
	private readonly record struct JunctionOutcome(
		WebFlangeShearResult Result,
		FlangeJunction Junction,
		bool IsCompressionFlange,
		bool FlangeCarriesNoTension,
		bool NoShear
	);
}
