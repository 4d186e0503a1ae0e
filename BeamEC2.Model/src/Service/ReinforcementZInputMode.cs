/*
 * Offers two ways of entering a reinforcement z position: Center or FreeCover.
 */
namespace BeamEC2.Model.Service
{
    public enum ReinforcementZInputMode
    {
        Center,
        FreeCover
    }
}
