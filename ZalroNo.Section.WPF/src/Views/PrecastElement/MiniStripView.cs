using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;
namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>One axis's reading as a strip: the slab, its failing cells filled and hatched, the
/// supports ticked beneath with 0 and L at the ends. Geometry from Cells as measured: the strip
/// is to scale (the outline end to end) and the tooltip reads the cell under the mouse.</summary>
public sealed class MiniStripView : FrameworkElement
{
    const double HatchPitch = 4d;
    /// <summary>
    /// A failing cell narrower than this many pixels is widened to it, so a short failure still
    /// shows at any scale.
    /// </summary>
    const double ShortestFail = 6d;
    const double StripHeight = 14;
    const double TickLength = 4;

    /// <summary>
    /// A new strip can change the longest length, so the whole overview rescales, not only this
    /// strip.
    /// </summary>
    public static readonly DependencyProperty StripProperty = DependencyProperty.Register( nameof( Strip ), typeof( EnvelopeStrip ), typeof( MiniStripView ), new FrameworkPropertyMetadata( EnvelopeStrip.Empty, FrameworkPropertyMetadataOptions.AffectsRender, ( element, _ ) => ((MiniStripView)element).Rescale() ) );
    public static readonly DependencyProperty Longest_mProperty = DependencyProperty.Register( nameof( Longest_m ), typeof( double ), typeof( MiniStripView ), new FrameworkPropertyMetadata( 0d, FrameworkPropertyMetadataOptions.AffectsRender ) );
    const double ShortestStrip = 24;

    readonly ToolTip _reading = new ToolTip { Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse };

    public MiniStripView()
    {
        Focusable = false;
        ToolTip = _reading;
        // Zero delays let the reading follow the mouse from cell to cell with no wait.
        ToolTipService.SetInitialShowDelay( this, 0 );
        ToolTipService.SetBetweenShowDelay( this, 0 );
        Loaded += ( _, _ ) => Rescale();
        // With no reading under the mouse, the opening is cancelled instead of showing an empty
        // tooltip.
        ToolTipOpening += ( _, e ) => { if( _reading.Content is null ) e.Handled = true; };
    }

    public EnvelopeStrip Strip { get => (EnvelopeStrip)GetValue( StripProperty ); set => SetValue( StripProperty, value ); }

    /// <summary>The longest strip in the whole overview: the element's own length is read against
    /// IT, so correspondence by position is true up and down the card. 0 → the strip stands
    /// at natural length (one strip alone anywhere).</summary>
    public double Longest_m { get => (double)GetValue( Longest_mProperty ); set => SetValue( Longest_mProperty, value ); }

    /// <summary>
    /// Taken from the last cell's end, so Cells are expected in order along the element; 0 when
    /// there are none.
    /// </summary>
    public double Length_m { get => ( Strip.Cells is { IsDefaultOrEmpty: false } cells ? cells[ ^1 ].To_m : 0 ); }

    /// <summary>The pixels the strip body occupies: its own length against the longest, never
    /// shorter than the shortest strip (or the whole width, where that is less) — so the whole
    /// set reads to scale and what fits reads whole.</summary>
    double DrawnWidth => Longest_m > 0 && Length_m > 0
        ? Math.Max( Math.Min( ShortestStrip, ActualWidth - 1 ), ( ActualWidth - 1 ) * Math.Min( 1, Length_m / Longest_m ) )
        : ActualWidth - 1;

    /// <summary>
    /// Looks upward from the parent; without an OverviewTable ancestor this does nothing.
    /// </summary>
    void Rescale()
    {
        // The owning overview rescales its strips together.
        ElementTree.SelfAndAncestors( ElementTree.ParentOf( this ) ).OfType<OverviewTable>().FirstOrDefault()?.Rescale();
    }

    /// <summary>Every point of the element takes the mouse, so the tooltip reads the cells
    /// anywhere over it.</summary>
    protected override HitTestResult HitTestCore( PointHitTestParameters hitTestParameters )
        => new PointHitTestResult( this, hitTestParameters.HitPoint );

