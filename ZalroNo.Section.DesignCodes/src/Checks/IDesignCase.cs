using System;

using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>A load case or combination a design check is evaluated under.</summary>
public interface IDesignCase {
    /// <summary>
    /// This is a Guid identity, kept apart from the Name shown to users.
    /// </summary>
    Guid Id { get; }

    string Name { get; }

    LimitState LimitState { get; }

    IForceComponents Forces { get; }

    bool IsFireCombination { get; }

    TensileShiftSource TensileShift { get; }
}
