namespace SYSALIX.Commercial.Core;

/// <summary>An offer of the licence server; Duration is in days, null for a lifetime licence.</summary>
public sealed record DonationOffer(
    string Id,
    Dictionary<string, string>? Titles,
    decimal? DonationAmount,
    string? Currency,
    int? Duration,
    int DeviceLimit,
    DateTimeOffset? AvailableUntil)
{
    public string TitleFor(string language) =>
        Titles?.GetValueOrDefault(language) ?? Titles?.GetValueOrDefault("en") ?? Id;
}

/// <summary>What a manual request names: the offer chosen, if any, and this computer.</summary>
public sealed record ActivationRequest(string? OfferId, string MachineId, string Version, string Language);

/// <summary>An online request, prepared and then sent; RequestId and LastState come from the server.</summary>
public sealed class PendingOfferRequest
{
    public string OfferId { get; set; } = "";
    public string OfferTitle { get; set; } = "";
    public int Sequence { get; set; }
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    public string Language { get; set; } = "";
    public bool Sent { get; set; }
    public string? RequestId { get; set; }
    public string? LastState { get; set; }
}
