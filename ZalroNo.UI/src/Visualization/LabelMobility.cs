/*
 * Four label mobility values: pinned, anchored, mobile and movable anchor.
 */
namespace ZalroNo.UI.Visualization;

public enum LabelMobility
{
    Pinned,
    Anchored,
    Mobile,
    MovableAnchor
}
