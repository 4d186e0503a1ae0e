using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>The content's own size, measured unconstrained on every layout pass; a change of it
/// is raised as <see cref="NaturalWidthChanged"/> once layout has settled.</summary>
public sealed class NaturalWidthProbe : Decorator
{
    public static readonly RoutedEvent NaturalWidthChangedEvent = EventManager.RegisterRoutedEvent( nameof( NaturalWidthChanged ), RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( NaturalWidthProbe ) );
    public event RoutedEventHandler NaturalWidthChanged { add => AddHandler( NaturalWidthChangedEvent, value ); remove => RemoveHandler( NaturalWidthChangedEvent, value ); }

    public double NaturalWidth { get; private set; }

    protected override Size MeasureOverride( Size constraint )
    {
        if( Child is null ) return base.MeasureOverride( constraint );
        // Measuring twice is needed: the second measure restores the child's DesiredSize for the
        // real constraint.
        Child.Measure( new Size( double.PositiveInfinity, double.PositiveInfinity ) );   // unconstrained: this is the content's OWN size
        var own = Child.DesiredSize.Width;
        Child.Measure( constraint );                                                     // back to what the layout passed
        // Changes under half a pixel are ignored, so rounding jitter doesn't keep raising the
        // event.
        if( Math.Abs( own - NaturalWidth ) >= 0.5 )
        {
            NaturalWidth = own;
            // Raised at Loaded priority, after this measure pass, so handlers can change layout
            // without re-entering it.
            Dispatcher.InvokeAsync( () => RaiseEvent( new RoutedEventArgs( NaturalWidthChangedEvent, this ) ), System.Windows.Threading.DispatcherPriority.Loaded );
        }
        return Child.DesiredSize;
    }
}
