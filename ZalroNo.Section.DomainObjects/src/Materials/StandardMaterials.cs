using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// The materials the program ships: the EN 1992-1-1 concrete strength classes, the published
/// reinforcement grades, and the analysis materials built from a grade.
/// </summary>
public static partial class StandardMaterials
{
    public static partial class Concrete
    {
        /// <summary>The density of normal-weight plain concrete; the reinforcement is modelled on its own.</summary>
        private static readonly Density MeanDensity = Density.FromKilogramsPerCubicMeter(2400);

        /// <summary>Tolerance within which a strength matches a listed class.</summary>
        private const double StrengthMatchTolerance_MPa = 1e-6;

        /// <summary>The standard classes, C20/25 to C50/60, ascending.</summary>
        public static IReadOnlyList<ConcreteGrade> Grades { get; } =
        [
            ConcreteGrade.CodeDerived("C20/25", 20),
            ConcreteGrade.CodeDerived("C25/30", 25),
            ConcreteGrade.CodeDerived("C30/37", 30),
            ConcreteGrade.CodeDerived("C35/45", 35),
            ConcreteGrade.CodeDerived("C40/50", 40),
            ConcreteGrade.CodeDerived("C45/55", 45),
            ConcreteGrade.CodeDerived("C50/60", 50),
        ];

        /// <summary>The standard class of this name, or <see langword="null"/>.</summary>
        public static ConcreteGrade? Named(string name) =>
            Grades.FirstOrDefault(g => g.Name == name);

        /// <summary>The characteristic strength of the standard class of this name, MPa, or <see langword="null"/>.</summary>
        public static double? PublishedFck(string name) => Named(name)?.Fck_MPa;

        /// <summary>
        /// The standard class of strength <paramref name="fck"/>; a strength no class lists gets a grade of its
        /// own, its properties read from Table 3.1 or its expressions.
        /// </summary>
        public static ConcreteGrade GradeFor(Pressure fck)
        {
            double fck_MPa = fck.Megapascals;
            return Grades.FirstOrDefault(g => Math.Abs(g.Fck_MPa - fck_MPa) <= StrengthMatchTolerance_MPa)
                   ?? ConcreteGrade.CodeDerived(FormattableString.Invariant($"C{fck_MPa:0.##}"), fck_MPa);
        }

        /// <summary>
        /// The grade a concrete stands at when its strength, mean tensile strength and modulus are those at an
        /// age (EN 1992-1-1 §3.1.2): the grade of strength <paramref name="fck"/>, with the two other values stated.
        /// </summary>
        public static ConcreteGrade GradeFor(Pressure fck, Pressure fctm, Pressure ecm) =>
            GradeFor(fck) with
            {
                FctmOverride = new MaterialOverride<double>.Published(fctm.Megapascals, AgeClause),
                EcmOverride = new MaterialOverride<double>.Published(ecm.Gigapascals, AgeClause),
            };

        private const string AgeClause = "EC2 §3.1.2";

        /// <summary>
        /// The analysis concrete of <paramref name="grade"/>: linear at the secant modulus in service, and the
        /// <paramref name="ulsBlock"/> at the design strength <paramref name="fcd"/> at the ultimate limit state.
        /// The design tensile strength takes α_ct = 1.0.
        /// </summary>
        public static DomainObjects.Materials.Concrete Create(
            ConcreteGrade grade,
            DesignCompressiveStrength fcd,
            ConcreteUlsBlock ulsBlock,
            Pressure secantModulus)
        {
            StressStrainProfile ultimate = ulsBlock switch
            {
                ConcreteUlsBlock.ParabolaRectangle p => ParabolaRectangle(fcd, p, secantModulus),
                ConcreteUlsBlock.Rectangular r => RectangularStressBlock.CreateEurocode2(
                    fcd, r.Eta, r.Lambda, r.NarrowingZoneReduction,
                    grade.EpsilonCu3_Permille.Value / 1000.0, secantModulus,
                    ParabolaRectangle(fcd, r.ShortOfUltimate, secantModulus)),
                _ => throw new ArgumentOutOfRangeException(nameof(ulsBlock)),
            };

            var fctm = Pressure.FromMegapascals(grade.Fctm_MPa.Value);
            var fctk005 = Pressure.FromMegapascals(grade.Fctk005_MPa.Value);
            return new DomainObjects.Materials.Concrete(
                ConcreteLinearProfile.Create(secantModulus),
                ultimate,
                fctm,
                fctk005,
                fctk005 / fcd.GammaC,
                MeanDensity);
        }

        private static ParabolicRectangularProfile ParabolaRectangle(
            DesignCompressiveStrength fcd, ConcreteUlsBlock.ParabolaRectangle shape, Pressure secantModulus) =>
            ParabolicRectangularProfile.CreateEurocode2(fcd, shape.EpsilonC2, shape.EpsilonCu2, shape.N, secantModulus);
    }

    public static partial class Reinforcement
    {
        /// <summary>The grade new reinforcement takes: B500B, ductility class B.</summary>
        public static ReinforcementGrade Default { get; } =
            ReinforcementGrade.CodeDerived("B500B", 500, new DuctilityClass.B(), BondType.HighBond) with
            {
                Forming = ReinforcementForming.HeatTreated.Anonymous,
            };

