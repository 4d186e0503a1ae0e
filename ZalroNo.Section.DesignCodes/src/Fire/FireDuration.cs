namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// Standard fire exposure periods; each member's value equals its duration in minutes.
/// </summary>
public enum FireDuration
{
    /// <summary>30 minutes of standard fire exposure.</summary>
    Minutes30 = 30,

    /// <summary>60 minutes of standard fire exposure.</summary>
    Minutes60 = 60,

    /// <summary>90 minutes of standard fire exposure.</summary>
    Minutes90 = 90,

    /// <summary>120 minutes of standard fire exposure.</summary>
    Minutes120 = 120,

    /// <summary>180 minutes of standard fire exposure.</summary>
    Minutes180 = 180,
}
