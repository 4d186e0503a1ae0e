/*
 * Defines the span stage of the fluent builder. AddSpan takes a length, uses Simple supports
 * unless told otherwise, and returns IHasAddedSpanStage.
 */
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Model.Factories;
using UnitsNet;

namespace BeamEC2.Model
{
    public interface ISpanSelectionStage
    {
        IHasAddedSpanStage AddSpan(Length length, SupportType leftSupportType = SupportType.Simple, SupportType rightSupportType = SupportType.Simple);
    }
}
