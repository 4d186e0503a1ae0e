using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.Services.Import;

using CadClosurePolicy = ZalroNo.Section.Cad.CadClosurePolicy;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
/// The outcome of asking a <see cref="ISectionDrawingReader"/> for a
/// drawing: the drawing itself, the statement that the drawing
/// declared no unit, or the failure to read it.
/// </summary>
public abstract record DrawingRead
{
    /// <summary>
    /// A private constructor limits subclasses to the three nested records, so Match's three cases
    /// cover every outcome.
    /// </summary>
    private DrawingRead() { }

    public abstract TResult Match<TResult>(
        Func<Read, TResult> read,
        Func<UnitNotStated, TResult> unitNotStated,
        Func<Failed, TResult> failed);

    /// <summary>
    /// Switch goes through Match with a throwaway 0, so the per-case dispatch lives only in the
    /// overrides.
    /// </summary>
    public void Switch(
        Action<Read> read,
        Action<UnitNotStated> unitNotStated,
        Action<Failed> failed) =>
        Match(
            r => { read(r); return 0; },
            u => { unitNotStated(u); return 0; },
            f => { failed(f); return 0; });

    /// <summary>What the reader brought back when it could.</summary>
    public sealed record Read(CadDrawing Drawing) : DrawingRead
    {
        /// <summary>
        /// How the drawing's unit was settled, declared or assumed,
        /// in the engineer-facing words.
        /// </summary>
        public string UnitNote => Drawing.Unit.Match(
            declared => SectionImportCopy.UnitDeclared(declared.Unit.Name),
            assumed => SectionImportCopy.UnitAssumed(assumed.Unit.Name));

        public override TResult Match<TResult>(
            Func<Read, TResult> read,
            Func<UnitNotStated, TResult> unitNotStated,
            Func<Failed, TResult> failed) => read(this);
    }

    /// <summary>The drawing declared no unit; the engineer chooses.</summary>
    public sealed record UnitNotStated() : DrawingRead
    {
        /// <summary>
        /// The note shown when the drawing states no unit.
        /// </summary>
        public string UnitNote => "This drawing does not say what unit its coordinates are in. Choose one.";

        public override TResult Match<TResult>(
            Func<Read, TResult> read,
            Func<UnitNotStated, TResult> unitNotStated,
            Func<Failed, TResult> failed) => unitNotStated(this);
    }

    /// <summary>The reader could not make sense of the file.</summary>
    public sealed record Failed(string Problem) : DrawingRead
    {
        public override TResult Match<TResult>(
            Func<Read, TResult> read,
            Func<UnitNotStated, TResult> unitNotStated,
            Func<Failed, TResult> failed) => failed(this);
    }

    /// <summary>
    /// Reads the drawing with the chosen layers and unit policy,
    /// snapping nearly closed boundaries
    /// (<see cref="CadClosurePolicy.SnapANearlyClosedBoundary"/>).
    /// A <see cref="CadUnitNotStatedException"/> becomes
    /// <see cref="UnitNotStated"/>; any other read error becomes
    /// <see cref="Failed"/>.
    /// </summary>
    public static DrawingRead Of(ISectionDrawingReader reader, string path, CadLayerSelection layers, ImportUnitChoice unit)
    {
        ArgumentNullException.ThrowIfNull(reader);
        // A blank or whitespace path is rejected here and never reaches the reader.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(layers);
        ArgumentNullException.ThrowIfNull(unit);

        CadReadOptions options = new()
        {
            Layers = layers,
            Units = unit.Policy,
            Closure = new CadClosurePolicy.SnapANearlyClosedBoundary(),
        };

        // Only these two exception types become outcomes; any other exception propagates to the
        // caller.
        try
        {
            return new Read(reader.Read(path, options));
        }
        catch (CadUnitNotStatedException)
        {
            // This carries no data; the engineer picks a unit and the drawing is read again under
            // that choice.
            return new UnitNotStated();
        }
        catch (CadReadException e)
        {
            // Only the message survives; the exception and its stack trace are dropped.
            return new Failed(e.Message);
        }
    }
}
