/*
 * Groups a free-text block with labelled metadata lines for a report, and offers one shared
 * Default instance built once by GetDefault.
 */
using System.Runtime.Serialization;

namespace BeamEC2.Core.Domain.Report;

/// <summary>
/// Default report metadata.
/// </summary>
public record ReportMetadataSettings(
    [property: DataMember] string FreeText,
    [property: DataMember] IReadOnlyCollection<ReportMetadataItem> Metadata)
{
    // This is the default report metadata. It is public and immutable.
    public static ReportMetadataSettings Default { get; } = GetDefault();

    /// <summary>
    /// Because Default is a static initializer, the date is taken once and stays fixed for the
    /// process, even after midnight; the other values start empty.
    /// </summary>
    private static ReportMetadataSettings GetDefault()
    {
        return new ReportMetadataSettings(
            FreeText: "",
            Metadata: [
                new ReportMetadataItem("Title", "Calculation Report"),
                new ReportMetadataItem("Project Name", ""),
                new ReportMetadataItem("Project Number", ""),
                new ReportMetadataItem("Author", ""),
                new ReportMetadataItem("Reviewed by", ""),
                new ReportMetadataItem("Date", DateTime.Now.ToString("yyyy-MM-dd")),
            ]);
    }
}
