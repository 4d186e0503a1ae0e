namespace BeamEC2.Model.CodeCheck
{
    /// <summary>
    /// The result of one edge of a calculated section; no caller reads a member of it yet.
    /// </summary>
    public struct EdgeCalculationOutput
    {
    }
}
