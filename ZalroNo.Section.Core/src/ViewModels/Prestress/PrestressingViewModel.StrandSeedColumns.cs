using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.Core.ViewModels.Strands;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

public partial class PrestressingViewModel : ValidatableViewModelBase, IStrandRowEdits, IStrandPatternHost, IDisposable
{
    /// <summary>
    /// Yields each distinct seed column once, as {x, mirror} with x at or left of the axis. Columns
    /// are produced k pitches either side of the web centres nearest the axis, so the inner columns
    /// come first.
    /// </summary>
    private static IEnumerable<double[]> StrandSeedColumns(GeometryState geometry, double pitch)
    {
        var axisX = geometry.OverallWidth / 2;

        // A seed column and its mirror image about the section's vertical axis; a column on the
        // axis (to 0.1 mm) is its own mirror image, so one strand.
        double[] Column(double x) => Math.Round(x * 10) == Math.Round(axisX * 10) ? new[] { x } : new[] { x, 2 * axisX - x };

        // Web centres on or beyond either edge are ignored. With none left, the axis itself seeds
        // the columns.
        var centres = WebCentres(geometry)
            .Where(x => x > 0 && x < 2 * axisX).OrderBy(x => Math.Abs(x - axisX)).DefaultIfEmpty(axisX).ToList();
        var seen = new HashSet<long>();
        for (var k = 0; k * pitch <= axisX; k++)
        {
            foreach (var centre in centres)
            {
                // Example: width 1000, centre 300, pitch 100. At k = 1 this gives anchors 200 and
                // 400, so columns {200, 800} and {400, 600}.
                foreach (var anchor in new[] { centre - k * pitch, centre + k * pitch })
                {
                    if (anchor < 0 || anchor > geometry.OverallWidth)
                    {
                        continue;
                    }

                    // Drops a column that coincides, to 0.1 mm, with one already yielded.
                    var column = Column(Math.Min(anchor, 2 * axisX - anchor));
                    if (!seen.Add((long)Math.Round(column[0] * 10)))
                    {
                        continue;
                    }

                    yield return column;
                }
            }
        }
    }
}
