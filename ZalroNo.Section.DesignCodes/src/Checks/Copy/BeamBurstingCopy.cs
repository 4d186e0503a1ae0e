/*
 * Holds the fixed wording for the transverse bursting check at release: constant labels and notes,
 * plus builders that splice numbers and group names into sentences. Numbers are formatted with the
 * invariant culture, so the decimal point does not change with the machine's locale. Strands
 * builds the strand phrase that GroupForce and GroupsGovern take as their strands argument.
 * RequiredAtEnd closes its sentence with the placed-area wording from BeamEndLinkCopy.Area.
 */
using System.Globalization;


namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>Ticket wording for the transverse bursting at release.</summary>
internal static class BeamBurstingCopy
{
    public const string PrismWidth = "width of the beam web";
    public const string LowerTransmissionLength = "Lower transmission length for the symmetric prism";

    public const string Name = "Bursting at release";

    public const string Clause = "fib Model Code 2010 §7.13.6.5.2";
    public const string StrandArea = "strand area";
    public const string StrandHeight = "strand height above the soffit";
    public const string BeamDepth = "beam depth";
    public const string StrandForce = "Prestressing force in one strand at release";
    public const string ReleaseForce = "Total prestressing force at release";
    public const string ForceCentre = "Height of the prestressing resultant";
    public const string PrismDepth = "Depth of the symmetric prism";
    public const string StrandDiameter = "nominal strand diameter";
    public const string CappedPrism = "Transmission length caps the bursting prism";
    public const string PrismLength = "Length of the symmetric prism";
    public const string LeverArm = "Lever arm of the bursting force";
    public const string BurstingForce = "Transverse bursting force at release";
    public const string BurstingStress = "Bursting stress in the symmetric prism";
    public const string RequiredSteel = "Required vertical bursting reinforcement";
    public const string NoReleaseForce = "No strand transfers prestress at release.";
    public const string StrandsOutsidePrism = "The strands extend beyond the symmetric prism in Figure 7.13-16.";
    public const string Placed = "placed vertical links in the prism, past those the spalling tie takes";

    public const string GroupUtilisation = "Utilisation of group";

    /// <summary>
    /// Appends the group to any label here, e.g. OfGroup(PrismWidth, "B") gives "width of the beam
    /// web, group B".
    /// </summary>
    public static string OfGroup( string description, string group ) => description + ", group " + group;

    public static string GroupForce( string group, string strands ) =>
        "Prestressing force at release in group " + group + ", the " + strands;

    /// <summary>
    /// The count is printed as given and is not taken from the heights; the heights only fill the
    /// list.
    /// </summary>
    public static string Strands( IReadOnlyCollection<double> heights_mm, int count )
    {
        // Format "0.#" keeps at most one decimal and drops a trailing zero, so 50.0 reads "50".
        var text = heights_mm.Select( height => height.ToString( "0.#", CultureInfo.InvariantCulture ) ).ToArray();
        // A single height stands alone. Otherwise all but the last are comma-joined and the last
        // follows "and": heights 50, 100, 150 with count 3 give "3 strands at 50, 100 and 150 mm
        // above the soffit".
        var listed = text.Length == 1
            ? text[ 0 ]
            : string.Join( ", ", text[ ..^1 ] ) + " and " + text[ ^1 ];

        return $"{count} {( count == 1 ? "strand" : "strands" )} at {listed} mm above the soffit";
    }

    public static string GroupsGovern( int groups, string group, string strands ) =>
        $"The strands form {groups} groups, each checked on its own symmetric prism; group {group}, the {strands}, governs.";

    public static string InGroup( string group, string note ) => "Group " + group + ": " + note;

    public static string RequiredAtEnd(
        RatioCheck links, double force_kN, double area_mm2, double length_mm, double placed_mm2, int placed, int claimed )
    {
        // The area needed and the area placed share one fixed-point format, whose number of
        // decimals comes from the links check for these two values.
        var format = "F" + links.PlacesThatReadTrue( area_mm2, placed_mm2, 0 );

        // Force takes one decimal and length none, so 123.46 kN within 600 mm reads "Bursting of
        // 123.5 kN needs ... within 600 mm of the end; ".
        return FormattableString.Invariant(
            $"Bursting of {force_kN:F1} kN needs {area_mm2.ToString( format, CultureInfo.InvariantCulture )} mm² of vertical links within {length_mm:F0} mm of the end; " )
            + BeamEndLinkCopy.Area( placed_mm2, format, placed, "placed" )
            + ( claimed == 0 ? "." : FormattableString.Invariant( $" besides the {claimed} {( claimed == 1 ? "link" : "links" )} the spalling tie takes." ) );
    }

    public static string StrandsAtRelease( int bonded, int debonded ) =>
        $"This end has {bonded} bonded and {debonded} debonded strands.";
}
