using SYSALIX.Commercial.Core;

namespace DataMover.Core.Services;

/// <summary>
/// The text a user sends to ask for a licence by hand, and the e-mail and WhatsApp links that carry it.
/// </summary>
public static class ActivationContact
{
    public static string Message(ActivationRequest request, DonationOffer? offer, OfferContacts? contacts) =>
        Compose(offer, request.MachineId, request.Version, request.Language, null, contacts);

    public static string MessageForPending(PendingOfferRequest pending, string contactBlock,
        DonationOffer? offer, OfferContacts? contacts, string machineId) =>
        Compose(offer, machineId, UpdateChecker.CurrentVersion, pending.Language, contactBlock, contacts);

    private static string Compose(DonationOffer? offer, string machineId, string version, string language,
        string? contactBlock, OfferContacts? contacts)
    {
        var lines = new List<string?>
        {
            LicenseText.T("message.intro"),
            LicenseText.F("message.offer", offer?.TitleFor(language) ?? LicenseText.T("request.noOffer")),
            LicenseText.F("message.machine", machineId),
            LicenseText.F("message.version", version),
            LicenseText.F("message.language", language),
            contactBlock,
            contacts?.Email is { Length: > 0 } email ? LicenseText.F("message.sendTo", email) : null,
            contacts?.WhatsApp is { Length: > 0 } phone ? LicenseText.F("message.sendTo", phone) : null
        };
        return string.Join("\n", lines.Where(line => line != null));
    }

    /// <summary>A mailto: link to the contacts' e-mail, or null when they have none.</summary>
    public static Uri? EmailUrl(string? message, string subject, OfferContacts? contacts) =>
        contacts?.Email is { Length: > 0 } email
            ? new Uri($"mailto:{email}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(message ?? "")}")
            : null;

    /// <summary>A wa.me link with the text, to the contacts' number when they have one.</summary>
    public static Uri WhatsAppUrl(string? message, OfferContacts? contacts) =>
        new($"https://wa.me/{new string((contacts?.WhatsApp ?? "").Where(char.IsDigit).ToArray())}?text={Uri.EscapeDataString(message ?? "")}");
}
