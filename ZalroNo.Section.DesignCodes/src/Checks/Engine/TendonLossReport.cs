using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using System.Collections.Immutable;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// One tendon's EC2 loss evaluation, carrying its identity for the Table 5.10.3-1
/// audit trail — see <see cref="PrestressLossReport"/>.
/// </summary>
public sealed record TendonLossReport(Guid TendonId, string TendonName, PrestressLossReport Losses);
