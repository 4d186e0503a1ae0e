/*
 * Checks a concrete material's exposure-class inputs with FluentValidation. MaxVctEkv must lie
 * strictly between 0 and 1, and must not exceed the limit that a fixed table gives for the
 * exposure classes on the upper and lower edges. The crack safety factor on each edge must be
 * positive. The global alias makes ExposureClass available across the whole project.
 */
global using ExposureClass = BeamEC2.Core.Material.Concrete.ExposureClass.Enums.ConcreteExposureClass;

using BeamEC2.Core.Material.Concrete;
using BeamEC2.WPF.ViewModels.Material;
using FluentValidation;
using System;
using System.Linq;

namespace BeamEC2.WPF.ViewModels.Material;

public class ExposureClassValidator : AbstractValidator<ConcreteMaterial>
{
    public ExposureClassValidator()
    {
        RuleFor(conc => conc.ExposureClassInputParameters.MaxVctEkv)
            .GreaterThan(0d)
            .LessThan(1d)
            .WithMessage("vct must greater than 0 and smaller than 1");

        // The limit is the smaller of the two edge lookups, so the stricter class governs: upper
        // XC3 (0.55) with lower XD1 (0.45) allows at most 0.45, and the message recomputes the
        // same figure.
        RuleFor(conc => conc.ExposureClassInputParameters.MaxVctEkv)
            .LessThanOrEqualTo(conc => Math.Min(GetMaximumAllowedVct(conc.ExposureClass_UpperEdge), GetMaximumAllowedVct(conc.ExposureClass_LowerEdge)))
            .WithMessage(conc => $"vct must be smaller than or equal to {Math.Min(GetMaximumAllowedVct(conc.ExposureClass_UpperEdge), GetMaximumAllowedVct(conc.ExposureClass_LowerEdge))}");

        RuleFor(conc => conc.ExposureClassUserdefParams_UpperEdge.CrackSafetyFactor)
            .GreaterThan(0d)
            .WithMessage("Crack Safety Factor must be greater than 0.");

        RuleFor(conc => conc.ExposureClassUserdefParams_LowerEdge.CrackSafetyFactor)
            .GreaterThan(0d)
            .WithMessage("Crack Safety Factor must be greater than 0.");
    }

    /// <summary>
    /// A class missing from the table throws ArgumentOutOfRangeException during validation instead
    /// of producing a failure message.
    /// </summary>
    private static double GetMaximumAllowedVct(ExposureClass exposureClass)
    {
        return exposureClass switch
        {
            ExposureClass.X0 => 0.9,
            ExposureClass.XC1 => 0.9,
            ExposureClass.XC2 => 0.6,
            ExposureClass.XC3 => 0.55,
            ExposureClass.XC4 => 0.55,
            ExposureClass.XD1 => 0.45,
            ExposureClass.XD2 => 0.45,
            ExposureClass.XD3 => 0.4,
            ExposureClass.XS1 => 0.45,
            ExposureClass.XS2 => 0.45,
            ExposureClass.XS3 => 0.4,
            _ => throw new ArgumentOutOfRangeException(nameof(exposureClass), exposureClass, null)
        };
    }
}
