/*
 * Checks that one dispatched edit is undone back to the new project's rectangle and then redone to
 * the edited one.
 */
using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Tests;

public sealed class UndoRedoTests
{
    [Fact]
    public void AnEditIsUndoneAndRedone()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        store.LoadState(ApplicationState.CreateDefault(), new SessionOrigin.NewProject());

        store.DispatchImmediate(EditDescriptors.AssistantSetRectangularDimensions(),
            s => s.WithGeometry(RectangularGeometryState.Create(250, 450)));
        Assert.Equal(RectangularGeometryState.Create(250, 450), store.CurrentState.Geometry);

        // A single Undo reverts the whole dispatched edit.
        store.Undo();
        // Back to the new project's 300 × 500 rectangle.
        Assert.Equal(RectangularGeometryState.Create(300, 500), store.CurrentState.Geometry);

        store.Redo();
        Assert.Equal(RectangularGeometryState.Create(250, 450), store.CurrentState.Geometry);
    }
}
