using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.Services.Import;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
/// One grout line's ring, with the answer that says which tendon it stands for.
/// </summary>
public sealed class RingRow : ReactiveObject
{
    private readonly Action _answered;
    private RingDeclaration _declaration = RingDeclaration.Default;

    internal RingRow(CadBar ring, Action answered)
    {
        Ring = ring;
        _answered = answered;
    }

    /// <summary>The centreline ring.</summary>
    public CadBar Ring { get; }

    public IReadOnlyList<RingDeclaration> Choices => RingDeclaration.All;

    /// <summary>The engineer's answer for this ring; changing it reports back to the owner.</summary>
    public RingDeclaration Declaration
    {
        get => _declaration;
        set
        {
            // Return early so an unchanged answer never calls back the owner; RaiseAndSetIfChanged
            // alone would skip the change event but not the callback.
            if (_declaration == value) return;
            this.RaiseAndSetIfChanged(ref _declaration, value);
            // Called only after the field is set, so the owner reads the new answer.
            _answered();
        }
    }

    /// <summary>The diameter in millimetres and where it sits, so the choice names what it means.</summary>
    public string Summary => RingDeclarationCopy.RingAt(
        Ring.Diameter_mm, Ring.Centre.X.Millimeters, Ring.Centre.Y.Millimeters);
}
