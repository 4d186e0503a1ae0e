/*
 * Filters every declared mode through IsSelectable, so Resultant and NotApplied can be chosen and
 * PerAxis cannot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Loads
{
    /// <summary>
    /// The minimum-eccentricity modes selectable on a fresh analysis.
    /// </summary>
    public static class MinimumEccentricityModes
    {
        /// <summary>
        /// A value matching none of the three arms throws a SwitchExpressionException rather than
        /// returning false.
        /// </summary>
        public static bool IsSelectable(MinimumEccentricityMode mode) => mode switch
        {
            MinimumEccentricityMode.Resultant or MinimumEccentricityMode.NotApplied => true,
            MinimumEccentricityMode.PerAxis => false,
        };

        /// <summary>
        /// The sequence is rebuilt on each read and follows the order Enum.GetValues returns.
        /// </summary>
        public static IEnumerable<MinimumEccentricityMode> Selectable => System.Enum.GetValues<MinimumEccentricityMode>().Where(IsSelectable);
    }
}
