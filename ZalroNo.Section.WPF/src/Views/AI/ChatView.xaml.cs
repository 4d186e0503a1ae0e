/*
 * Connects a chat view model to this control's widgets each time the view is activated, and every
 * subscription is disposed through d when it deactivates. Messages, input text and the send and
 * clear commands are bound, and Enter in the input box runs the send command. The configuration
 * flag and message count decide which placeholder panel shows. Example chips and a key link are
 * wired here too.
 */
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;
using ZalroNo.Section.Core.ViewModels.AI;
using ZalroNo.Section.WPF.Controls;

namespace ZalroNo.Section.WPF.Views.AI;

public partial class ChatView: ReactiveUserControl<ChatViewModel>
{
    public ChatView()
    {
        InitializeComponent();
        
        this.WhenActivated(d =>
        {
            this.OneWayBind(ViewModel, vm => vm.Messages, v => v.MessageList.ItemsSource)
                .DisposeWith(d);
            RefusedEditBinding.Bind(this, ViewModel, vm => vm.InputText, v => v.InputBox.Text).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.SendCommand, v => v.SendButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ClearCommand, v => v.ClearButton)
                .DisposeWith(d);

            // Only a plain, non-repeated Enter sends, so Enter with any modifier reaches the text
            // box as usual.
            Observable.FromEventPattern<KeyEventArgs>(InputBox, "PreviewKeyDown")
                .Where(e => e.EventArgs.Key == Key.Enter
                            && !e.EventArgs.IsRepeat
                            && e.EventArgs.KeyboardDevice.Modifiers == ModifierKeys.None)
                .Subscribe(SendOnEnter)
                .DisposeWith(d);
            
            this.WhenAnyValue(x => x.ViewModel.IsConfigured, x => x.ViewModel.Messages.Count)
                            .Subscribe(tuple =>
                            {
                                var (isConfigured, count) = tuple;
                                // The setup panel shows whenever the model is unconfigured, and
                                // the empty-state panel only once it is configured and has zero
                                // messages.
                                SetupState.Visibility = (!isConfigured).ToVisibility();
                                EmptyState.Visibility = (isConfigured && count == 0).ToVisibility();
                                InputBox.IsEnabled = isConfigured;
                            })
                            .DisposeWith(d);

            // Throttle merges bursts of count changes into one scroll 50 ms after the last change.
            // ObserveOn brings the result back to the UI thread, because the throttle timer emits
            // on another scheduler.
            RefusedEditBinding.WhenAnyValue(
                                this,
                               x => x.ViewModel.Messages.Count)
                            .Throttle(TimeSpan.FromMilliseconds(50))
                            .ObserveOn(ReactiveUI.RxSchedulers.MainThreadScheduler)
                            .Subscribe(_ => MessagesScroller.ScrollToEnd())
                            .DisposeWith(d);

            Observable.FromEventPattern<RoutedEventArgs>(AiStudioLink, "Click").Subscribe(_ =>
            {
                // UseShellExecute lets the shell open the address in the default browser rather
                // than treating it as an executable.
                Process.Start(
                    new ProcessStartInfo("https://aistudio.google.com/apikey")
                    {
                        UseShellExecute = true
                    });
            }).DisposeWith(d);

            // Chips: clickable example prompts.
            WireExampleChip(Example1, "Add 3 reinforcement bars at the bottom", d);
            WireExampleChip(Example2, "Set section to 400x600 mm rectangular", d);
            WireExampleChip(Example3, "Add a dead load with N=200 kN", d);
            WireExampleChip(Example4, "What loads are defined?", d);
        });
    }

    private void WireExampleChip(Button button, string prompt, System.Reactive.Disposables.CompositeDisposable d)
    {
        // A click with no view model attached does nothing.
        Observable.FromEventPattern(button, "Click").Subscribe(_ => ViewModel?.SendExample(prompt))
            .DisposeWith(d);
    }

    private void SendOnEnter(EventPattern<KeyEventArgs> e)
    {
        // The key is marked handled before the check, so Enter never inserts a newline, even when
        // sending is disabled.
        e.EventArgs.Handled = true;

        // Wait blocks until CanExecute yields its first value.
        if (ViewModel?.SendCommand.CanExecute.FirstAsync().Wait() == true)
        {
            // Execute returns an observable, and the command only runs once that observable is
            // subscribed.
            _ = ViewModel.SendCommand.Execute().Subscribe();
        }
    }
}
