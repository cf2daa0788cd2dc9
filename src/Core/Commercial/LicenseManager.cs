/*
 * Keeps this computer's licence and any online licence request in license.json, loading it at
 * construction and saving after each change. Changed is raised whenever the state or the busy
 * count moves. Importing parses the licence text, stores it and asks the server to activate it,
 * and ConfirmOnline repeats that check. State is worked out from the stored licence and the clock
 * on each read, so a server acceptance decays to NeedsOnline after 30 days. A request is prepared,
 * sent and then polled, and the licence is imported once the server returns one.
 */
using System.Text.Json;
using DataMover.Core.Services;

namespace SYSALIX.Commercial.Core;

public enum LicenseState { Neutral, Full, NeedsOnline, Expired, RefusedByServer }

/// <summary>
/// The licence kept on this computer: its text, its id and end, and the server's last word on it.
/// </summary>
public sealed class StoredLicense
{
    public string Text { get; set; } = "";
    public string Id { get; set; } = "";
    public DateTimeOffset? ValidUntil { get; set; }
    public bool Refused { get; set; }
    /// <summary>When the server last accepted it.</summary>
    public DateTimeOffset? AcceptedAt { get; set; }
    /// <summary>The last online check was answered and accepted.</summary>
    public bool Confirmed { get; set; }
}

/// <summary>
/// The licence of this computer and its online request. Only the server's yes makes a licence
/// Full, and only for 30 days after it was given. The state is kept in license.json in the data
/// folder, so a new instance resumes it.
/// </summary>
public sealed class LicenseManager
{
    public enum ImportOutcome { Activated, NeedsOnline, RefusedByServer, Invalid }

    private sealed class Saved
    {
        public string MachineId { get; set; } = "";
        public StoredLicense? License { get; set; }
        public PendingOfferRequest? Pending { get; set; }
    }

    private static readonly TimeSpan ConfirmationLasts = TimeSpan.FromDays(30);

    /// <summary>
    /// Built on first use of the type, from the settings folder and the configured server address.
    /// </summary>
    public static LicenseManager Shared { get; } = new(AppSettings.Folder, AppSettings.ServerUrl);

    private readonly string _file;
    private readonly string? _serverUrl;
    private readonly Server? _server;
    private readonly Saved _saved;
    private int _working;

    public LicenseManager(string dataFolder, string? serverUrl)
    {
        _file = Path.Combine(dataFolder, "license.json");
        _serverUrl = serverUrl;
        if (!string.IsNullOrEmpty(serverUrl)) _server = new Server(serverUrl);
        // A missing file starts empty, and a file holding JSON null also gives a new Saved.
        // Unparsable JSON throws out of the constructor.
        _saved = File.Exists(_file)
            ? JsonSerializer.Deserialize<Saved>(File.ReadAllText(_file), Server.Json) ?? new()
            : new();
        if (_saved.MachineId == "")
        {
            // Takes the first 16 hex digits of a fresh GUID, in upper case, for example
            // 3F2A9C1B7D4E5F60. The ID is made once and saved, so it stays the same across runs.
            _saved.MachineId = Guid.NewGuid().ToString("N")[..16].ToUpperInvariant();
            Save();
        }
    }

    public event Action? Changed;

    public string MachineId => _saved.MachineId;
    public StoredLicense? License => _saved.License;
    public PendingOfferRequest? PendingRequest => _saved.Pending;
    public DateTimeOffset? ValidUntil => License?.ValidUntil;
    public bool Confirmed => License?.Confirmed == true;
    public string? ActivationError { get; private set; }
    /// <summary>The outcome of the last request call: sent, offline, notSent:CODE, rejected, activated, licenseInvalid, checkOffline or checkFailed.</summary>
    public string? RequestNotice { get; private set; }
    public bool OnlineRequestsAvailable => !string.IsNullOrEmpty(_serverUrl);
    public bool IsWorking => _working > 0;
    public bool HasFullAccess => State == LicenseState.Full;

