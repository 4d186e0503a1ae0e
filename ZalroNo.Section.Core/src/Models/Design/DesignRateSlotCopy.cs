namespace ZalroNo.Section.Core.Models.Design;

/// <summary>The labels of the design's rate slots, in the popup and on the card.</summary>
public static class DesignRateSlotCopy {
    /// <summary>
    /// The popup labels name only the material. The card labels also say rate or price, since the
    /// card carries both kinds.
    /// </summary>
    public const string ReinforcementInPopup = "Reinforcement";
    public const string ConcreteInPopup = "Concrete";
    public const string SteelCo2OnCard = "Reinforcing steel rate";
    public const string ConcreteCo2OnCard = "Concrete rate";
    public const string SteelCostOnCard = "Reinforcing steel price";
    public const string ConcreteCostOnCard = "Concrete price";
}
