/*
 * Runs the Brimeto.AuthAPI client against a LicenceServer on a free loopback port. The server
 * refuses the app check, the trial and the configuration list, and takes part only in the token
 * login. xUnit builds a new instance for each test, so every test gets its own server and
 * issued-token table. The constructor points the static WebClient.LicensingHost at that server,
 * and Dispose closes it. The tests check how the client reports each refusal and how
 * UpdateFromJson turns app JSON into days left and GUI status.
 */
using System.Net;
using System.Net.Sockets;
using Brimeto.AuthAPI;
using Brimeto.AuthAPI.UserStatus;
using Brimeto.AuthAPI.View;
using Newtonsoft.Json.Linq;
using NORRALINServer;
using Xunit;

namespace faCADes.Tests;

public class AuthAPITests : IDisposable {
    const string Jwk = @"{""e"":""AQAB"", ""kid"":""product_00000000-0000-0000-0000-000000000000"", ""kty"":""RSA"", ""n"":""PUBLIC_KEY_MODULUS_PLACEHOLDER""}";
    readonly LicenceServer server;

    public AuthAPITests() {
        // Port 0 lets the OS pick a free loopback port. The probe is stopped again so that the
        // LicenceServer can bind that same number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop();
        server = new LicenceServer(port);
        // This is static, so every client call made in the test after this line goes to this
        // instance's server.
        Brimeto.AuthAPI.WebClient.LicensingHost = $"localhost:{port}";
    }

    public void Dispose() => server.Dispose();

    /// <summary>
    /// The uuid becomes the last segment of the /api/apps/ path the server echoes back. The config
    /// test passes a fresh Guid so its config folders are its own.
    /// </summary>
    static LeaseManager NewLease(string uuid = "00000000-0000-0000-0000-000000000000") =>
        Status.LeaseManagerFromData("faCADes", uuid, "1.0.0", Jwk, true);

    [Fact]
    public async Task CheckLicenseIsRefusedByTheServer() {
        var lease = NewLease();
        var changed = new List<string>();
        lease.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        // The server answers the apps path with may_use, licensed and may_buy all false and an
        // inactive, unavailable trial. The test expects that answer to raise PropertyChanged for
        // LeaseState and to leave the status Unlicensed.
        await lease.CheckLicense();
        Assert.Contains("LeaseState", changed);
        Assert.False(lease.LeaseState.MayUse);
        Assert.Equal("faCADes", lease.Application.Name);
        Assert.Equal(ApplicationGUIStatus.Unlicensed, lease.Application.GUIStatus);
    }

    [Fact]
    public async Task TrialIsRefusedByTheServer() {
        // The server answers any /api/trial path with 403 and may_use false, which StartTrial must
        // turn into false.
        Assert.False(await LeaseManagerGUIHelper.StartTrial("00000000-0000-0000-0000-000000000000"));
    }

    [Fact]
    public async Task LoginAcceptsOnlyTheIssuedToken() {
        // The server stores a random 8-hex-digit token under the e-mail address and answers only
        // generated_token. The test reads the token straight from the server's table.
        Assert.True((bool) (await Status.RequestToken("user@example.com"))["generated_token"]);
        string token = server.Tokens["user@example.com"];
        // A wrong token gets invalid_token, and the issued token stays stored. The correct one
        // then gets a session and is removed, so it works once.
        Assert.True((bool) (await Status.AttemptLogin("user@example.com", "WRONG123"))["invalid_token"]);
        var answer = await Status.AttemptLogin("user@example.com", token);
        Assert.True(answer["invalid_token"].IsNullOrEmpty());
        Assert.False(answer["session"].IsNullOrEmpty());
        // Once the listener is closed, the client gets no answer: RequestToken is expected to give
        // an empty object and AttemptLogin null.
        server.Dispose();
        Assert.Empty(await Status.RequestToken("user@example.com"));
        Assert.Null(await Status.AttemptLogin("user@example.com", token));
    }

    [Fact]
    public async Task SyncConfigsKeepsLocalAndCustomConfigsWhenRefused() {
        var app = NewLease(Guid.NewGuid().ToString()).Application;
        Directory.CreateDirectory(app.SpecificAppCustomConfigFolder("Mine"));
        Directory.CreateDirectory(app.SpecificAppConfigFolder("base"));
        File.WriteAllText(app.SpecificAppConfigVersionFile("base"), "1");
        try {
            // /api/configs answers 503. The local version file for "base" must still be reported,
            // and the custom folder "Mine" must be kept.
            Assert.Equal("1", (await app.SyncConfigs())["base"]);
            Assert.Equal(new[] { "Mine" }, app.ReadLocalCustomConfigs());
        } finally {
            // Both config roots are removed even when an assertion fails, because each run creates
            // them under a new uuid.
            Directory.Delete(app.AppConfigFolder, true);
            Directory.Delete(app.AppCustomConfigFolder, true);
        }
    }

    [Fact]
    public void UpdateFromJsonSetsDaysLeftStatusAndIcon() {
        var app = NewLease().Application;
        // Wraps each fragment with a name and uuid so that only the licence fields differ between
        // the steps below.
        void Update(string json) => app.UpdateFromJson(JObject.Parse(@"{""name"":""faCADes"",""uuid"":""u""," + json + "}"));
        string In(double days) => DateTime.Now.AddDays(days).ToString("o");

        Update($@"""may_use"":true,""trial"":{{""active"":true,""expiry"":""{In(10.5)}""}}");
        // A trial expiring 10.5 days ahead yields 10, so the fraction is dropped.
        Assert.Equal((10, ApplicationGUIStatus.Trial), (app.DaysLeft, app.GUIStatus));
        Update(@"""may_use"":false,""trial"":{""active"":false},""subscriptions"":{""subscriptions"":[{""last"":""2020-01-01""},{""last"":false}]}");
        // Here may_use is false but a subscription list is present. One entry has a past date and
        // one has false; the test still expects Licensed with 999 days.
        Assert.Equal((999, ApplicationGUIStatus.Licensed), (app.DaysLeft, app.GUIStatus));
        Update($@"""may_use"":true,""subscriptions"":{{""subscriptions"":[{{""last"":""{In(20.5)}""}}]}}");
        Assert.Equal((20, ApplicationGUIStatus.Licensed, MaterialDesignThemes.Wpf.PackIconKind.CircleSlice1), (app.DaysLeft, app.GUIStatus, app.GUIStatusIcon));
        Update(@"""may_use"":false,""pricing"":{""scheme"":""free""}");
        // A free pricing scheme gives -1 days and the FreeApp status.
        Assert.Equal((-1, ApplicationGUIStatus.FreeApp), (app.DaysLeft, app.GUIStatus));
    }
}
