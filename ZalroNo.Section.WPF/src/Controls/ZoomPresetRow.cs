using System.ComponentModel;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// One rung of the zoom ladder as the picker presents it, with whether the
/// camera is currently at it.
/// </summary>
public sealed class ZoomPresetRow : INotifyPropertyChanged
{
    private bool _isCurrent;

    public ZoomPresetRow(double scale)
    {
        Scale = scale;
        // The label comes from the same Format as the readout face, so a rung and the face show
        // the same text for the same scale.
        Label = ZoomPresets.Format(scale);
        AutomationName = "Zoom to " + Label;
    }

    public double Scale { get; }
    public string Label { get; }
    public string AutomationName { get; }

    /// <summary>Whether the camera is at this preset.</summary>
    public bool IsCurrent
    {
        get => _isCurrent;
        set
        {
            // SyncToZoomScale sets every row on each zoom change. Only rows whose mark actually
            // flips raise PropertyChanged.
            if (_isCurrent == value)
            {
                return;
            }
            _isCurrent = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCurrent)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
