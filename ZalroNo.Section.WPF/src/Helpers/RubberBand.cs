namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// What one wheel notch asks of the scroller: where to scroll to, and how far to
/// stretch the content past the wall.
/// </summary>
internal readonly record struct ScrollStep(double ScrollTo, double Displacement);

/// <summary>
/// Rubber band overscroll — the rebound at the end of a scrollable surface modelled as
/// a physical thing being pulled: <c>y = Cmax(1 − e^(−x/Cmax))</c>. Close to the wall
/// one more notch moves the content almost one-to-one; the further it is pulled the
/// less each notch gives, asymptotically to Cmax and never past it. The pull —
/// <c>x = −Cmax·ln(1 − |y|/Cmax)</c> — is that same curve inverted, what has to be
/// pulled to produce the give already on screen.
/// </summary>
internal sealed class RubberBand
{
    /// <summary>
    /// The most the content surface stands proud of the wall: the asymptote of the
    /// give curve, which a notch or a drag approaches and never reaches.
    /// </summary>
    internal const double MaxGive_Px = 36;

    /// <summary>How far the content currently stands past the wall, opposite in sign to the pull.</summary>
    public double Displacement { get; private set; }

    /// <summary>
    /// The largest pull the band carries, in raw wheel pixels; the give at this pull is
    /// the most the band leaves on screen.
    /// </summary>
    private const double MaxPull_Px = 144;

    // The pull behind the current give, carried rather than recomputed from it, and
    // clamped at MaxPull_Px.
    private double _pull;

    /// <summary>
    /// One notch: a request against the current pull spends that pull first, the rest
    /// scrolls within the content's range, and whatever the range could not take is
    /// added to the pull, whose give becomes the new displacement.
    /// </summary>
    public ScrollStep OnWheel(double requestedPx, double verticalOffset, double scrollableHeight)
    {
        double toBand = requestedPx;

        // A request against the current pull unwinds it first; with no pull, Sign(0) differs but
        // nothing is spent.
        if (Math.Sign(toBand) != Math.Sign(_pull))
        {
            // E.g. pull 30, request −50: 30 is spent, pull becomes 0 and −20 is left to scroll.
            double spent = Math.Min(Math.Abs(toBand), Math.Abs(_pull)) * Math.Sign(toBand);
            _pull += spent;
            toBand -= spent;
        }

        // A negative scrollable height is treated as zero.
        double scrollTo = Math.Clamp(verticalOffset + toBand, 0, Math.Max(scrollableHeight, 0));
        // Whatever the range could not take joins the pull; e.g. at offset 0 a −50 request leaves
        // pull −50 and a displacement of 36(1 − e^(−50/36)) ≈ +27.0.
        _pull = Math.Clamp(_pull + toBand - (scrollTo - verticalOffset), -MaxPull_Px, MaxPull_Px);
        Displacement = -Give(_pull);

        return new ScrollStep(scrollTo, Displacement);
    }

    /// <summary>
    /// The surface stands where a drag reported it: the band adopts that displacement
    /// and inverts it into the pull that holds it there.
    /// </summary>
    public void Grab(double displacement)
    {
        // A displacement beyond Give(144) ≈ 35.3 is read as the full 144 px pull.
        _pull = Pull(-displacement);
        Displacement = displacement;
    }

    public double Release()
    {
        // The displacement before the reset is returned so the caller can settle the content from
        // there.
        double settleFrom = Displacement;

        _pull = 0;
        Displacement = 0;
        return settleFrom;
    }

    // y = Cmax(1 − e^(−x/Cmax)): the rebound's curve, MaxGive_Px the asymptote it never reaches.
    private static double Give(double pull) => Math.Sign(pull) * MaxGive_Px * (1 - Math.Exp(-Math.Abs(pull) / MaxGive_Px));

    // x = −Cmax·ln(1 − |y|/Cmax): that same curve inverted, the pull that produces the give y.
    // |y| is clamped to the give at MaxPull_Px, so ln never takes zero or a negative.
    private static double Pull(double give) => -Math.Sign(give) * MaxGive_Px * Math.Log(1 - Math.Min(Math.Abs(give), Give(MaxPull_Px)) / MaxGive_Px);
}
