using System;
using System.Net;
using System.Threading.Tasks;
using DorneLio.Core.Config;
using DorneLio.Core.Contracts;
using DorneLio.Core.Entity;
using DorneLio.Core.EvtArgs;
using DorneLio.Core.Interactor;
using DorneLio.Core.Presenter;
using DorneLio.Tests.Helpers;
using PortalServer;
using Xunit;

namespace DorneLio.Tests.Core
{
    [Collection("portal")]
    public class RegistrationTests
    {
        private readonly MemoryPreferences _prefs = new MemoryPreferences();
        private readonly MemoryCredentials _creds = new MemoryCredentials();
        private readonly FixedNetwork _network = new FixedNetwork();

        private ResponseEventArgs Register(string credential)
        {
            var presenter = new RegistrationCellPresenter(_creds, _prefs, new P10CredentialRegInteractor(_network));
            var done = new TaskCompletionSource<ResponseEventArgs>();
            presenter.CredentialRegistrationEnded += (s, e) => done.TrySetResult(e);
            presenter.AddZalleren10Credential(credential);
            Assert.True(done.Task.Wait(10000), "registration never ended");
            return done.Task.Result;
        }

        [Fact]
        public void NewCredentialIsStoredAndTheSameOneAgainIsDuplicate()
        {
            var portal = new Portal(FreePort.Next());
            portal.Start();
            Environment.SetEnvironmentVariable(PortalSettings.PortalUrlVariable, $"http://127.0.0.1:{portal.Port}/");
            try
            {
                var cred = Guid.NewGuid();
                var first = Register(cred.ToString());
                Assert.True(first.CompletedOk);
                var stored = (Zalleren10Credential)_creds.Stored;
                Assert.Equal(cred, stored.SmartCredential);
                Assert.Equal(Guid.Parse(_prefs.RetrievePreference(SettingsKeys.LocalDeviceId.ToString())), stored.DeviceId);

                var second = Register(cred.ToString());
                Assert.False(second.CompletedOk);
                Assert.Equal("P10RegistrationResponseDuplicate", second.ErrorMesgKey);
            }
            finally
            {
                portal.Stop();
            }
        }

        [Fact]
        public void UnparsableCredentialNoNetworkAndUnreachablePortalAreRefused()
        {
            Assert.Equal("P10ErrorInvalidCredential", Register("not-a-guid").ErrorMesgKey);
            Environment.SetEnvironmentVariable(PortalSettings.PortalUrlVariable, $"http://127.0.0.1:{FreePort.Next()}/");
            Assert.Equal("P10RegistrationResponseServerDown", Register(Guid.NewGuid().ToString()).ErrorMesgKey);
            _network.Reachable = false;
            Assert.Equal("P10RegistrationResponseNoNetwork", Register(Guid.NewGuid().ToString()).ErrorMesgKey);
            Assert.IsType<EmptyCredential>(_creds.Stored);
        }

        [Theory]
        [InlineData(502, "", "P10RegistrationResponseServerDown")]
        [InlineData(500, "", "P10RegistrationResponseServerDown")]
        [InlineData(415, "", "P10RegistrationResponseGarbled")]
        [InlineData(200, "", "P10RegistrationResponseGarbled")]
        [InlineData(200, "{\"Status\":false,\"Message\":\"bad\"}", "P10RegistrationResponseGarbled")]
        [InlineData(200, "<html>not json</html>", "P10RegistrationResponseGarbled")]
        public void PortalAnswersGiveTheirKeys(int status, string body, string key)
        {
            int port = FreePort.Next();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() =>
            {
                var ctx = listener.GetContext();
                ctx.Response.StatusCode = status;
                var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            });
            Environment.SetEnvironmentVariable(PortalSettings.PortalUrlVariable, $"http://127.0.0.1:{port}");
            try
            {
                var outcome = Register(Guid.NewGuid().ToString());
                Assert.False(outcome.CompletedOk);
                Assert.Equal(key, outcome.ErrorMesgKey);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
