namespace ZalroNo.Section.Analysis.Solvers;

/// <summary>What the equilibrium solver was given and where its bracket ended — the service-side nominal-flexure port attaches this to its DETAIL log line.</summary>
public readonly record struct NeutralAxisDiagnostics(double Lower, double Upper, double DepthTolerance, int MaxIterations, Exception? Inner);
