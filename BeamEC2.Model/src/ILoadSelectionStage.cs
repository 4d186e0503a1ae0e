using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Model.Factories;
using BeamEC2.Model.Service;
using System.Linq;
using UnitsNet;

namespace BeamEC2.Model
{
    /// <summary>
    /// Builder step that fixes the concrete material before loads are added.
    /// </summary>
    public interface IMaterialSelectionStage
    {
        ILoadSelectionStage WithDefaultConcreteMaterial();
        ILoadSelectionStage WithCustomConcreteMaterial(Core.Material.Concrete.ConcreteMaterial custom);
    }

    /// <summary>
    /// Also derives from IBeamCreationStage, so Create can be called without choosing settings.
    /// </summary>
    public interface ICalculationSettingsStage : IBeamCreationStage
    {
        /// <summary>
        /// Selects the default calculation settings for the beam model. As defined in the <see cref="BeamModel.DefaultCalculationSettings"/>
        /// </summary>
        IBeamCreationStage WithDefaultCalculationSettings();

        /// <summary>
        /// Selects custom calculation settings for the beam model, by specifying the calculation settings on the <paramref name="considerShrinkageInStressCalculations"/> and the <paramref name="considerAllSectionsCracked"/> settings.
        /// </summary>
        /// <param name="considerShrinkageInStressCalculations">true or false</param>
        /// <param name="considerAllSectionsCracked">true or false</param>
        IBeamCreationStage WithCustomCalculationSettings(bool considerShrinkageInStressCalculations = false, bool considerAllSectionsCracked = false);
    }

    /// <summary>
    /// The load stage also exposes reinforcement, settings and creation, so loads, reinforcement
    /// and settings are all optional steps before Create.
    /// </summary>
    public interface ILoadSelectionStage : IReinforcementSelectionStage, ICalculationSettingsStage, IBeamCreationStage
    {
        /// <summary>
        /// Adds one generic (<paramref name="duration"/>) load case to the beam model.
        /// </summary>
        /// <param name="duration">A value from the <see cref="LoadCaseDuration"/> enum.</param>
        /// <param name="psi0">Value associated with the load case that is used in ULS load combinations.</param>
        /// <param name="psi1">Value associated with the load case that is used in ACC load combinations (accidental).</param>
        /// <param name="psi2">Value associated with the load case that is used in SLS load combinations (quasi permanent).</param>
        IHasAddedLoadStage AddLoadCase(LoadCaseDuration duration = LoadCaseDuration.Permanent, double psi0 = 1, double psi1 = 1, double psi2 = 1);

        /// <summary>
        /// Adds a generic point load to the beam model with representing one or more load cases from the backend.
        /// </summary>
        /// <param name="amplitude">The sign of the amplitude decides the direction. Positive values points vertically upwards.</param>
        /// <param name="x">Position (arm) from the left end of the first (leftmost) span of the beam.</param>
        IHasAddedLoadStage AddPointLoad(Force amplitude, Length x);

        /// <summary>
        /// Adds a generic point moment to the beam model with representing one or more load cases from the backend.
        /// </summary>
        /// <param name="x">Position (arm) from the left end of the first (leftmost) span of the beam.</param>
        IHasAddedLoadStage AddPointMoment(Torque amplitude, Length x);

        /// <summary>
        /// Adds a generic uniform load to the beam model with representing one or more load cases from the backend.
        /// </summary>
        IHasAddedLoadStage AddUniformLoad(ForcePerLength amplitude);

        /// <summary>
        /// Adds a generic uniform load to the beam model with representing one or more load cases from the backend.
        /// </summary>
        /// <param name="amplitude">The sign of the amplitude decides the direction. Positive values points vertically upwards.</param>
        /// <param name="x0">Start position (arm) from the left end of the first (leftmost) span of the beam to the applied load.</param>
        /// <param name="x1">End position (arm) from the left end of the first (leftmost) span of the beam to the applied load.</param>
        IHasAddedLoadStage AddUniformLoad(ForcePerLength amplitude, Length x0, Length x1);

        /// <summary>
        /// Adds a generic trapezoidal load to the beam model with representing one or more load cases from the backend.
        /// </summary>
        /// <param name="q0">The sign of the amplitude decides the direction. Positive values points vertically upwards.</param>
        /// <param name="q1">The sign of the amplitude decides the direction. Positive values points vertically upwards.</param>
        /// <param name="x0">Start position (arm) from the left end of the first (leftmost) span of the beam to the applied load.</param>
        /// <param name="x1">End position (arm) from the left end of the first (leftmost) span of the beam.</param>
        IHasAddedLoadStage AddTrapezoidalLoad(ForcePerLength q0, ForcePerLength q1, Length x0, Length x1);
    }

    /// <summary>
    /// Each method adds one combination and returns to the reinforcement stage, so only one
    /// combination can be picked before moving on unless AddAllCombinations is used.
    /// </summary>
    public interface ILoadCombSelectionStage
    {
        IReinforcementSelectionStage Add610Combination();
        IReinforcementSelectionStage Add610abCombination();
        IReinforcementSelectionStage Add611Combination();
        IReinforcementSelectionStage Add614Combination();
        IReinforcementSelectionStage Add615Combination();
        IReinforcementSelectionStage Add616Combination();
        IReinforcementSelectionStage AddAllCombinations();
    }

    /// <summary>
    /// DesignReinforcement ends the chain, while the Provide methods start a sub-chain that comes
    /// back here, so several reinforcement zones can be given one after another.
    /// </summary>
    public interface IReinforcementSelectionStage : ICalculationSettingsStage, IBeamCreationStage
    {
        IBeamCreationStage DesignReinforcement();
        ISelectReinforcementZCoordinate ProvideReinforcementUpperEdge();
        ISelectReinforcementZCoordinate ProvideReinforcementLowerEdge();
    }

    /// <summary>
    /// The vertical bar position is given either as an effective height or as a distance from the
    /// edge.
    /// </summary>
    public interface ISelectReinforcementZCoordinate
    {
        ISelectReinforcementArea WithEffectiveHeight(Length length);
        ISelectReinforcementArea FromEdge(Length length);
    }

    /// <summary>
    /// Area is given either as an absolute area or as a ratio rho.
    /// </summary>
    public interface ISelectReinforcementArea
    {
        ISelectReinforcementXCoordinates WithReinforcementArea(Area area);
        ISelectReinforcementXCoordinates WithReinforcementRatio(double rho);
    }

    /// <summary>
    /// Each choice returns to the reinforcement stage, so both edges and several zones can be
    /// chained.
    /// </summary>
    public interface ISelectReinforcementXCoordinates
    {
        IReinforcementSelectionStage EntireBeam();
        IReinforcementSelectionStage WithXCoordinates(Length start, Length end);
    }
}
