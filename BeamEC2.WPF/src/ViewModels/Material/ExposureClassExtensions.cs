using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Reporting;

namespace BeamEC2.WPF.ViewModels.Material;

public static class ExposureClassExtensions
{
    extension(ConcreteMaterial material)
    {
        /// <summary>
        /// The Swedish annexes (EKS 10 and its successors) set covers by life class.
        /// </summary>
        public bool IsSwedishNationalAnnexSelected => material.NationalAnnex is SwedishNationalAnnexEKS10;

        /// <summary>
        /// The Portland clinker content enters the minimum cover of the carbonation classes XC2 to XC4.
        /// </summary>
        public bool IsPortlandLimestonCementSelected =>
            material.ExposureClass_UpperEdge is ConcreteExposureClass.XC2 or ConcreteExposureClass.XC3 or ConcreteExposureClass.XC4
            || material.ExposureClass_LowerEdge is ConcreteExposureClass.XC2 or ConcreteExposureClass.XC3 or ConcreteExposureClass.XC4;

        /// <summary>
        /// Structural classes apply where covers are not set by the Swedish life classes.
        /// </summary>
        public bool IsStructuralClassSelected => !material.IsSwedishNationalAnnexSelected;
    }

    /// <summary>
    /// The line as inline MathJax for the HTML views.
    /// </summary>
    public static string ToStringForHtml(this LatexEquationLine line) => "\\(" + line.NormalLatex + "\\)";
}
