/*
 * One labelled line of report metadata, a label with its value.
 */
using System.Runtime.Serialization;

namespace BeamEC2.Core.Domain.Report;

public record ReportMetadataItem(
    [property: DataMember] string Label,
    [property: DataMember] string Value);
