using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Moq;
using NUnit.Framework;
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Networking;
using Raldevan.Shared.Configuration;
using Raldevan.Shared.Configuration.FeatureManager.Providers;
using StandInServices;

namespace Raldevan.Shared.Tests
{
    /// <summary>
    /// Signs in against the stand-in services (started in-process on a free port with a copy of
    /// their data folder) and loads the configuration through ConfigServiceProvider and
    /// ConfigServiceClient.
    /// </summary>
    [TestFixture]
    public class StandInServicesTests
    {
        /// <summary>
        /// Must be a client in users.json, with RedirectUri among its redirect_uris; otherwise
        /// authorize answers 400 instead of redirecting.
        /// </summary>
        private const string ClientId = "raldevan-assistant";
        private const string RedirectUri = "http://localhost:7079/";

        private string _dataFolder;
        private StandInServer _server;

        [SetUp]
        public void SetUp()
        {
            // A fresh copy per test: the first test rewrites config.json, and that change must not
            // reach other tests or the copied-from data.
            _dataFolder = Path.Combine(Path.GetTempPath(), "standin-" + Path.GetRandomFileName());
            Directory.CreateDirectory(_dataFolder);
            foreach (var file in Directory.GetFiles(Path.Combine(TestContext.CurrentContext.TestDirectory, "data"), "*.json"))
            {
                File.Copy(file, Path.Combine(_dataFolder, Path.GetFileName(file)));
            }

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _server = new StandInServer(port, _dataFolder);
            _server.Start();
        }

        [TearDown]
        public void TearDown()
        {
            _server.Dispose();
            Directory.Delete(_dataFolder, true);
        }

        [Test]
        public async Task SignIn_WithTokenFromStandIn_LoadsConfiguredValues()
        {
            var oidc = new OidcClient(new OidcClientOptions
            {
                Authority = _server.BaseUri.AbsoluteUri,
                ClientId = ClientId,
                RedirectUri = RedirectUri,
                Scope = "openid profile offline_access",
                Browser = new RedirectOnlyBrowser()
            });
            var login = await oidc.LoginAsync(new LoginRequest
            {
                FrontChannelExtraParameters = new Parameters { { "audience", "https://audience.example" } }
            });
            Assert.That(login.IsError, Is.False, login.Error);
            // No login_hint is sent, so this is the default user of users.json.
            Assert.That(login.User.FindFirst("sub")?.Value, Is.EqualTo("ada.lovelace@example.com"));
            var refreshed = await oidc.RefreshTokenAsync(login.RefreshToken);
            Assert.That(refreshed.IsError, Is.False, refreshed.Error);

            var provider = CreateProvider(refreshed.AccessToken);
            var result = await provider.SignIn(Mock.Of<IUser>());

            var flags = provider.AllFlags();
            Assert.Multiple(() =>
            {
                Assert.That(result.LoginResult, Is.EqualTo(LoginReason.Logged_In));
                Assert.That(flags["AgentConfigurationRefreshInterval"].Data, Is.EqualTo(300d));
                Assert.That(flags["agentIdleTime"].Data, Is.EqualTo(300d));
                Assert.That(flags["customerId"].Data, Is.EqualTo("customer-100"));
                Assert.That(flags["userId"].Data, Is.EqualTo("user-1001"));
                Assert.That(flags["logLevel"].Data, Is.EqualTo(LogLevel.Info));
            });

            // The data files are read again on each request.
            var config = Path.Combine(_dataFolder, "config.json");
            // Replace needs the exact text, with one space after the colon; if the file is
            // formatted otherwise nothing changes and the last assertion fails.
            File.WriteAllText(config, File.ReadAllText(config).Replace("\"agentIdleTime\": 300", "\"agentIdleTime\": 450"));
            await provider.RefreshAsync();
            // flags was taken before the refresh, so this holds only while the refresh updates
            // those same items.
            Assert.That(flags["agentIdleTime"].Data, Is.EqualTo(450d));
        }

        [Test]
        public async Task SignIn_WithoutValidToken_ReportsFailure()
        {
            var provider = CreateProvider("not-a-token");

            var result = await provider.SignIn(Mock.Of<IUser>());

            Assert.That(result.LoginResult, Is.Not.EqualTo(LoginReason.Logged_In));
            Assert.That(provider.AllFlags(), Is.Empty);
        }

        private ConfigServiceProvider CreateProvider(string accessToken)
        {
            var environment = new Mock<IRaldevanEnvironment>();
            environment.Setup(e => e.ConfigServiceEndpoint).Returns(_server.ConfigServiceEndpoint.AbsoluteUri);
            var statusManager = new Mock<IStatusManager>();
            statusManager.Setup(s => s.RaldevanEnvironment).Returns(environment.Object);
            statusManager.Setup(s => s.IsInternetConnected()).Returns(true);
            statusManager.Setup(s => s.ShouldSuspendCapture()).Returns(false);
            var tokenVault = new Mock<ITokenVault>();
            tokenVault.Setup(t => t.AccessToken).Returns(accessToken);
            var auth0Client = new Mock<IAuth0Client>();
            // Auth0 sign-in is mocked to succeed, so the outcome rests on the config service
            // accepting the access token.
            auth0Client.Setup(a => a.TryLoggedInAsync(It.IsAny<IUser>(), It.IsAny<bool>())).ReturnsAsync(true);
            var userManager = new Mock<IUserManager>();
            userManager.Setup(u => u.CurrentUser).Returns(Mock.Of<IUser>());

            var provider = new ConfigServiceProvider(Mock.Of<ILogger>(),
                new ConfigServiceClient(statusManager.Object, tokenVault.Object), statusManager.Object);
            provider.Initialize(userManager.Object, auth0Client.Object, environment.Object,
                Mock.Of<IFeatureManager>(), Mock.Of<INetworkManager>());
            return provider;
        }

        /// <summary>
        /// A browser that asks the authority once and answers with where it redirects, without
        /// following it (nothing listens on the redirect URI).
        /// </summary>
        private sealed class RedirectOnlyBrowser : IBrowser
        {
            public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
            {
                // With redirects off, the authority's redirect stays the response and its Location
                // can be read; following it would reach the redirect URI, where nothing listens.
                using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                using var response = await http.GetAsync(options.StartUrl, cancellationToken);
                var location = response.Headers.Location?.AbsoluteUri;
                // Errors the authority sends back by redirect also start with EndUrl and count as
                // Success here; their error parameters reach OidcClient in the response.
                return location != null && location.StartsWith(options.EndUrl)
                    ? new BrowserResult { ResultType = BrowserResultType.Success, Response = location }
                    : new BrowserResult { ResultType = BrowserResultType.UnknownError, Error = $"HTTP {(int)response.StatusCode}" };
            }
        }
    }
}
