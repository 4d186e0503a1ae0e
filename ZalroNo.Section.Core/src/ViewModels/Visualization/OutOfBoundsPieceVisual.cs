using System;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Visualization;

/// <summary>
/// Visual for a rebar piece that lies outside the section footprint.
/// </summary>
public partial class OutOfBoundsPieceVisual : ReactiveObject, IPositionedVisual
{
    /// <summary>
    /// Fixed at construction; only the position and diameter below change afterwards.
    /// </summary>
    public Guid Id { get; }

    [Reactive] private double _left;
    [Reactive] private double _top;
    [Reactive] private double _diameter;

    public OutOfBoundsPieceVisual(Guid id, double left, double top, double diameter)
    {
        Id = id;
        // Backing fields are set directly, so construction raises no change notifications. Later
        // updates go through the generated properties.
        _left = left;
        _top = top;
        _diameter = diameter;
    }
}
