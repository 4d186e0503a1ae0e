using System;
using System.Reactive.Linq;
using ZalroNo.Desktop.Notifications;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// The strand configuration page's transient messages. There are two hosts, the page's and the
/// record dialog's: messages go to the one the user is looking at. Both feed one stream.
/// </summary>
public sealed class StrandConfigurationToasts : IToastService
{
    private readonly IToastService _page;
    private readonly ToastService _dialog;

    /// <summary>page: the host the page has.</summary>
    public StrandConfigurationToasts(IToastService page)
    {
        _page = page ?? throw new ArgumentNullException(nameof(page));
        // Created once and owned here, so Messages can merge it with the page's host and
        // subscribers see dialog toasts too.
        _dialog = new ZalroNo.Desktop.Notifications.ToastService();
    }

    /// <summary>
    /// Whether the record dialog is open. A toast the dialog covers would say nothing, so while
    /// it is this is the dialog's host and not the page's.
    /// </summary>
    public bool OverTheDialog { get; set; }

    /// <summary>The host the record dialog puts in its own window.</summary>
    public IToastService Dialog => _dialog;

    /// <summary>Every message from both hosts.</summary>
    public IObservable<ToastMessage> Messages =>
        _page.Messages.Merge(_dialog.Messages);

    public void Show(string message, ToastType type = ToastType.Info) => Target.Show(message, type);

    public void Show(string message, ToastAction action, ToastType type = ToastType.Info) =>
        Target.Show(message, action, type);

    /// <summary>
    /// Read on every call, so toggling OverTheDialog redirects only messages shown afterwards; ones
    /// already shown stay with the host that took them.
    /// </summary>
    private IToastService Target => OverTheDialog ? _dialog : _page;
}
