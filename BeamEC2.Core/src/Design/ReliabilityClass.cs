/*
 * Four reliability classes, passed to INationalAnnex.GetReliabilityClassFactor to get a factor.
 */
namespace BeamEC2.Core.Design;

public enum ReliabilityClass
{
    One,
    Two,
    Three,
    Four
}