    /// <summary>
    /// The cases are checked in order, so a refusal beats expiry and expiry beats acceptance. For
    /// example, a licence accepted 10 days ago and valid until next year is Full, while one
    /// accepted 31 days ago is NeedsOnline. A null ValidUntil never expires, and a licence never
    /// accepted is NeedsOnline.
    /// </summary>
    public LicenseState State =>
        License switch
        {
            null => LicenseState.Neutral,
            { Refused: true } => LicenseState.RefusedByServer,
            { ValidUntil: { } end } when end < DateTimeOffset.Now => LicenseState.Expired,
            { AcceptedAt: { } at } when DateTimeOffset.Now - at < ConfirmationLasts => LicenseState.Full,
            _ => LicenseState.NeedsOnline
        };

    public async Task<(ImportOutcome, string?)> ImportLicense(string text)
    {
        StoredLicense? license = null;
        try
        {
            using var json = JsonDocument.Parse(text.Trim());
            var root = json.RootElement;
            // Only a JSON object with a non-empty string id counts as a licence, and validUntil is
            // optional. A validUntil that is not a date string makes GetDateTimeOffset throw, and
            // the catch turns that into Invalid.
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("id", out var id)
                && id.ValueKind == JsonValueKind.String && id.GetString() is { Length: > 0 } licenseId)
                license = new StoredLicense
                {
                    Text = text.Trim(),
                    Id = licenseId,
                    ValidUntil = root.TryGetProperty("validUntil", out var until) && until.ValueKind != JsonValueKind.Null
                        ? until.GetDateTimeOffset() : null
                };
        }
        catch (Exception e) when (e is JsonException or FormatException or InvalidOperationException) { }

