/*
 * Holds one label's final position, anchor offset and whether it moved from its desired spot.
 */
using System.Windows;

namespace ZalroNo.UI.Visualization
{
    public sealed record LabelPlacement (string Id, Point Position, Vector AnchorShift, bool MovedFromDesired);
}