    protected override void OnMouseMove( System.Windows.Input.MouseEventArgs e )
    {
        base.OnMouseMove( e );
        var at = e.GetPosition( this );
        _reading.Content = ReadingAt( at.X );
        // Mouse placement puts the tooltip at the pointer. The offset is nudged and set back, so
        // an open tooltip is placed again at the pointer as it moves.
        _reading.HorizontalOffset = 13;
        _reading.HorizontalOffset = 12;
        _reading.VerticalOffset = 22;
        // Closes an open tooltip once the mouse moves past the cells.
        if( _reading.Content is null ) _reading.IsOpen = false;
    }

    /// <summary>What the reader holds at this x — one cell's line, or null where there is none.</summary>
    public string? ReadingAt( double x_px )
    {
        var strip = Strip;
        if( strip.Cells.IsDefaultOrEmpty ) return null;
        // Guards the divisions below against a zero width or zero length.
        if( ActualWidth <= 2 || strip.Cells[ ^1 ].To_m <= 0 ) return null;
        if( x_px - 0.5 > DrawnWidth ) return null;                          // the tail beyond its own length
        // Pixels to metres, offset by the 0.5 the strip starts at: x 50.5 px over a 100 px strip
        // of 6 m gives 3 m.
        var x_m = Math.Clamp( ( x_px - 0.5 ) / DrawnWidth, 0, 1 ) * strip.Cells[ ^1 ].To_m;
        // At a shared boundary both cells match, and the earlier one wins.
        var at = strip.Cells.ToList().FindIndex( cell => x_m >= cell.From_m && x_m <= cell.To_m );
        // Readings run parallel to Cells; a cell without a matching reading gives no tooltip.
        return at >= 0 && at < strip.Readings.Length ? strip.Readings[ at ] : null;
    }

    // Theme colours the caller passes, as dependency properties a template or DynamicResource binds;
    // the drawing reads these.
    public Brush? Slab { get => (Brush?)GetValue( SlabProperty ); set => SetValue( SlabProperty, value ); }
    public Brush? Ink { get => (Brush?)GetValue( InkProperty ); set => SetValue( InkProperty, value ); }
    public Brush? Outline { get => (Brush?)GetValue( OutlineProperty ); set => SetValue( OutlineProperty, value ); }
    public Brush? FailFill { get => (Brush?)GetValue( FailFillProperty ); set => SetValue( FailFillProperty, value ); }
    public Brush? FailHatch { get => (Brush?)GetValue( FailHatchProperty ); set => SetValue( FailHatchProperty, value ); }
    public FontFamily Font { get => (FontFamily)GetValue( FontProperty ); set => SetValue( FontProperty, value ); }
    public double Size { get => (double)GetValue( SizeProperty ); set => SetValue( SizeProperty, value ); }
    /// <summary>
    /// Brushes default to null, and a null brush leaves its part undrawn.
    /// </summary>
    public static readonly DependencyProperty InkProperty = Brushed( nameof( Ink ) );
    public static readonly DependencyProperty FontProperty = DependencyProperty.Register( nameof( Font ), typeof( FontFamily ), typeof( MiniStripView ), new FrameworkPropertyMetadata( SystemFonts.MessageFontFamily, FrameworkPropertyMetadataOptions.AffectsRender ) );
    public static readonly DependencyProperty SizeProperty = DependencyProperty.Register( nameof( Size ), typeof( double ), typeof( MiniStripView ), new FrameworkPropertyMetadata( 11d, FrameworkPropertyMetadataOptions.AffectsRender ) );
    public static readonly DependencyProperty SlabProperty = Brushed( nameof( Slab ) );
    public static readonly DependencyProperty OutlineProperty = Brushed( nameof( Outline ) );
    public static readonly DependencyProperty FailFillProperty = Brushed( nameof( FailFill ) );
    public static readonly DependencyProperty FailHatchProperty = Brushed( nameof( FailHatch ) );

