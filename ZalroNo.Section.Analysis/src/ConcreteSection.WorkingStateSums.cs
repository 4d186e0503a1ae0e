/*
 * Declares private helper enums and a struct of running totals for ConcreteSection: N, Mx and My,
 * their absolute sums, separate compression and tension parts, and six K terms.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using Serilog;
using System.Numerics;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Analysis
{
   public partial class ConcreteSection
   {
      private enum EnvelopeSide { Inside, Outside, Unknown }

      private enum SliceCrossing { Rising, Falling, Touching }

      private struct WorkingStateSums
      {
         public double N, Mx, My, AbsoluteN, AbsoluteM;
         public double CompressionN, CompressionMx, CompressionMy, TensionN, TensionMx, TensionMy;
         /// <summary>
         /// The K indices 00, 01, 02, 11, 12 and 22 cover only the upper triangle, so these six
         /// fields can hold a symmetric 3x3 matrix.
         /// </summary>
         public double K00, K01, K02, K11, K12, K22;
      }
   }
}
