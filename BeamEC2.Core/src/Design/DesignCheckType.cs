/*
 * Names the three kinds of design check: ULS, SLS and detailing.
 */
namespace BeamEC2.Core.Design;

public enum DesignCheckType
{
    ULS,
    SLS,
    Detailing,
}
