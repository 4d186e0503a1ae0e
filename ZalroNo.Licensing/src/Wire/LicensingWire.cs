using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZalroNo.Licensing.Wire;

/// <summary>Request for a utilization report of a licence over a time range.</summary>
public sealed record UtilizationReportRequest(
    [property: JsonPropertyName("licenseKey")] string LicenseKey,
    [property: JsonPropertyName("from")] DateTimeOffset From,
    [property: JsonPropertyName("to")] DateTimeOffset To);

/// <summary>One bucket of concurrency over the report range.</summary>
public sealed record UtilizationBucket(
    [property: JsonPropertyName("start")] DateTimeOffset Start,
    [property: JsonPropertyName("peakConcurrency")] int PeakConcurrency,
    [property: JsonPropertyName("sessionCount")] int SessionCount);

/// <summary>Response for the utilization report.</summary>
public sealed record UtilizationReport(
    [property: JsonPropertyName("licenseKey")] string LicenseKey,
    [property: JsonPropertyName("peakConcurrency")] int PeakConcurrency,
    [property: JsonPropertyName("denialCount")] int DenialCount,
    [property: JsonPropertyName("buckets")] IReadOnlyList<UtilizationBucket> Buckets);

/// <summary>Request to list the seat holders of a product.</summary>
public sealed record SeatListRequest(
    [property: JsonPropertyName("licenseKey")] string LicenseKey,
    [property: JsonPropertyName("product")] string Product);

/// <summary>One seat holder.</summary>
public sealed record SeatHolder(
    [property: JsonPropertyName("osUser")] string OsUser,
    [property: JsonPropertyName("machineId")] string MachineId,
    [property: JsonPropertyName("since")] DateTimeOffset Since,
    [property: JsonPropertyName("lastHeartbeat")] DateTimeOffset LastHeartbeat);

/// <summary>Response for the seat list.</summary>
public sealed record SeatListResponse(
    [property: JsonPropertyName("seats")] IReadOnlyList<SeatHolder> Seats,
    [property: JsonPropertyName("seatCount")] int SeatCount);

/// <summary>Request for the seat usage of a product.</summary>
public sealed record SeatUsageRequest(
    [property: JsonPropertyName("licenseKey")] string LicenseKey,
    [property: JsonPropertyName("product")] string Product);

/// <summary>Response for the seat usage: peak concurrency, seat count and denial count.</summary>
public sealed record SeatUsageResponse(
    [property: JsonPropertyName("peakConcurrency")] int PeakConcurrency,
    [property: JsonPropertyName("seatCount")] int SeatCount,
    [property: JsonPropertyName("denialCount")] int DenialCount);
