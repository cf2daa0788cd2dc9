using System.Globalization;
using System.Text.Json;
using SYSALIX.Commercial.Core;

namespace DataMover.Core.Services;

/// <summary>Where the user sends a manual request.</summary>
public sealed record OfferContacts(string? WhatsApp, string? Email);

/// <summary>
/// The offers the licence server publishes, with its contacts and the sequence that a request
/// must name.
/// </summary>
public sealed class OffersService
{
    public enum OffersStatus { Unknown, Refreshing, Loaded, Unavailable }

    private sealed record OffersReply(int Sequence, OfferContacts? Contacts, List<DonationOffer>? Offers);

    public static OffersService Shared { get; } = new(AppSettings.ServerUrl);

    private readonly Server _server;

    public OffersService(string serverUrl) => _server = new Server(serverUrl);

    public event Action? Changed;
    public OffersStatus Status { get; private set; }
    /// <summary>Why the offers are unavailable or empty: "offline", "empty", "http:CODE" or "unreadable".</summary>
    public string? Failure { get; private set; }
    public IReadOnlyList<DonationOffer> Offers { get; private set; } = [];
    public OfferContacts? Contacts { get; private set; }
    public int Sequence { get; private set; }

    public async Task Refresh()
    {
        Status = OffersStatus.Refreshing;
        Changed?.Invoke();
        var reply = await _server.Send(HttpMethod.Get, "offers");
        OffersReply? offers = null;
        try
        {
            if (reply is { Ok: true }) offers = reply.Body.Deserialize<OffersReply>(Server.Json);
        }
        catch (JsonException) { }

        if (offers?.Offers is { } list)
        {
            (Status, Offers, Contacts, Sequence) = (OffersStatus.Loaded, list, offers.Contacts, offers.Sequence);
            Failure = list.Count == 0 ? "empty" : null;
        }
        else
        {
            Status = OffersStatus.Unavailable;
            Failure = reply == null ? "offline" : reply.Ok ? "unreadable" : "http:" + reply.Status;
        }
        Changed?.Invoke();
    }

    public static string FailureText(string code) =>
        code == "offline" ? LicenseText.T("offers.offline") : LicenseText.F("offers.failed", code);

    /// <summary>The donation with its currency, or null when the offer asks none.</summary>
    public static string? DonationText(DonationOffer offer) =>
        offer.DonationAmount is > 0 and var amount
            ? string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1}", amount, offer.Currency)
            : null;

    /// <summary>The duration in days, or lifetime when there is none.</summary>
    public static string DurationText(int? duration) =>
        duration is { } days ? LicenseText.F("offer.days", days) : LicenseText.T("offer.lifetime");
}