        if (license == null)
        {
            ActivationError = LicenseText.T("import.invalid");
            Changed?.Invoke();
            return (ImportOutcome.Invalid, ActivationError);
        }
        // The new licence replaces any old one and is saved before the server is asked, so it
        // persists even when the activation call gets no answer.
        _saved.License = license;
        Save();
        var outcome = await CheckLicense("licenses/activate", true);
        return (outcome, ActivationError);
    }

    public async Task ConfirmOnline(bool userAsked)
    {
        if (License != null) await CheckLicense("licenses/confirm", userAsked);
    }

    /// <summary>Asks the server about the stored licence and keeps its answer.</summary>
    private async Task<ImportOutcome> CheckLicense(string path, bool reportOffline)
    {
        var license = License!;
        var reply = await Call(HttpMethod.Post, path, new { license = license.Text, machineId = MachineId });
        var outcome = ImportOutcome.NeedsOnline;
        // This is set before the reply is read. An unanswered call or a 5xx keeps the offline
        // message only when reportOffline is true, so a background confirmation leaves
        // ActivationError empty.
        ActivationError = reportOffline ? LicenseText.T("license.offline") : null;
        // A 2xx clears any earlier refusal and restarts the 30-day Full window from now.
        if (reply is { Ok: true })
        {
            (license.Refused, license.AcceptedAt, ActivationError) = (false, DateTimeOffset.Now, null);
            outcome = ImportOutcome.Activated;
        }
        else if (reply is { Refused: true })
        {
            // A 4xx marks the licence refused, and State ranks that above everything else until a
            // later 2xx clears it.
            license.Refused = true;
            ActivationError = LicenseText.T("license.refused");
            outcome = ImportOutcome.RefusedByServer;
        }
        // Confirmed reflects only this call. An unanswered check clears it but leaves AcceptedAt,
        // so State stays Full until the 30 days run out.
        license.Confirmed = outcome == ImportOutcome.Activated;
        Save();
        Changed?.Invoke();
        return outcome;
    }

    /// <summary>Releases the licence online, whatever the answer, and forgets it.</summary>
    public async Task RemoveFromThisComputer()
    {
        if (License is { } license)
            await Call(HttpMethod.Post, "licenses/release", new { license = license.Text, machineId = MachineId });
        _saved.License = null;
        ActivationError = null;
        Save();
        Changed?.Invoke();
    }

    public ActivationRequest NewRequest(DonationOffer? offer, string version, string language) =>
        new(offer?.Id, MachineId, version, language);

    public void PrepareRequest(DonationOffer offer, int sequence, string name, string email, string language)
    {
        _saved.Pending = new PendingOfferRequest
        {
            OfferId = offer.Id, OfferTitle = offer.TitleFor(language), Sequence = sequence,
            Name = name, Email = email, Language = language
        };
        RequestNotice = null;
        Save();
        Changed?.Invoke();
    }

    public async Task SendRequest()
    {
        // Only a prepared, unsent request is sent; otherwise nothing happens and the notice is
        // unchanged.
        if (PendingRequest is not { Sent: false } pending) return;
        var reply = await Call(HttpMethod.Post, "requests", new
        {
            offerId = pending.OfferId, sequence = pending.Sequence, name = pending.Name,
            email = pending.Email, language = pending.Language, machineId = MachineId
        });
        // The request counts as sent only with a 2xx and a string id. Otherwise the server's error
        // text is used; for example, a 409 without an error field gives notSent:http_409.
        if (reply is { Ok: true } && reply.Text("id") is { } id)
        {
            (pending.Sent, pending.RequestId, pending.LastState) = (true, id, reply.Text("state"));
            RequestNotice = "sent";
        }
        else
            RequestNotice = reply == null ? "offline" : "notSent:" + (reply.Text("error") ?? "http_" + reply.Status);
        // The request is saved either way, so a failed send can be retried with the same data.
        Save();
        Changed?.Invoke();
    }

    /// <summary>Reads the sent request's state, and imports its licence once one is issued.</summary>
    public async Task CheckRequest()
    {
        if (PendingRequest is not { Sent: true } pending) return;
        var reply = await Call(HttpMethod.Get, "requests/" + Uri.EscapeDataString(pending.RequestId!));
        // A non-2xx reply, or one without a string state, leaves LastState as it was.
        if (reply is not { Ok: true } || reply.Text("state") is not { } state)
            RequestNotice = reply == null ? "checkOffline" : "checkFailed";
        else
        {
            pending.LastState = state;
            Save();
            // The rejected state ends the check without importing. Any other state imports a
            // licence only when the reply carries one; without a licence, RequestNotice keeps its
            // earlier value. ImportLicense makes its own activation call.
            if (state == "respinsă")
                RequestNotice = "rejected";
            else if (reply.Text("license") is { } text)
                RequestNotice = (await ImportLicense(text)).Item1 == ImportOutcome.Activated
                    ? "activated" : "licenseInvalid";
        }
        Changed?.Invoke();
    }

    public void DiscardRequest()
    {
        _saved.Pending = null;
        RequestNotice = null;
        Save();
        Changed?.Invoke();
    }

    /// <summary>The name, e-mail and request id of the pending request, as the message repeats them.</summary>
    public string? PendingContactBlock() =>
        PendingRequest is not { } pending ? null
            : string.Join("\n",
                new[]
                {
                    LicenseText.T("request.name") + " " + pending.Name,
                    LicenseText.T("request.emailField") + " " + pending.Email,
                    pending.RequestId is { } id ? LicenseText.F("message.request", id) : null
                }.Where(line => line != null));

    /// <summary>
    /// Every server call passes through here, so IsWorking is true while one is in flight and
    /// Changed fires both when it starts and when it ends. The finally keeps the count balanced
    /// even if Send throws.
    /// </summary>
    private async Task<Server.Reply?> Call(HttpMethod method, string path, object? body = null)
    {
        // With no server address, every call is treated as unanswered.
        if (_server == null) return null;
        _working++;
        Changed?.Invoke();
        try { return await _server.Send(method, path, body); }
        finally
        {
            _working--;
            Changed?.Invoke();
        }
    }

    private void Save()
    {
        // Creates the data folder on the first save, and rewrites the whole state each time.
        Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
        File.WriteAllText(_file, JsonSerializer.Serialize(_saved, Server.Json));
    }
}
