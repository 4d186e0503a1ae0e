using System.Collections.Immutable;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.PrecastElement;

/// <param name="Member">a member copy whose section outline changed</param>
/// <param name="Removed">disks in its prestressing layout that the new outline no longer covers</param>
public sealed record OutlineChange(PrecastMember Member, ImmutableArray<OccupancyDisk> Removed);
