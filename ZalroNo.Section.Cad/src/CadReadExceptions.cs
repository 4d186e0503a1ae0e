namespace ZalroNo.Section.Cad;

/// <summary>
/// A failure raised while reading a drawing.
/// </summary>
public class CadReadException : Exception
{
	/// <summary>Creates the exception with a message and an optional inner exception.</summary>
	public CadReadException(string message, Exception? innerException = null)
		: base(message, innerException)
	{
	}
}

/// <summary>The drawing's unit is missing or unknown and no rule resolved a unit — never a
/// guessed default: a wrong scale here is a wrong engineering answer.</summary>
public sealed class CadUnitNotStatedException : CadReadException
{
	/// <summary>Creates the exception with a message.</summary>
	public CadUnitNotStatedException(string message)
		: base(message)
	{
	}
}
