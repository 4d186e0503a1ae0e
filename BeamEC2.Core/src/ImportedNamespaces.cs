// TSectionUpperEdgeTensionCalculations, NorwegianNationalAnnex2018 and
// LongitudinalReinforcementOption import these namespaces, which no file declares, and use no type
// from them. Declaring them lets those using directives resolve. All lie under BeamEC2.Core, so no
// name outside it is shadowed.
namespace BeamEC2.Core.ResultMessages.ResultMessage { }
namespace BeamEC2.Core.Sessions { }
namespace BeamEC2.Core.TorqueLoadAggregations { }
namespace BeamEC2.Core.TorqueLoadAggregator_SLS { }
namespace BeamEC2.Core.Utilities.Caching { }
namespace BeamEC2.Core.Utilities.Rounding { }
namespace BeamEC2.Core.Gecko.ExpressionHandling { }
namespace BeamEC2.Core.ISO31000 { }
namespace BeamEC2.Core.Logging { }
namespace BeamEC2.Core.Material.Reinforcement.Types { }
namespace BeamEC2.Core.Material.Reinforcement.Detailing.Types { }
namespace BeamEC2.Core.Material.Concrete.Types { }
namespace BeamEC2.Core.Domain.Actions { }
