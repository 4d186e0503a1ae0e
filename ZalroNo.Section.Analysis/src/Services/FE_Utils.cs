/*
 * Supplies Gauss rules for linear triangles and evaluates their shape functions and Jacobian
 * determinant at a sample point; each rule's weights sum to the reference triangle's area of 1/2.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace ZalroNo.Section.Analysis.Services;

public static class FE_Utils
{
    static FE_Utils()
    {
        OneGaussPoint = new GaussPoint(0.5, 1.0 / 3.0, 1.0 / 3.0);
        ThreeGaussPoints = [
             new GaussPoint(1.0 / 6.0, 1.0 / 6.0, 1.0 / 6.0),
             new GaussPoint(1.0 / 6.0, 2.0 / 3.0, 1.0 / 6.0),
             new GaussPoint(1.0 / 6.0, 1.0 / 6.0, 2.0 / 3.0)
        ];
        // Shape-function derivatives by xi (column 0) and eta (column 1); they are constant, so
        // the Jacobian is the same at every point.
        Dn = Matrix<double>.Build.DenseOfArray(
            new double[,]
            {
                { -1, -1 },
                {  1,  0 },
                {  0,  1 }
            }
        );
    }

    public static GaussPoint OneGaussPoint;
    public static List<GaussPoint> ThreeGaussPoints;

    private static readonly Matrix<double> Dn;

    public static (Vector<double> N, double detJ) GetShapeFunction(Matrix<double> coords, GaussPoint gp)
    {
        // coords needs one column per node; with x and y rows, the product is the 2×2 Jacobian.
        var jacobian = coords.Multiply(Dn);
        var detJ = jacobian.Determinant();

        // At the one-point rule's (1/3, 1/3), each value is 1/3.
        var N = Vector<double>.Build.Dense([1.0 - gp.xi - gp.eta, gp.xi, gp.eta]);

        return (N, detJ);
    }
}
