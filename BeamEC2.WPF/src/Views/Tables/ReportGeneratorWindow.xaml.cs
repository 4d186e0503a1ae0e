/*
 * Window that shows a generated HTML report in a WebView2 control, keeps it in step with the view
 * model and saves it as PDF. The constructor resolves the view model, flags the window open and
 * builds the HTML, then wires Rx subscriptions for zoom refreshes, HTML updates pushed into the
 * browser, and the save command. Browser navigation waits for asynchronous WebView2
 * initialization, which then listens for JSON messages from the page and forwards metadata or free
 * text back to the view model. Closing clears the open flag and disposes the subscriptions and
 * browser, with flags guarding work that outlives the close.
 */
using ZalroNo.Telemetry;
using BeamEC2.WPF.ViewModels;
using MahApps.Metro.Controls;
using Microsoft.Web.WebView2.Core;
using ReactiveUI;
using Splat;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;

namespace BeamEC2.WPF.Views.Tables;

/// <summary>
/// Shape of JSON messages posted by the report page; Type selects whether Value, as free text, or
/// Items, as metadata, is forwarded to the view model.
/// </summary>
internal class MetadataMessage
{
    public string Type { get; set; } = null!;
    public string? Value { get; set; }
    public List<Core.Domain.Report.ReportMetadataItem> Items { get; set; } = null!;
}

public partial class ReportGeneratorWindow : MetroWindow
{
    private bool _isPrintToPdfInProgress; // PDF printing is asynchronous; use this flag to prevent multiple concurrent executions
    private bool _isInitialized; // CoreWebView2 is ready for use
    private bool _isClosed; // Window is closed - avoid using disposed CoreWebView2

    /// <summary>
    /// Abort HRESULT, compared in webView2_Initialized to recognize an initialization cut short by
    /// closing the window.
    /// </summary>
    private const int E_ABORT = unchecked((int)0x80004004);

