/*
 * The two axis-pair conventions that section coordinates can be written in.
 */
namespace ZalroNo.Section.Core.Services;

public enum CoordinateConvention {
    YZ,
    XY,
}
