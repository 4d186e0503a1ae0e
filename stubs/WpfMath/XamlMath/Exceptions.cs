// Stand-in for XamlMath's exceptions: the base one the parts catch and the parse error.
namespace XamlMath.Exceptions;

public class TexException(string message) : Exception(message);

public class TexParseException(string message) : TexException(message);
