namespace ZalroNo.UI.Controls;

/// The words a <see cref="NumberField" /> says to its users.
public static class NumberFieldCopy
{
    /// A typed value is raised to <see cref="NumberField.Minimum" />; <c>minimum</c>
    /// is that minimum, already formatted the way the field shows it.
    public static string RaisedToMinimum(string minimum)
    {
        // The bound arrives already rounded by the field's own format, so the note names the value
        // the field will actually show.
        return $"Raised to the minimum, {minimum}.";
    }

    /// A typed value is lowered to <see cref="NumberField.Maximum" />; <c>maximum</c>
    /// is that maximum, already formatted the way the field shows it.
    public static string LoweredToMaximum(string maximum)
    {
        return $"Lowered to the maximum, {maximum}.";
    }

    /// A field that requires a value is emptied; <c>held</c> is the value that is kept.
    public static string KeptWhenEmptied(string held)
    {
        return $"Needs a value, so {held} stays.";
    }
}
