/*
 * Names three positions in a section: left, middle and right.
 */
namespace BeamEC2.Utilities;

public enum SectionSide {
    Left,
    Middle,
    Right
}
