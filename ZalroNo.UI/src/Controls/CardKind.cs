namespace ZalroNo.UI.Controls;

/// <summary>How a <see cref="Card"/> stands off the surface: Raised with an edge and a fill, Plain with the fill alone.</summary>
public enum CardKind
{
    Raised,
    Plain,
}
