/*
 * Holds an x/y value for chart series; the constructor sets Coordinate from X and Y, though
 * Coordinate and MetaData stay settable.
 */
using LiveChartsCore.Kernel;

namespace BeamEC2.WPF.Helpers;

public sealed class DataPoint : IChartEntity {

  public DataPoint(double x, double y) {
    X = x;
    Y = y;
    Coordinate = new Coordinate(X, Y);
  }

  public double X { get; }
  public double Y { get; }

  public Coordinate Coordinate { get; set; }
  public ChartEntityMetaData? MetaData { get; set; }

  public override string ToString() => $"DataPoint ({X:0.0}, {Y:0.0})";
}
