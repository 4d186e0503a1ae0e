/*
 * Records which loadings a section sees before three months of age, namely the creep loading age
 * and the prestress transfer age. These cues are used only when the design code allows loading at
 * any age. The factories return null when neither age falls inside three months. As a result, any
 * instance that exists holds at least one age.
 */
namespace ZalroNo.Section.Core.Projections
{
    using System.Runtime.CompilerServices;
    using ZalroNo.Section.Core.State;
    using ZalroNo.Section.DesignCodes.Eurocode2.Versions;

    public sealed record EarlyLoadings
    {
        /// <summary>
        /// The comparisons are strictly less than, so an age of exactly 90 days is not treated as
        /// early.
        /// </summary>
        public const double ThreeMonths_days = 90.0;

        private readonly double?
            creepLoadingAge;
        private readonly double?
            transferAge;

        /// <summary>
        /// Private so that instances come only from InsideThreeMonths, which never builds one with
        /// both ages null.
        /// </summary>
        private EarlyLoadings(double? creepLoadingAge_days, double? transferAge_days)
        {
            this.creepLoadingAge = creepLoadingAge_days;
            this.transferAge = transferAge_days;
        }

        public double? CreepLoadingAge_days => this.creepLoadingAge;

        public double? TransferAge_days => this.transferAge;

        // Each cue stands alone: either site can declare a pre-three-month age (creep t0, transfer age),
        // and the listed values are the ones each site declares, regardless of what the other site declared.
        public static EarlyLoadings? Of(ApplicationState state) =>
            Against(state.DesignCode.DesignLoadingAge, state.CreepShrinkage, state.Prestressing);

        public static EarlyLoadings? Against(
            DesignLoadingAge designLoadingAge,
            CreepShrinkageState creep,
            PrestressingState prestress)
        {
            EarlyLoadings? loadings;

            switch (designLoadingAge)
            {
                // A design that assumes loading at three months or later reports no early
                // loadings, whatever ages the state holds.
                case DesignLoadingAge.AtLeastThreeMonths:
                    loadings = null;
                    break;
                case DesignLoadingAge.AnyAge:
                    loadings = InsideThreeMonths(creep, prestress);
                    break;
                default:
                    // An unrecognised enum value throws rather than silently reporting no early
                    // loading.
                    throw new SwitchExpressionException(designLoadingAge);
            }

            return loadings;
        }

        private static EarlyLoadings? InsideThreeMonths(CreepShrinkageState creep, PrestressingState prestress)
        {
            // The creep age counts only when creep is auto-calculated, since t0 is the loading age
            // used in that calculation.
            double? creepLoadingAge =
                creep.IsCreepAutoCalculation && creep.t0_days < ThreeMonths_days
                    ? creep.t0_days
                    : null;
            // The transfer age is read for every section but kept only when the section is
            // prestressed.
            double transferAge = prestress.TransferBasis.AgeAtTransfer_days;
            double? transferAge_days =
                prestress.IsPrestressed && transferAge < ThreeMonths_days
                    ? transferAge
                    : null;

            // When both ages are absent the result is null, so callers test for null rather than
            // inspecting the two properties.
            return creepLoadingAge.HasValue || transferAge_days.HasValue
                ? new EarlyLoadings(creepLoadingAge, transferAge_days)
                : null;
        }
    }
}
