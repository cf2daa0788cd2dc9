/*
 * Drives a licence window over two shared services, a licence manager and an offers service, and
 * rebuilds all of its text and visibility from their current state. Each service's Changed event
 * marshals a full Render onto the UI thread. Render runs RenderStatus, RenderOffers, RenderOnline
 * and RenderRequest in that order, so a later step can override visibility set by an earlier one.
 * The user can choose an offer and then either build an offline request message to copy, send by
 * WhatsApp or email, or send a request online and poll it. A licence can also be imported from
 * text or a file and removed again. Button handlers call the manager and then re-render, or rely
 * on its Changed event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using DataMover.Core.Services;
using SYSALIX.Commercial.Core;
using Microsoft.Win32;

namespace DataMover.Client
{
    /// <summary>
    /// The licence screen: current state → online request →
    /// import a licence → activation.
    /// </summary>
    public partial class ActivationWindow : Wpf.Ui.Controls.FluentWindow
    {
        /// <summary>Pre-fills the import field.</summary>
        public string? Prefill { get; init; }

        /// <summary>
        /// Shared licence state; the window only reads it and calls its operations, never replacing
        /// it.
        /// </summary>
        private readonly LicenseManager _lic;
        private readonly OffersService _offers;
        /// <summary>
        /// Offline request built by OnPrepareRequestClicked; null means no message has been
        /// prepared, and it is cleared whenever the offer or language changes so a stale message is
        /// never shown.
        /// </summary>
        private ActivationRequest? _request;
        /// <summary>
        /// Id of the checked offer radio; null matches the "no offer" radio, which is therefore
        /// checked by default.
        /// </summary>
        private string? _selectedOfferId;
        /// <summary>
        /// Drives the copy button's "copied" label; reset whenever a new message is prepared.
        /// </summary>
        private bool _copied;
        /// <summary>
        /// Suppresses OnLanguageChanged while the constructor sets the combo index, so opening the
        /// window does not write the language back to settings.
        /// </summary>
        private bool _loading;
        /// <summary>One check per opening, whatever the answer was.</summary>
        private bool _checkedOnOpen;

        public ActivationWindow() : this(LicenseManager.Shared, OffersService.Shared)
        {
        }

        public ActivationWindow(LicenseManager license, OffersService offers)
        {
            _lic = license;
            _offers = offers;
            InitializeComponent();

            _loading = true;
            // Maps the current language to a combo index: "en" gives 1, "es" gives 2, and any
            // other value, for example "fr", falls back to index 0.
            LangCombo.SelectedIndex = LicenseText.Language switch
            {
                "en" => 1, "es" => 2, _ => 0
            };
            _loading = false;

            _lic.Changed += OnModelChanged;
            _offers.Changed += OnModelChanged;
            // The services are shared and outlive the window, so the handlers are detached on
            // close to stop Render from being queued for a closed window.
            Closed += (_, _) =>
            {
                _lic.Changed -= OnModelChanged;
                _offers.Changed -= OnModelChanged;
            };

            // Prefill is an init property, which is set after the constructor runs, so it can only
            // be applied once the window has loaded.
            Loaded += async (_, _) =>
            {
                if (Prefill != null) ImportBox.Text = Prefill;
                Render();
                // Fetches offers only when they have never been requested; later attempts come
                // from the retry button.
                if (_offers.Status == OffersService.OffersStatus.Unknown)
                    await _offers.Refresh();
            };
        }

        // MARK: - Observation -------------------------------------------

        private void OnModelChanged() =>
            Dispatcher.BeginInvoke(new Action(Render));

        /// <summary>
        /// Throws if the key is missing from the resources in scope.
        /// </summary>
        private System.Windows.Media.Brush Res(string key) =>
            (System.Windows.Media.Brush)FindResource(key);

        /// <summary>
        /// Last generated request message, shared by the copy, WhatsApp and email handlers; the
        /// empty string covers clicks before anything has been generated.
        /// </summary>
        private string? _message = "";

        private static string T(string key) => LicenseText.T(key);

        /// <summary>
        /// Formatting culture follows the licence language: "ro" uses ro-RO, "es" uses es-ES, and
        /// anything else uses en-GB.
        /// </summary>
        private System.Globalization.CultureInfo Culture =>
            new(LicenseText.Language switch
            {
                "ro" => "ro-RO",
                "es" => "es-ES",
                _ => "en-GB"
            });

        /// <summary>
        /// "g" gives the culture's short date plus short time, shown in the machine's local zone.
        /// </summary>
        private string Date(DateTimeOffset d) => d.ToLocalTime().ToString("g", Culture);

        /// <summary>
        /// Idempotent full refresh; safe to call after any state change because every label,
        /// visibility and enabled flag is recomputed from the services and fields.
        /// </summary>
        private void Render()
        {
            Title = T("activation.title");
            WindowTitleBar.Title = T("activation.title");
            TitleText.Text = T("activation.title");

            // Where you are
            MachineLabel.Text = T("activation.machineID");
            MachineIdText.Text = _lic.MachineId;
            RenderStatus();

            // Request
            RequestSection.Visibility = _lic.HasFullAccess
                ? Visibility.Collapsed : Visibility.Visible;
            RequestTitle.Text = T("request.title");
            RequestExplain.Text = T("request.explain");
            PrepareButton.Content = T("request.prepare");
            FreeNote.Text = T("request.freeNote");
            WhatsAppButton.Content = T("request.whatsapp");
            EmailButton.Content = T("request.email");
            CopyButton.Content = _copied ? T("activation.copied") : T("request.copy");
            UserSendsNote.Text = T("request.userSends");

            RenderOffers();
            RenderOnline();
            RenderRequest();

            // Import
            ImportTitle.Text = T("import.title");
            ImportBox.ToolTip = T("import.placeholder");
            ImportFileButton.Content = T("import.file");
            ActivateButton.Content = T("activation.activate");
            ActivateButton.IsEnabled =
                !string.IsNullOrWhiteSpace(ImportBox.Text) && !_lic.IsWorking;
            // IsWorking gates several buttons at once, so a second licence operation cannot start
            // from this window while one is running.
            WorkingBar.Visibility = _lic.IsWorking ? Visibility.Visible : Visibility.Collapsed;
            ErrorText.Text = _lic.ActivationError ?? "";
            ErrorText.Visibility = string.IsNullOrEmpty(_lic.ActivationError)
                ? Visibility.Collapsed : Visibility.Visible;

            // Removal
            CheckOnlineButton.Content = T("license.checkOnline");
            RemoveButton.Content = T("license.remove");
            // Checking online and removal only make sense once a licence is stored, so both
            // buttons are hidden without one.
            CheckOnlineButton.Visibility = RemoveButton.Visibility =
                _lic.License == null ? Visibility.Collapsed : Visibility.Visible;
            CheckOnlineButton.IsEnabled = !_lic.IsWorking;

            CloseButton.Content = T("activation.close");
        }

        private void RenderStatus()
        {
            string title, detail;
            // Defaults to the primary colour; only the Full case turns green, and the NeedsOnline,
            // Expired and RefusedByServer cases use the warning colour.
            var color = Res("TextPrimaryBrush");

            switch (_lic.State)
            {
                case LicenseState.Neutral:
                    title = T("license.neutral.title");
                    detail = T("license.neutral.body");
                    break;
                case LicenseState.Full:
                    // A Full licence with no ValidUntil is shown as lifetime; one with an end date
                    // shows it in local time.
                    title = _lic.ValidUntil is { } u
                        ? LicenseText.F("license.state.activeUntil", Date(u))
                        : T("license.state.lifetime");
                    detail = T(_lic.Confirmed
                        ? "license.state.confirmed" : "license.state.unconfirmed");
                    color = Res("StatusSuccessBrush");
                    break;
                case LicenseState.NeedsOnline:
                    title = T("license.state.needsOnline");
                    detail = T("license.state.needsOnline.detail");
                    color = Res("StatusWarningBrush");
                    break;
                case LicenseState.Expired:
                    // An expired licence without a stored end date still renders, with a dash in
                    // place of the date.
                    title = LicenseText.F("license.state.expired",
                        _lic.ValidUntil is { } e ? Date(e) : "—");
                    detail = T("license.state.demo.detail");
                    color = Res("StatusWarningBrush");
                    break;
                case LicenseState.RefusedByServer:
                    title = T("license.state.refused");
                    detail = T("license.state.demo.detail");
                    color = Res("StatusWarningBrush");
                    break;
                // Any other state, including new enum values, falls back to the demo wording in
                // the default colour.
                default:
                    title = T("license.state.demo");
                    detail = T("license.state.demo.detail");
                    break;
            }

            StatusTitle.Text = title;
            StatusTitle.Foreground = color;
            StatusDetail.Text = detail;
        }

        private void RenderOffers()
        {
            // Radios are rebuilt on every render, so their checked state always comes from
            // _selectedOfferId rather than from the previous controls.
            OffersPanel.Children.Clear();

            OffersProgress.Visibility = _offers.Status is OffersService.OffersStatus.Unknown or OffersService.OffersStatus.Refreshing
                ? Visibility.Visible : Visibility.Collapsed;
            // The status row appears for an unavailable service or for a successful load with no
            // offers; for example, Loaded with zero offers shows the "none" text.
            OffersStatusRow.Visibility =
                _offers.Status == OffersService.OffersStatus.Unavailable
                    || (_offers.Status == OffersService.OffersStatus.Loaded && _offers.Offers.Count == 0)
                    ? Visibility.Visible : Visibility.Collapsed;
            OffersRetryButton.Content = T("offers.retry");
            OffersRetryButton.Visibility = _offers.Status == OffersService.OffersStatus.Unavailable
                ? Visibility.Visible : Visibility.Collapsed;
            // A failure code other than "empty" is shown through FailureText; otherwise the text
            // is chosen by status, so "empty" gives the plain "none" message.
            OffersStatusText.Text = _offers.Failure is { } f and not "empty"
                ? OffersService.FailureText(f)
                : _offers.Status == OffersService.OffersStatus.Unavailable
                    ? T("offers.unavailable")
                    : T("offers.none");

            // The "no offer" choice is offered only when real offers exist.
            if (_offers.Offers.Count > 0)
                AddOfferRadio(null, T("request.noOffer"), null);

            foreach (var offer in _offers.Offers)
            {
                var donation = OffersService.DonationText(offer);
                // Null parts are dropped before joining; an offer with no donation and no end date
                // yields just "duration · devices".
                var details = new List<string?>
                {
                    donation is null ? null : LicenseText.F("offer.donation", donation),
                    OffersService.DurationText(offer.Duration),
                    LicenseText.F("offer.devices", offer.DeviceLimit),
                    offer.AvailableUntil is { } until
                        ? LicenseText.F("offer.until", Date(until)) : null
                };
                AddOfferRadio(offer.Id, offer.TitleFor(LicenseText.Language),
                    string.Join(" · ", details.Where(p => p is not null)));
            }
        }

        private void AddOfferRadio(string? id, string title, string? detail)
        {
            var stack = new StackPanel();
            stack.Children.Add(new TextBlock
            {
                Text = title,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap
            });
            if (detail != null)
                stack.Children.Add(new TextBlock
                {
                    Text = detail,
                    FontSize = 11,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = Res("TextSecondaryBrush")
                });

            // IsChecked is set before the Checked handler is attached, so restoring the selection
            // during a rebuild does not clear the prepared request.
            var radio = new RadioButton
            {
                GroupName = "offers",
                Content = stack,
                IsChecked = id == _selectedOfferId,
                Margin = new Thickness(0, 0, 0, 6)
            };
            // Changing offer discards the prepared message and copied flag, because their figures
            // belong to the previous offer.
            radio.Checked += (_, _) =>
            {
                _selectedOfferId = id;
                _request = null;
                _copied = false;
                RenderRequest();
            };
            OffersPanel.Children.Add(radio);
        }

        /// <summary>
        /// Null both for the "no offer" choice and when the selected id is no longer among the
        /// loaded offers.
        /// </summary>
        private DonationOffer? SelectedOffer =>
            _offers.Offers.FirstOrDefault(o => o.Id == _selectedOfferId);

        private void RenderRequest()
        {
            // A pending online request takes priority: its message is built from the pending data
            // and its contact block, not from _request.
            if (Pending is { } pending && _lic.PendingContactBlock() is { } block)
                _message = ActivationContact.MessageForPending(
                    pending, block, ChosenOffer, _offers.Contacts, _lic.MachineId);
            else if (_request == null)
            {
                // With neither a pending block nor a prepared request, the result area is hidden,
                // even if RenderOnline made it visible just before.
                RequestResult.Visibility = Visibility.Collapsed;
                return;
            }
            else
                _message = ActivationContact.Message(
                    _request, SelectedOffer, _offers.Contacts);
            RequestMessageBox.Text = _message!;
            // The email button shows only when a mail URL can be built from the message and the
            // available contacts.
            EmailButton.Visibility = ActivationContact.EmailUrl(
                _message, T("request.emailSubject"), _offers.Contacts) != null
                ? Visibility.Visible : Visibility.Collapsed;
            CopyButton.Content = _copied ? T("activation.copied") : T("request.copy");
            RequestResult.Visibility = Visibility.Visible;
        }

        // MARK: - Events ------------------------------------------------

        private void OnLanguageChanged(object s, SelectionChangedEventArgs e)
        {
            // Ignores the programmatic change during construction and any item without a string
            // tag.
            if (_loading || LangCombo.SelectedItem is not ComboBoxItem item
                || item.Tag is not string tag)
                return;
            LicenseText.Language = tag;
            AppSettings.LicenseLanguage = tag;
            // The request embeds the language, so it is dropped and must be prepared again in the
            // new one.
            _request = null;
            Render();
        }

        private async void OnOffersRetryClicked(object s, RoutedEventArgs e)
        {
            await _offers.Refresh();
        }

        private void OnPrepareRequestClicked(object s, RoutedEventArgs e)
        {
            // The request carries the selected offer (possibly none), the app version and the
            // language.
            _request = _lic.NewRequest(
                SelectedOffer, UpdateChecker.CurrentVersion, LicenseText.Language);
            _copied = false;
            RenderRequest();
        }

        // MARK: - Asking online -----------------------------------------

        private PendingOfferRequest? Pending => _lic.PendingRequest;

        /// Same choice a request was put in with, so figures match.
        private DonationOffer? ChosenOffer =>
            Pending is { } p
                ? _offers.Offers.FirstOrDefault(o => o.Id == p.OfferId) ?? SelectedOffer
                : SelectedOffer;

        /// <summary>
        /// Manages the online flow: the offer and contact steps, then either the send form or the
        /// sent summary, followed by the notice line.
        /// </summary>
        private void RenderOnline()
        {
            StepOfferText.Text = T("request.step.offer");
            StepContactText.Text = T("request.step.contact");
            ContactNoteText.Text = Pending != null
                ? T("request.contact.same") : T("request.contact.manual");

            // Only one request may be pending, so the offline prepare button and its note are
            // hidden while one exists.
            var canPrepare = Pending == null;
            PrepareButton.Visibility = canPrepare ? Visibility.Visible : Visibility.Collapsed;
            FreeNote.Visibility = PrepareButton.Visibility;
            if (Pending != null && _request == null)
                RequestResult.Visibility = Visibility.Visible;

            // Restores the pending request's offer as the selection, but only if the user has not
            // picked one.
            if (Pending is { OfferId: var pid } && _selectedOfferId == null)
                _selectedOfferId = pid;

            // Pre-fills name and email from the pending request only while the name box is empty,
            // so user edits are kept across renders.
            if (Pending != null && string.IsNullOrEmpty(NameBox.Text))
            {
                NameBox.Text = Pending.Name;
                EmailBox.Text = Pending.Email;
            }

            // Polls a sent request at most once per opening; the task is not awaited and its
            // result arrives through the Changed event.
            if (!_checkedOnOpen && Pending is { Sent: true })
            {
                _checkedOnOpen = true;
                _ = _lic.CheckRequest();
            }

            // The online panel needs the service to accept requests and either an offer to pick or
            // a request already pending.
            var show = _lic.OnlineRequestsAvailable
                       && (_offers.Offers.Count > 0 || Pending != null);
            OnlinePanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (!show) return;

            StepSendText.Text = T("request.step.send");
            var sent = Pending is { Sent: true };
            SendForm.Visibility = sent ? Visibility.Collapsed : Visibility.Visible;
            SentPanel.Visibility = sent ? Visibility.Visible : Visibility.Collapsed;
            // Once sent, the offer cannot be changed, so every offer radio is disabled.
            foreach (var radio in OffersPanel.Children.OfType<RadioButton>())
                radio.IsEnabled = !sent;

            if (sent)
            {
                SentSummaryText.Text = LicenseText.F(
                    "request.sentSummary", Pending!.OfferTitle);
                // Maps the server's state text: the rejected value, the two approved values, and
                // anything else shown as waiting.
                StateText.Text = Pending!.LastState switch
                {
                    "respinsă" => T("request.state.rejected"),
                    "aprobată" or "licență emisă" => T("request.state.approved"),
                    _ => T("request.state.waiting")
                };
                CheckRequestButton.Content = T("request.check");
                CheckRequestButton.IsEnabled = !_lic.IsWorking;
                DiscardRequestButton.Content = T("request.discard");
                DiscardNoteText.Text = T("request.discard.note");
            }
            else
            {
                NameLabel.Text = T("request.name");
                EmailLabel.Text = T("request.emailField");
                EmailNoteText.Text = T("request.emailNote");
                SummaryText.Text = ChosenOffer is { } o
                    ? LicenseText.F(
                        "request.summary",
                        o.TitleFor(LicenseText.Language),
                        OffersService.DurationText(o.Duration),
                        OffersService.DonationText(o) ?? "—",
                        o.DeviceLimit,
                        _lic.MachineId)
                    : "";
                // Switches to the "send again" label after an offline failure or a "notSent:"
                // refusal.
                var retry = _lic.RequestNotice is "offline"
                            || (_lic.RequestNotice?.StartsWith("notSent:") == true);
                SendButton.Content = T(retry ? "request.sendAgain" : "request.send");
                UpdateSend();
            }

            // Each notice code selects a text and a brush key; an unknown or null code hides the
            // notice.
            var (notice, noticeColor) = _lic.RequestNotice switch
            {
                "sent" => (T("request.notice.sent"), "StatusSuccessBrush"),
                "offline" => (T("request.notice.offline"), "StatusErrorBrush"),
                "rejected" => (T("request.notice.rejected"), "StatusErrorBrush"),
                "activated" => (T("request.notice.activated"), "StatusSuccessBrush"),
                "licenseInvalid" => (_lic.ActivationError ??
                                     T("request.notice.checkFailed"), "StatusErrorBrush"),
                "checkOffline" => (T("request.notice.checkOffline"),
                    "StatusWarningBrush"),
                "checkFailed" => (T("request.notice.checkFailed"), "StatusWarningBrush"),
                { } n when n.StartsWith("notSent:") =>
                    (n[8..] switch
                    {
                        "offer_not_available" or "unknown_offer_version" =>
                            T("request.error.offerGone"),
                        "too_many_requests" or "rate_limited" =>
                            T("request.error.tooMany"),
                        _ => LicenseText.F("request.error.generic", n[8..])
                    }, "StatusErrorBrush"),
                _ => ((string?)null, "TextSecondaryBrush")
            };
            RequestNoticeText.Visibility = notice == null
                ? Visibility.Collapsed : Visibility.Visible;
            RequestNoticeText.Text = notice ?? "";
            RequestNoticeText.Foreground = Res(noticeColor);
        }

        private void UpdateSend()
        {
            SendButton.IsEnabled = !_lic.IsWorking && ChosenOffer != null
                && !string.IsNullOrWhiteSpace(NameBox.Text)
                && NameBox.Text.Trim().Length <= 120
                && Regex.IsMatch(EmailBox.Text.Trim(), "^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$");
        }

        private void OnRequestFieldChanged(object s, TextChangedEventArgs e)
        {
            // Text set during construction or by RenderOnline can fire this before the window is
            // loaded; those events are ignored.
            if (IsLoaded) UpdateSend();
        }

        private async void OnSendRequestClicked(object s, RoutedEventArgs e)
        {
            // Sending without an offer is a no-op; the send button is already disabled in that
            // case.
            if (ChosenOffer is not { } offer) return;
            // Stores the request details in the manager first; SendRequest then sends what was
            // stored, using the offers sequence current at click time.
            _lic.PrepareRequest(offer, _offers.Sequence,
                NameBox.Text.Trim(), EmailBox.Text.Trim(),
                LicenseText.Language);
            await _lic.SendRequest();
            Render();
        }

        private async void OnCheckRequestClicked(object s, RoutedEventArgs e)
        {
            await _lic.CheckRequest();
            Render();
        }

        private void OnDiscardRequestClicked(object s, RoutedEventArgs e)
        {
            // Besides dropping the pending request, the window clears its own selection and
            // offline message so the flow starts afresh.
            _lic.DiscardRequest();
            _selectedOfferId = null;
            _request = null;
            Render();
        }

        private void OnWhatsAppClicked(object s, RoutedEventArgs e)
        {
            Open(ActivationContact.WhatsAppUrl(_message, _offers.Contacts));
        }

        private void OnEmailClicked(object s, RoutedEventArgs e)
        {
            if (ActivationContact.EmailUrl(
                    _message, T("request.emailSubject"), _offers.Contacts) is { } url)
                Open(url);
        }

        private static void Open(Uri url)
        {
            try
            {
                // UseShellExecute hands the URI to the system's default handler; any failure to
                // launch is ignored.
                Process.Start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true });
            }
            catch { }
        }

        private void OnCopyRequestClicked(object s, RoutedEventArgs e)
        {
            try
            {
                // The null-forgiving operator assumes a message was generated; if the clipboard
                // call throws, the copied flag and label stay unchanged.
                Clipboard.SetText(_message!);
                _copied = true;
                CopyButton.Content = T("activation.copied");
            }
            catch { }
        }

        private void OnImportTextChanged(object s, TextChangedEventArgs e)
        {
            // Same rule as in Render, re-evaluated on each keystroke without a full render.
            ActivateButton.IsEnabled =
                !string.IsNullOrWhiteSpace(ImportBox.Text) && !_lic.IsWorking;
        }

        private void OnImportFileClicked(object s, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "DataMover licence (*.dmlicense;*.txt)|*.dmlicense;*.txt|*.*|*.*",
                Multiselect = false
            };
            if (dialog.ShowDialog(this) != true) return;

            try
            {
                // A licence is a few hundred bytes; refuse anything large enough
                // to exhaust memory (an explicit choice of file, but still).
                if (new FileInfo(dialog.FileName).Length >= 64_000) return;
                ImportBox.Text = File.ReadAllText(dialog.FileName).Trim();
            }
            catch { }
        }

        private async void OnActivateClicked(object s, RoutedEventArgs e)
        {
            var text = ImportBox.Text;
            // The raw text is passed as typed; only the outcome is used here, and errors appear
            // through ActivationError on the next render.
            var (outcome, _) = await _lic.ImportLicense(text);

            // On a server refusal the text is kept so the user can retry; any other outcome clears
            // it.
            if (outcome != LicenseManager.ImportOutcome.RefusedByServer)
                ImportBox.Text = "";
            Render();
        }

        private async void OnCheckOnlineClicked(object s, RoutedEventArgs e)
        {
            // No explicit Render follows; the window relies on the manager's Changed event to show
            // the result.
            await _lic.ConfirmOnline(true);
        }

        private async void OnRemoveClicked(object s, RoutedEventArgs e)
        {
            // Only an explicit OK goes on to remove the licence; Cancel or closing the box leaves
            // it in place.
            if (MessageBox.Show(this, T("license.remove.detail"),
                    T("license.remove.confirm"),
                    MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;
            await _lic.RemoveFromThisComputer();
        }

        private void OnCloseClicked(object s, RoutedEventArgs e) => Close();
    }
}
