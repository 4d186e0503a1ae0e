using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>Compares a resistance worked here with the one the product's maker publishes.</summary>
public interface IPublishedResistance
{
    PublishedResistanceComparison ForShear(ShearCapacityResult ours);

    PublishedResistanceComparison ForMoment(CalcValue<Torque> ours, UlsDesignActions actions);
}
