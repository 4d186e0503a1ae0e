using System;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Discriminated union representing the source of a load entry in the elevation load table
/// </summary>
public abstract record ElevationLoadSource
{
    /// <summary>
    /// Private so only the nested records can derive, keeping the union closed to these four kinds;
    /// parameterless kinds compare equal by type alone.
    /// </summary>
    private ElevationLoadSource()
    {
    }

    /// <summary>
    /// Load entered by the user, identified by its ID
    /// </summary>
    public sealed record Entered(Guid Id) : ElevationLoadSource;

    /// <summary>
    /// The element's own self-weight
    /// </summary>
    public sealed record SelfWeight : ElevationLoadSource;

    /// <summary>
    /// Joint grout
    /// </summary>
    public sealed record JointGrout : ElevationLoadSource;

    /// <summary>
    /// Topping concrete
    /// </summary>
    public sealed record Topping : ElevationLoadSource;
}