    static DependencyProperty Brushed( string name ) => DependencyProperty.Register( name, typeof( Brush ), typeof( MiniStripView ), new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.AffectsRender ) );

    protected override void OnRender( DrawingContext context )
    {
        if( Strip.Cells.IsDefaultOrEmpty || ActualWidth <= 2 || ActualHeight <= 2 ) return;
        var length = Strip.Cells[ ^1 ].To_m;
        if( length <= 0 ) return;
        // The half-pixel inset and width of ActualWidth - 1 put the 1 px outline on pixel centres
        // inside the bounds.
        var strip = new Rect( 0.5, 0.5, DrawnWidth, StripHeight - 1 );
        double X( double x_m ) => strip.Left + ( x_m / length ) * strip.Width;

        context.DrawRectangle( Slab, null, strip );
        var hatch = FailHatch is { } hatchColour ? Frozen( new Pen( hatchColour, 1 ) ) : null;
        foreach( var cell in Strip.Cells )
        {
            // Cells without a fill stay as plain slab.
            if( cell.Fill is not { } coloured ) continue;
            var area = new Rect( new Point( X( cell.From_m ), strip.Top ), new Point( X( cell.To_m ), strip.Bottom ) );
            if( cell.Band == UtilizationBand.Fail && FailFill is { } failFill )
            {
                if( area.Width < ShortestFail )                             // a made-up edge at the cell's middle, not its reading
                {
                    // Centres the minimum width on the cell's middle: a cell from 10 to 12 px
                    // becomes 8 to 14 px, kept inside the strip.
                    var half = Math.Clamp( ( area.Left + area.Right - ShortestFail ) / 2, strip.Left, Math.Max( strip.Left, strip.Right - ShortestFail ) );
                    area = new Rect( half, area.Top, ShortestFail, area.Height );
                }
                context.DrawRectangle( failFill, null, area );
                if( hatch is not null )
                {
                    context.PushClip( new RectangleGeometry( area ) );      // (the value's meaning is not carried by colour alone)
                    // Each line runs across by the area's height, so the hatch slopes at 45°.
                    for( var x = MemberElevationView.HatchStart( area, HatchPitch ); x < area.Right; x += HatchPitch )
                        context.DrawLine( hatch, new Point( x, area.Top ), new Point( x + area.Height, area.Bottom ) );
                    context.Pop();
                }
            }
        }
        if( Outline is { } edge ) context.DrawRectangle( null, Frozen( new Pen( edge, 1 ) ), strip );
        // Without Ink there are no ticks or labels; the slab and failures still draw.
        if( Ink is not { } ink ) return;
        var supportPen = Frozen( new Pen( ink, 1 ) );
        foreach( var support in Strip.Supports_m )
        {
            // Supports outside 0..L sit at the ends; rounding and adding 0.5 keeps each tick a
            // crisp single pixel.
            var tick = Math.Round( X( Math.Clamp( support, 0, length ) ) ) + 0.5;
            context.DrawLine( supportPen, new Point( tick, strip.Bottom ), new Point( tick, strip.Bottom + TickLength ) );
        }
        var dpi = VisualTreeHelper.GetDpi( this ).PixelsPerDip;
        var tickTop = strip.Bottom + TickLength;
        var end = Label( "L", ink, dpi );
        context.DrawText( Label( "0", ink, dpi ), new Point( strip.Left, tickTop ) );
        // L is right-aligned to the strip's end, which can lie short of the control's width.
        context.DrawText( end, new Point( strip.Right - end.Width, tickTop ) );
    }

    FormattedText Label( string text, Brush ink, double dpi )
        => new( text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface( Font, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal ), Size, ink, dpi );

    static Pen Frozen( Pen pen ) { pen.Freeze(); return pen; }
}
