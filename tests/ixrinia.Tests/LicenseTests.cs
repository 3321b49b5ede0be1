/*
 * Checks how the licence types refuse when nothing grants a licence. The cases are the global
 * LicenseSingleton with no licence set, LicenseFactory with a registry holding at most an edition,
 * an expired local licence, the web server's developer licence, and a host licence request
 * answered by RefusingLicenseServer. Feature gates are read by reflection through Gate, which
 * turns a throwing getter into its exception so that one assertion covers every gate.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.License;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using Xunit;
using ICredentialsProvider = ixrinia.Communications.ICredentialsProvider;

namespace ixrinia.Tests
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel, and several tests here replace the
    /// static LicenseSingleton provider and licence, so they must not overlap.
    /// </summary>
    [Collection("LicenseSingleton")]
    public class LicenseTests
    {
        // The feature gates of ILicense.
        private static readonly string[] s_Gates = typeof(ILicense).GetProperties()
            .Where(p => p.Name.EndsWith("Allowed") || p.Name == "IsDesignerLicense" || p.Name == "IsDeveloperApiLicense")
            .Select(p => p.Name).ToArray();

        /// <summary>
        /// PropertyInfo.GetValue wraps an exception from the getter in TargetInvocationException,
        /// and returning the inner exception lets the caller check either a boxed false or an
        /// exception type. Any other exception, such as the null that GetProperty gives for a wrong
        /// name, still fails the test.
        /// </summary>
        private static object Gate(ILicense license, string name)
        {
            try
            {
                return typeof(ILicense).GetProperty(name).GetValue(license);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                return e.InnerException;
            }
        }

        [Fact]
        public void WithNoLicenceSetTheGlobalLicenceRefusesEverything()
        {
            LicenseSingleton.LicenseProvider = new LicenseProvider();

            ILicense license = LicenseSingleton.License;

            Assert.IsType<NullLicense>(license);
            Assert.False(license.IsValid);
            // The count pins the gate list: adding or renaming a gate property on ILicense changes
            // it, and this assertion must change with it.
            Assert.Equal(17, s_Gates.Length);
            // Assert.Equal(false, object) compares against the boxed result, so a gate that threw
            // fails here with its exception as the actual value.
            Assert.All(s_Gates, gate => Assert.Equal(false, Gate(license, gate)));
            Assert.False(license.Check());
            Assert.Throws<InvalidOperationException>(() => license.Request());
        }

        [Fact]
        public void OnAMachineWithoutLicenceTheFactoryGivesNoValidLicence()
        {
            // As the runtime client builds it (037 RuntimeApplicationInstance).
            var factory = new LicenseFactory(new EmptyRegistry(),
                LicenseFactory.CreateProtectionPlusLocalLicense,
                type => new HostLicense(type),
                type => throw new NotSupportedException());

            // The last creator passed to the factory throws NotSupportedException, so neither of
            // these calls may use it.
            ILicense client = factory.CreateLicense(ProductType.Runtime);
            ILicense developer = factory.CreateLicense(ProductType.DeveloperTrial);

            // No host has granted a licence, so the host licence grants nothing.
            Assert.IsType<HostLicense>(client);
            Assert.False(client.IsValid);
            Assert.False(client.Check());
            Assert.All(s_Gates, gate => Assert.Equal(false, Gate(client, gate)));
            Assert.IsType<NullLicense>(developer);
            Assert.False(developer.IsValid);
        }

        [Fact]
        public void ARegisteredEditionWithoutUsableLicenceFileGivesNoValidLicence()
        {
            var registry = new EmptyRegistry { Edition = LicenseFactory.EditionRegistered };
            var factory = new LicenseFactory(registry,
                LicenseFactory.CreateProtectionPlusLocalLicense,
                type => new HostLicense(type),
                type => throw new NotSupportedException());
            // Counts CreateLicenseError events; the two calls below together are expected to raise
            // it twice.
            int errors = 0;
            factory.CreateLicenseError += (sender, args) => errors++;

            // The licence-key library is not there: the local licence cannot be opened.
            ILocalLicense local = factory.CreateLocalLicense(ProductType.Soarchitect);
            ILicense license = factory.CreateLicense(ProductType.DeveloperTrial);

            // A failed open still yields a usable object: NullLocalLicense reports the error in
            // its registration code and refuses unlock codes.
            Assert.IsType<NullLocalLicense>(local);
            Assert.StartsWith("Error: ", local.RegistrationCode);
            Assert.False(local.ApplyUnlockCode("12345-67890"));
            Assert.Equal(2, errors);
            Assert.False(license.IsValid);
        }

        [Fact]
        public void AnExpiredLicenceMakesEveryFeatureGateThrow()
        {
            LicenseSingleton.LicenseProvider = new LicenseProvider();
            LicenseSingleton.License = new SingleServerLocalLicense(ProductType.Soarchitect);

            ILicense license = LicenseSingleton.License;

            Assert.True(license.IsExpired);
            // Gate unwraps each getter's exception, so this checks that every gate throws
            // LicenseException rather than returning false.
            Assert.All(s_Gates, gate => Assert.IsType<LicenseException>(Gate(license, gate)));
        }

        [Fact]
        public void TheWebServerDeveloperLicenceRefusesWithoutALocalLicence()
        {
            // As the web server builds it (040 GlobalLicenseInitializer).
            var factory = new LicenseFactory(new EmptyRegistry(),
                LicenseFactory.CreateProtectionPlusLocalLicense, type => throw new NotSupportedException(), type => throw new NotSupportedException());

            // The three product types combine as flags into one ProductType value.
            var license = new ObdeRioDeveloperLicense(ProductType.Web | ProductType.BrowserInterface | ProductType.WebInterface, factory);

            Assert.False(license.IsValid);
            Assert.All(s_Gates, gate => Assert.Equal(false, Gate(license, gate)));
        }

        [Fact]
        public void TheHostLicenceRequestFailsAgainstARefusingLicenceServer()
        {
            using (var server = new RefusingLicenseServer())
            {
                var connection = new Connection
                {
                    InternetAddress = "127.0.0.1",
                    CentralPort = (ushort)server.Port,
                    Username = "USER",
                    Password = "PASSWORD",
                    TimeoutSeconds = 10,
                    UseCommonCredentials = false
                };
                var remoteHost = new LicenseRemoteHost(connection, new NoCredentials(), NullLoggerFactory.Instance, LicenseType.SmartClient);

                // GetAwaiter().GetResult() rethrows the task's own exception rather than an
                // AggregateException, so Assert.Throws sees the HostException.
                var exception = Assert.Throws<HostException>(() => remoteHost.GetHostLicenseAsync().GetAwaiter().GetResult());

                Assert.Equal((int)TelnetReturnCode.LICE_INVALID_USER, exception.ErrorCode);
                // The remote host is disposed inside the using block, before the server's listener
                // stops.
                remoteHost.Dispose();
            }
        }

        private class NoCredentials : ICredentialsProvider
        {
            /// <summary>
            /// Reports that no credentials are available: the out value is default and the result
            /// is false.
            /// </summary>
            public bool GetCredentials(string description, Connection connection, out Credentials credentials, bool forceConfirmCredentials = false)
            {
                credentials = default;
                return false;
            }

            public Task<Credentials?> GetCredentialsAsync(string description, Connection connection, CancellationToken cancellationToken, bool forceConfirmCredentials = false)
            {
                return Task.FromResult<Credentials?>(null);
            }
        }

        /// <summary>
        /// A registry holding at most the licence edition.
        /// </summary>
        private class EmptyRegistry : IRegistry
        {
            public string Edition { get; set; }

            public bool TryGetValue(RegistrySection section, string key, string name, RegistryType type, out object value)
            {
                // value is set to Edition even when the lookup fails, so callers must go by the
                // returned bool. Only the edition value under the licence key is found, and only
                // once Edition is set.
                value = Edition;
                return Edition != null && key == LicenseFactory.RegkeyLicense && name == LicenseFactory.RegvalEdition;
            }

            public RegistryValue[] EnumerateValues(RegistrySection section, string key) => new RegistryValue[0];
            /// <summary>
            /// Writes and deletes throw, so a test fails if the factory tries to change the
            /// registry.
            /// </summary>
            public void SetValue(RegistrySection section, string key, string name, RegistryType type, object value, RegistryOption option = RegistryOption.CreateAlways) => throw new NotSupportedException();
            public object GetValue(RegistrySection section, string key, string name, RegistryType type) => TryGetValue(section, key, name, type, out object value) ? value : null;
            public void DeleteValue(RegistrySection section, string key, string name) => throw new NotSupportedException();
            public void DeleteKey(RegistrySection section, string key) => throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Licence-server stand-in on 127.0.0.1: it answers every request with a refusal of the
    /// sign-on (return code 3/2, user not accepted), so no licence is ever granted.
    /// </summary>
    internal sealed class RefusingLicenseServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free loopback port, which is read back through Port after
        /// Start.
        /// </summary>
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);

        public RefusingLicenseServer()
        {
            m_Listener.Start();
            // ServeAsync runs on the thread pool without being awaited and ends when Dispose stops
            // the listener.
            Task.Run(ServeAsync);
        }

        public int Port => ((IPEndPoint)m_Listener.LocalEndpoint).Port;

        private async Task ServeAsync()
        {
            // Return code at bytes 20..23: primary 3, secondary 2.
            var refusal = new byte[64];
            // Each of the two codes takes two bytes, high byte first, so only the second byte of
            // each is set and the other 62 bytes stay zero.
            refusal[21] = 0x03;
            refusal[23] = 0x02;

            try
            {
                while (true)
                {
                    using (TcpClient client = await m_Listener.AcceptTcpClientAsync().ConfigureAwait(false))
                    using (NetworkStream stream = client.GetStream())
                    {
                        var request = new byte[1024];
                        // Every read, whatever its length, gets one full 64-byte refusal. A read
                        // of 0 means the client closed, and the outer loop goes back to accept the
                        // next client.
                        while (await stream.ReadAsync(request, 0, request.Length).ConfigureAwait(false) > 0)
                        {
                            await stream.WriteAsync(refusal, 0, refusal.Length).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Stopping the listener makes the pending accept throw, which ends ServeAsync through its
        /// catch.
        /// </summary>
        public void Dispose()
        {
            m_Listener.Stop();
        }
    }
}
