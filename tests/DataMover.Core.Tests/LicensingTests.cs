/*
 * Exercises the licence services against the local HTTP server at ServerUrl, and against DownUrl,
 * where nothing answers, so each flow is seen online and offline. Every test instance gets its own
 * folder, and all its managers share it, so a second Manager() reads what the first stored; that
 * is how persistence is checked. A request carries the offer list's sequence, which the server
 * must recognise.
 */
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using DataMover.Core.Services;
using SYSALIX.Commercial.Core;

namespace DataMover.Core.Tests;

/// <summary>
/// The licence screen's services as the window calls them, against the stand-in server that
/// scripts/test.sh starts on 127.0.0.1:5080.
/// </summary>
public class LicensingTests
{
    private const string ServerUrl = "http://127.0.0.1:5080/";
    /// <summary>
    /// Loopback address used as an unreachable server; every call through it is expected to report
    /// offline.
    /// </summary>
    private const string DownUrl = "http://127.0.0.1:9/";
    /// <summary>
    /// Parses as a licence with a validUntil far in the future, so only the server's refusal keeps
    /// it from being valid.
    /// </summary>
    private const string WellFormed = "{\"id\":\"LIC-1\",\"validUntil\":\"2099-01-01T00:00:00Z\"}";
    /// <summary>
    /// Unique per test instance, so stored requests and licences never leak between tests.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "dm-lic-" + Guid.NewGuid().ToString("N"));

    private LicenseManager Manager(string url = ServerUrl) => new(_folder, url);

    private static async Task<OffersService> LoadedOffers()
    {
        var offers = new OffersService(ServerUrl);
        await offers.Refresh();
        return offers;
    }

    /// <summary>A request for the first offer, prepared as the window does and sent.</summary>
    private async Task<LicenseManager> SentRequest(int staleBy = 0)
    {
        var offers = await LoadedOffers();
        var lic = Manager();
        // Subtracting staleBy from the server's sequence sends a request for an outdated offer
        // list; with sequence 3, a staleBy of 1 sends 2, which the server answers with a conflict.
        lic.PrepareRequest(offers.Offers[0], offers.Sequence - staleBy, "Ana Pop", "ana@example.com", "ro");
        await lic.SendRequest();
        return lic;
    }

    [Fact]
    public async Task Refresh_LoadsOffersOrReportsTheServerOffline()
    {
        var offers = await LoadedOffers();
        Assert.Equal(OffersService.OffersStatus.Loaded, offers.Status);
        Assert.Equal(["year", "lifetime"], offers.Offers.Select(o => o.Id));
        Assert.Null(offers.Offers[1].Duration);
        Assert.Equal(3, offers.Sequence);
        Assert.Equal("licences@example.com", offers.Contacts!.Email);
        Assert.Equal("50 EUR", OffersService.DonationText(offers.Offers[0]));

        var down = new OffersService(DownUrl);
        await down.Refresh();
        Assert.Equal(OffersService.OffersStatus.Unavailable, down.Status);
        Assert.Equal("offline", down.Failure);
    }

    [Fact]
    public async Task Message_NamesTheOfferAndComputerAndTheLinksCarryIt()
    {
        var offers = await LoadedOffers();
        var lic = Manager();
        var offer = offers.Offers[0];
        // Set before the message is built, because the assertions look for English text.
        LicenseText.Language = "en";

        var message = ActivationContact.Message(lic.NewRequest(offer, "2.1.0", "en"), offer, offers.Contacts);

        Assert.Contains("One-year licence", message);
        Assert.Contains(lic.MachineId, message);
        Assert.Contains("2.1.0", message);
        Assert.Contains("Language: en", message);
        var mail = ActivationContact.EmailUrl(message, "subject", offers.Contacts)!.AbsoluteUri;
        Assert.StartsWith("mailto:licences@example.com?subject=subject&body=", mail);
        Assert.Contains(Uri.EscapeDataString(lic.MachineId), mail);
        Assert.Equal("https://wa.me/40700000000?text=" + Uri.EscapeDataString(message),
            ActivationContact.WhatsAppUrl(message, offers.Contacts).AbsoluteUri);
        // Without an email contact, EmailUrl gives null rather than a link.
        Assert.Null(ActivationContact.EmailUrl(message, "subject", offers.Contacts! with { Email = null }));
    }

    [Fact]
    public async Task OnlineRequest_IsSentCheckedAndDiscarded()
    {
        var lic = await SentRequest();

        Assert.Equal("sent", lic.RequestNotice);
        Assert.True(lic.PendingRequest!.Sent);
        Assert.NotNull(lic.PendingRequest.RequestId);
        Assert.Contains(lic.PendingRequest.RequestId!, lic.PendingContactBlock());

        // The server leaves every request in its waiting state unless a test changes it, so the
        // check keeps LastState at that value.
        await lic.CheckRequest();
        Assert.Equal("în așteptare", lic.PendingRequest.LastState);

        lic.DiscardRequest();
        Assert.Null(lic.PendingRequest);
        // A fresh manager on the same folder sees no pending request, so discarding also clears
        // what was stored.
        Assert.Null(Manager().PendingRequest);
    }

