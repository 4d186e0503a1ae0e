// Stand-in for MaterialDesignThemes' DialogHost: a content control that lays a modal dialog over
// its content. Show(content, identifier) opens the dialog on the loaded host whose Identifier
// matches and completes with the parameter of the CloseDialogCommand that closes it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf;

public class DialogHost : ContentControl
{
    public static readonly RoutedCommand CloseDialogCommand = new(nameof(CloseDialogCommand), typeof(DialogHost));

    public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
        nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

    public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
        nameof(IsOpen), typeof(bool), typeof(DialogHost), new PropertyMetadata(false));

    public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
        nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

    private static readonly List<DialogHost> LoadedHosts = [];

    private TaskCompletionSource<object?>? _pending;

    public DialogHost()
    {
        // The template is set here as a local value, so a Template setter in a Style has no effect
        // on this stub, whereas MaterialDesignThemes takes the DialogHost template from its theme
        // style.
        Template = BuildTemplate();
        CommandBindings.Add(new CommandBinding(CloseDialogCommand, (_, e) => Close(e.Parameter)));
        Loaded += (_, _) => LoadedHosts.Add(this);
        Unloaded += (_, _) => LoadedHosts.Remove(this);
    }

    public object? Identifier
    {
        get => GetValue(IdentifierProperty);
        set => SetValue(IdentifierProperty, value);
    }

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public object? DialogContent
    {
        get => GetValue(DialogContentProperty);
        set => SetValue(DialogContentProperty, value);
    }

    public static Task<object?> Show(object content, object dialogIdentifier)
    {
        DialogHost host = LoadedHosts.SingleOrDefault(h => Equals(h.Identifier, dialogIdentifier))
            ?? throw new InvalidOperationException($"No loaded DialogHost has the Identifier '{dialogIdentifier}'.");
        if (host.IsOpen)
            throw new InvalidOperationException("DialogHost is already open.");

        host._pending = new TaskCompletionSource<object?>();
        host.DialogContent = content;
        host.IsOpen = true;
        return host._pending.Task;
    }

    private void Close(object? result)
    {
        if (!IsOpen)
            return;
        IsOpen = false;
        DialogContent = null;
        TaskCompletionSource<object?>? pending = _pending;
        _pending = null;
        pending?.TrySetResult(result);
    }

    private static ControlTemplate BuildTemplate()
    {
        var content = new FrameworkElementFactory(typeof(ContentPresenter));

        var dialog = new FrameworkElementFactory(typeof(ContentPresenter));
        dialog.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DialogContent)) { RelativeSource = RelativeSource.TemplatedParent });
        dialog.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        dialog.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

        var card = new FrameworkElementFactory(typeof(Border));
        card.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
        card.SetValue(Border.PaddingProperty, new Thickness(16));
        card.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        card.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        card.AppendChild(dialog);

        var overlay = new FrameworkElementFactory(typeof(Border));
        overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
        overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen))
        {
            RelativeSource = RelativeSource.TemplatedParent,
            Converter = new BooleanToVisibilityConverter()
        });
        overlay.AppendChild(card);

        var root = new FrameworkElementFactory(typeof(Grid));
        root.AppendChild(content);
        root.AppendChild(overlay);
        return new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
    }
}
