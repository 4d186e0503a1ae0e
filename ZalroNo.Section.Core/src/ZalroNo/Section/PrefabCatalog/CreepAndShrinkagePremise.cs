using System;

namespace ZalroNo.Section.PrefabCatalog
{
    /// <summary>
    /// One stage's creep coefficient and shrinkage strain, together with the source they came from.
    /// </summary>
    public sealed record CreepAndShrinkagePremise
    {
        /// <summary>
        /// Final creep coefficient the catalog wrote for this stage.
        /// </summary>
        public required double CreepCoefficient { get; init; }

        /// <summary>
        /// Total shrinkage strain <c>&#949;sh</c>, in permille, the
        /// catalog wrote for this stage.
        /// </summary>
        public required double ShrinkageStrain_Permille { get; init; }

        /// <summary>
        /// Where the catalog got the two figures. Required: a premise
        /// nobody can trace back to a source must not be constructible.
        /// </summary>
        public required string Citation { get; init; }

        /// <summary>
        /// Constant-for-constant equality on the two figures, which is
        /// the question the classification actually asks. Spelled as a
        /// named method rather than reached for through <see cref="Equals"/>,
        /// because <see cref="Equals"/> is the record's compiler-written
        /// structural equality (and would also compare <see cref="Citation"/>).
        /// </summary>
        public bool SameFiguresAs(CreepAndShrinkagePremise other)
        {
            // A null argument throws ArgumentNullException here rather than NullReferenceException
            // on the next line.
            ArgumentNullException.ThrowIfNull(other);

            // double.Equals compares exactly, so 2.0 and 2.0000001 count as different. Unlike ==,
            // it treats NaN as equal to NaN, so two NaN figures count as the same.
            return CreepCoefficient.Equals(other.CreepCoefficient)
                && ShrinkageStrain_Permille.Equals(other.ShrinkageStrain_Permille);
        }
    }
}