    [Fact]
    public async Task SendRequest_ReportsAStaleSequenceAndAnUnreachableServer()
    {
        var lic = await SentRequest(staleBy: 1);
        // The server's conflict error code follows the notSent prefix.
        Assert.Equal("notSent:unknown_offer_version", lic.RequestNotice);
        Assert.False(lic.PendingRequest!.Sent);

        // Shares the folder but not the server, and reports offline rather than a server error.
        var offline = Manager(DownUrl);
        await offline.SendRequest();
        Assert.Equal("offline", offline.RequestNotice);
    }

    [Fact]
    public async Task CheckRequest_ReportsARejectionAndImportsAnIssuedLicence()
    {
        var lic = await SentRequest();
        var state = ServerUrl + "requests/" + lic.PendingRequest!.RequestId + "/state";
        // Sets the request's state through the server's test endpoint, first to a rejection and
        // then to an issued licence carrying WellFormed.
        using var http = new HttpClient();

        (await http.PutAsJsonAsync(state, new { state = "respinsă" })).EnsureSuccessStatusCode();
        await lic.CheckRequest();
        Assert.Equal("rejected", lic.RequestNotice);

        (await http.PutAsJsonAsync(state, new { state = "licență emisă", license = WellFormed })).EnsureSuccessStatusCode();
        await lic.CheckRequest();
        // The issued licence is imported, but the server answers 403 to every licence action, so
        // the notice is licenseInvalid and the state is RefusedByServer.
        Assert.Equal("licenseInvalid", lic.RequestNotice);
        Assert.NotNull(lic.ActivationError);
        Assert.Equal(LicenseState.RefusedByServer, lic.State);

        var offline = Manager(DownUrl);
        await offline.CheckRequest();
        Assert.Equal("checkOffline", offline.RequestNotice);
    }

    [Fact]
    public async Task ImportLicense_KeepsARefusedLicenceUntilItIsRemoved()
    {
        var lic = Manager();

        // Text that is not a licence gives Invalid with an error message and leaves the state
        // Neutral.
        var (invalid, error) = await lic.ImportLicense("not a licence");
        Assert.Equal(LicenseManager.ImportOutcome.Invalid, invalid);
        Assert.NotNull(error);
        Assert.Equal(LicenseState.Neutral, lic.State);

        var (refused, _) = await lic.ImportLicense(WellFormed);
        Assert.Equal(LicenseManager.ImportOutcome.RefusedByServer, refused);
        Assert.Equal("LIC-1", lic.License!.Id);
        // Confirming again does not lift the refusal, and a new manager reads it back; only
        // RemoveFromThisComputer returns the state to Neutral.
        await lic.ConfirmOnline(true);
        Assert.Equal(LicenseState.RefusedByServer, lic.State);
        Assert.False(lic.HasFullAccess);
        Assert.Equal(LicenseState.RefusedByServer, Manager().State);

        await lic.RemoveFromThisComputer();
        Assert.Equal(LicenseState.Neutral, lic.State);
        Assert.Null(Manager().License);
    }

    [Fact]
    public async Task ImportLicense_WithoutTheServerNeverGivesFullAccess()
    {
        var lic = Manager(DownUrl);

        // With no server to confirm it, a well-formed licence waits in NeedsOnline and never gives
        // full access.
        var (outcome, _) = await lic.ImportLicense(WellFormed);
        Assert.Equal(LicenseManager.ImportOutcome.NeedsOnline, outcome);
        Assert.Equal(LicenseState.NeedsOnline, lic.State);

        // A validUntil already in the past is reported as Expired even offline. The machine id
        // stays the same across managers on one folder.
        await lic.ImportLicense("{\"id\":\"LIC-2\",\"validUntil\":\"2020-01-01T00:00:00Z\"}");
        Assert.Equal(LicenseState.Expired, lic.State);
        Assert.Equal(lic.MachineId, Manager(DownUrl).MachineId);
    }

    [Fact]
    public void LicenseText_GivesEveryKeyInEachLanguageAndTheChoiceIsKept()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "DataMover.sln"))) root = Path.GetDirectoryName(root)!;
        var code = string.Concat(new[] { "src/Client", "src/Core" }
            .SelectMany(dir => Directory.GetFiles(Path.Combine(root, dir), "*.cs", SearchOption.AllDirectories))
            .Select(File.ReadAllText));
        // Collects quoted literals that start with one of the listed prefixes and a dot, and drops
        // those ending in .json, which are file names such as offers.json.
        var keys = Regex.Matches(code, "\"((?:activation|license|offers?|request|import|message)\\.[A-Za-z.]+)\"")
            .Select(m => m.Groups[1].Value).Where(key => !key.EndsWith(".json")).Distinct().ToList();
        Assert.True(keys.Count > 60);
        foreach (var language in new[] { "ro", "en", "es" })
        {
            LicenseText.Language = language;
            // A key that translates to itself counts as missing in that language.
            Assert.All(keys, key => Assert.NotEqual(key, LicenseText.T(key)));
        }

        // The chosen language must read back and must also be written to settings.json.
        AppSettings.LicenseLanguage = "es";
        Assert.Equal("es", AppSettings.LicenseLanguage);
        Assert.Contains("\"es\"", File.ReadAllText(Path.Combine(AppSettings.Folder, "settings.json")));
    }
}