    /// <summary>
    /// Holds every Rx subscription made in the constructor so the Closed handler can end them all
    /// at once.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    public ReportGeneratorWindow()
    {
        ITelemetryService? telemetry = Locator.Current.GetService<ITelemetryService>();

        InitializeComponent();
        ReportGeneratorViewModel viewModel = Locator.Current.GetService<ReportGeneratorViewModel>()!;
        viewModel.IsWindowOpen = true;
        viewModel.RegenerateHtml();
        DataContext = viewModel;
        telemetry?.TrackPageView(nameof(ReportGeneratorWindow));

        // _isClosed is set first so a WebView2 initialization still running can treat its abort as
        // expected; the subscriptions are released before the browser itself is disposed.
        Closed += (_, _) =>
        {
            _isClosed = true;
            viewModel.IsWindowOpen = false;
            _subscriptions.Dispose();
            webView2.Dispose();
        };

        _subscriptions.Add(
            Observable.FromEventPattern(webView2, nameof(webView2.ZoomFactorChanged))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Do(_ =>
                {
                    // Nudging the zoom by 0.001 and restoring it forces a redraw, for example 1.25
                    // becomes 1.251 and then 1.25 again.
                    double zoomFactor = webView2.ZoomFactor;
                    webView2.ZoomFactor = zoomFactor + 0.001; // Refresh the view, fixing display scaling issues with MouseWheelZoomEnabled
                    webView2.ZoomFactor = zoomFactor;
                })
                .Subscribe());

        _subscriptions.Add(
            viewModel.WhenAnyValue(x => x.HtmlReport)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Do(html =>
                {
                    // WhenAnyValue emits the current HtmlReport as soon as it is subscribed,
                    // before the browser is ready; such early values are dropped here and the
                    // latest report is loaded at the end of webView2_Initialized instead.
                    if (!_isInitialized)
                        return;
                    try
                    {
                        webView2.NavigateToString(html);
                    }
                    catch (Exception)
                    {
                        // It is OK to fail here if the user has navigated away from the window.
                    }
                })
                .Subscribe());

        // Runs the asynchronous handler for each SaveAsPdfCommand result on the UI thread; Rx does
        // not await the lambda, so a second invocation can arrive while a print is still pending.
        _subscriptions.Add(
            Observable.Do(viewModel.SaveAsPdfCommand.ObserveOn(RxSchedulers.MainThreadScheduler), async _ =>
            {
                try
                {
                    // Because every invocation runs on the UI thread, this flag check needs no
                    // lock; it refuses a second save while PrintToPdfAsync is still awaiting.
                    if (_isPrintToPdfInProgress)
                    {
                        MessageBox.Show(this, "Print to PDF in progress", "Print To PDF");
                        return;
                    }

                    // Null settings make PrintToPdfAsync use WebView2's default print settings.
                    CoreWebView2PrintSettings? printSettings = null;

                    Microsoft.Win32.SaveFileDialog saveFileDialog = new()
                    {
                        InitialDirectory = Path.GetDirectoryName(viewModel.ProjectManager.FileLocation),
                        Filter = "Pdf Files|*.pdf",
                        FileName = "Calculation Report.pdf",
                    };

                    // ShowDialog returns false or null when the user cancels, in which case
                    // nothing is printed.
                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // The flag is cleared once the await completes, whether PrintToPdfAsync
                        // succeeds or throws.
                        _isPrintToPdfInProgress = true;
                        bool success;
                        try
                        {
                            success = await webView2.CoreWebView2.PrintToPdfAsync(saveFileDialog.FileName, printSettings);
                        }
                        finally
                        {
                            _isPrintToPdfInProgress = false;
                        }

                        // On a false result the file is neither counted in telemetry nor opened.
                        if (success)
                        {
                            telemetry?.TrackFeatureUsage("Report.Created");
                            // UseShellExecute lets the shell open the PDF with the user's default
                            // viewer.
                            System.Diagnostics.Process.Start(
                                new System.Diagnostics.ProcessStartInfo(saveFileDialog.FileName)
                                {
                                    UseShellExecute = true,
                                });
                        }
                    }
                }
                catch (Exception)
                {
                }
            })
            .Subscribe());
    }

    /// <summary>
    /// Hyperlink handler that opens the link's address in the default browser through the shell and
    /// marks the event handled so WPF does not navigate itself.
    /// </summary>
    private void OnNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        System.Diagnostics.Process.Start(
            new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    /// <summary>
    /// Async void event handler that waits for the browser engine, records readiness, hooks page
    /// messages and loads the current report; an early close surfaces here as
    /// ObjectDisposedException or an aborted COMException and ends setup quietly.
    /// </summary>
    private async void webView2_Initialized(object sender, EventArgs e)
    {
        try
        {
            await webView2.EnsureCoreWebView2Async();
            if (webView2.CoreWebView2 == null)
                return;
        }
        catch (ObjectDisposedException)
        {
            // Window is already closed, no need to initialize the WebView2 - This is OK
            return;
        }
        catch (COMException ex) when (ex.HResult == E_ABORT && _isClosed)
        {
            // Close was called before the WebView2 was initialized, this is OK.
            return;
        }
        // From here on, the HtmlReport subscription pushes updates straight into the browser.
        _isInitialized = true;

        // Case-insensitive matching lets the page send property names such as type, value and
        // items in lowercase.
        var serializerOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        webView2.CoreWebView2.WebMessageReceived += (s, args) =>
        {
            var message = JsonSerializer.Deserialize<MetadataMessage>(args.WebMessageAsJson, serializerOptions);
            // Message types other than metadata and freetext, and JSON that deserializes to null,
            // are ignored.
            if (message?.Type == "metadata")
            {
                ((ReportGeneratorViewModel)DataContext).UpdateMetadata(null, message.Items);
            }
            if (message?.Type == "freetext")
            {
                ((ReportGeneratorViewModel)DataContext).UpdateMetadata(message.Value!, null);
            }
        };

        try
        {
            // Loads whatever report exists once initialization finishes, since earlier HtmlReport
            // changes were skipped.
            webView2.NavigateToString(((ReportGeneratorViewModel)DataContext).HtmlReport);
        }
        catch (Exception)
        {
            // It is OK to fail here if the user has navigated away from the window.
        }
    }
}