        /// <summary>Every grade of the shipped reinforcement libraries, with its library.</summary>
        public static IReadOnlyList<PublishedGrade> Catalogue { get; } =
        [
            new(ReinforcementGrade.CodeDerived("B500A", 500, new DuctilityClass.A(), BondType.HighBond), BuiltInReinforcementLibraries.Eurocode2),
            new(Default, BuiltInReinforcementLibraries.Eurocode2),
            new(ReinforcementGrade.CodeDerived("B500C", 500, new DuctilityClass.C(), BondType.HighBond), BuiltInReinforcementLibraries.Eurocode2),
            new(Formed(ReinforcementGrade.CodeDerived("K500C-T", 500, new DuctilityClass.C(), BondType.HighBond), ReinforcementForming.HeatTreated.Anonymous),
                BuiltInReinforcementLibraries.SsEn10080),
            new(Unclassified("Ks 600S", 600, BondType.HighBond, 3.0, 1.08, Bbk04Strain), BuiltInReinforcementLibraries.Bbk04),
            new(Unclassified("Ss 260S", 260, BondType.Plain, 3.0, 1.08, Bbk04Strain), BuiltInReinforcementLibraries.Bbk04),
            new(Unclassified("Ks 60", 590, BondType.HighBond, 3.0, 1.1, Nr1988Strain), BuiltInReinforcementLibraries.Nr1988),
            new(Unclassified("Ks 40 (6-16 mm)", 390, BondType.HighBond, 3.0, 1.1, Nr1988Strain), BuiltInReinforcementLibraries.Nr1988),
            new(Unclassified("Ks 40 (16-25 mm)", 370, BondType.HighBond, 3.0, 1.1, Nr1988Strain), BuiltInReinforcementLibraries.Nr1988),
            new(Unclassified("Ks 40 (25-32 mm)", 350, BondType.HighBond, 3.0, 1.1, Nr1988Strain), BuiltInReinforcementLibraries.Nr1988),
            new(Unclassified("Ss 22", 220, BondType.Plain, 3.0, 1.1, Nr1988Strain), BuiltInReinforcementLibraries.Nr1988),
        ];

        private const string Bbk04Strain = "BBK 04 §7.3.1";
        private const string Nr1988Strain = "NR 1988 §6:6632";

        private static ReinforcementGrade Formed(ReinforcementGrade grade, ReinforcementForming forming) =>
            grade with { Forming = forming };

        /// <summary>A hot-rolled grade whose strain and hardening ratio are the minimums its regulation states.</summary>
        private static ReinforcementGrade Unclassified(
            string name, double fyk_MPa, BondType bond, double epsilonUk_Percent, double hardeningRatio, string reference) =>
            Formed(
                ReinforcementGrade.CodeDerived(name, fyk_MPa,
                    new DuctilityClass.Unclassified
                    {
                        SuppliedEpsilonUk_Percent = epsilonUk_Percent,
                        SuppliedHardeningRatio = hardeningRatio,
                        SourceReference = reference,
                    },
                    bond),
                ReinforcementForming.HotRolled.Anonymous);

        /// <summary>
        /// The analysis steel of the model's grade at the partial factor <paramref name="gammaS"/>: the design
        /// yield strength in tension and the design compressive strength, read for the grade's forming under
        /// <paramref name="source"/>, in compression.
        /// </summary>
        public static SteelBar Create(SteelUlsModel model, ColdWorkedCompressionSource source, double gammaS)
        {
            var grade = model.Grade;
            var fyk = Pressure.FromMegapascals(grade.Fyk_MPa);
            var es = Pressure.FromGigapascals(grade.Es_GPa.Value);
            var fsck = ReinforcementCompressiveStrength.For(grade, source).Fsck.Value;

            SteelStressStrainProfile profile = model switch
            {
                SteelUlsModel.ElasticPlastic => SteelElasticPlastic.CreateEurocode2(
                    fyk, gammaS, es, grade.EpsilonUk_Percent.Value / 100.0, fsck),
                SteelUlsModel.InclinedHardening hardening => SteelInclinedHardening.CreateEurocode2(
                    fyk, gammaS, es, hardening.Branch, fsck),
                _ => throw new ArgumentOutOfRangeException(nameof(model)),
            };

            return new SteelBar(profile);
        }
    }

    /// <summary>
    /// How the reinforcement's design curve runs past the yield (EN 1992-1-1 §3.2.7(2)).
    /// </summary>
    public abstract record SteelUlsModel(ReinforcementGrade Grade)
    {
        /// <summary>A horizontal top branch, with no strain limit to check.</summary>
        public sealed record ElasticPlastic(ReinforcementGrade Grade) : SteelUlsModel(Grade);

        /// <summary>An inclined top branch up to the strain limit ε_ud.</summary>
        public sealed record InclinedHardening(ReinforcementGrade Grade, InclinedTopBranch Branch) : SteelUlsModel(Grade)
        {
            /// <summary>
            /// The inclined branch of <paramref name="grade"/> under the national annex's strain limit, or
            /// <see langword="null"/> where the annex tabulates no branch end for the grade's ductility.
            /// </summary>
            public static InclinedHardening? For(ReinforcementGrade grade, InclinedBranchStrainLimit strainLimit) =>
                InclinedTopBranch.Of(grade, strainLimit) is { } branch ? new InclinedHardening(grade, branch) : null;
        }
    }
}
