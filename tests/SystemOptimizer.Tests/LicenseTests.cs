/*
 * Checks licence storage, the offline signature check, and online activation without reaching
 * Payhip. Online tests point PAYHIP_API_URL at a closed local port or at a local HttpListener that
 * answers like the server. They reset the variable in finally so later tests see the default URL.
 * Refused activations are also checked to leave no active licence behind.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SystemOptimizerV8.Tests
{
    public class LicenseTests : ScratchTest
    {
        [Fact]
        public void OfflineActivationIsSavedForAYearAndLoadedBack()
        {
            // Starts with no saved licence, so the first load is inactive.
            File.Delete(LicenseFile);
            Assert.False(SystemServices.LoadLicense().Active);
            try
            {
                // The spaces around the email must be trimmed before saving.
                SystemServices.ActivateOffline(" buyer@example.com ", "KEY");
                LicenseInfo loaded = SystemServices.LoadLicense();
                Assert.True(loaded.Active);
                Assert.Equal("buyer@example.com", loaded.Email);
                Assert.Equal(DateTimeKind.Local, loaded.ExpiresAt.Kind);
                // Expiry is one year from saving, with a minute allowed for the test to run, and
                // it loads back as local time.
                Assert.InRange(loaded.ExpiresAt, DateTime.Now.AddYears(1).AddMinutes(-1), DateTime.Now.AddYears(1));
                // Corrupt JSON must load as an inactive licence instead of throwing.
                File.WriteAllText(LicenseFile, "{ not json");
                Assert.False(SystemServices.LoadLicense().Active);
            }
            finally { File.Delete(LicenseFile); }
        }

        [Fact]
        public void OfflineKeyCheckRefusesAnythingButTheVendorsSignature()
        {
            Assert.Matches("^[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}$", SystemServices.GetMachineCode());
            Assert.Equal(SystemServices.GetMachineCode(), SystemServices.GetMachineCode());
            string payhipKey = SystemServices.GeneratePayhipKey("buyer@example.com");
            Assert.Matches("^[A-Z0-9]{5}(-[A-Z0-9]{5}){4}$", payhipKey);
            // The same key results despite different case and a leading space, because the email
            // is normalised.
            Assert.Equal(payhipKey, SystemServices.GeneratePayhipKey(" Buyer@Example.com"));

            using (var otherVendor = new RSACryptoServiceProvider(2048))
            {
                // A valid signature of this machine code from a different key pair must still be
                // refused, as must blanks, bad Base64 and the Payhip-style key.
                string forged = Convert.ToBase64String(otherVendor.SignData(Encoding.UTF8.GetBytes(SystemServices.GetMachineCode()), "SHA256"));
                foreach (string key in new[] { "", "   ", "not base64!", payhipKey, forged })
                    Assert.False(SystemServices.IsValidLicenseKey(key));
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. After Stop nothing listens there, which
            // the unreachable-server test relies on.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void OnlineActivationRefusesBlankFieldsAndReportsAnUnreachableServer()
        {
            LicenseInfo info; string msg;
            Assert.False(SystemServices.ActivateOnlinePayhip("buyer@example.com", " ", out info, out msg));
            Assert.Equal("Enter email and license key.", msg);

            int closedPort = FreePort();
            Environment.SetEnvironmentVariable("PAYHIP_API_URL", "http://127.0.0.1:" + closedPort + "/api");
            try
            {
                // Nothing listens on the port, so the request throws and the catch-all message is
                // returned.
                Assert.False(SystemServices.ActivateOnlinePayhip("buyer@example.com", "ABCDE-FGHIJ", out info, out msg));
                Assert.StartsWith("Online activation failed", msg);
                Assert.False(SystemServices.LoadLicense().Active);
            }
            finally { Environment.SetEnvironmentVariable("PAYHIP_API_URL", null); }
        }

        [Fact]
        public async Task OnlineActivationRefusesUnknownDisabledAndForeignKeys()
        {
            int port = FreePort();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            Environment.SetEnvironmentVariable("PAYHIP_API_URL", "http://127.0.0.1:" + port);
            try
            {
                foreach (var answer in new[] {
                    new { Body = "", Says = "not found" },
                    new { Body = "{\"data\":{\"enabled\":false,\"license_key\":\"K\",\"buyer_email\":\"buyer@example.com\"}}", Says = "disabled" },
                    new { Body = "{\"data\":{\"enabled\":true,\"license_key\":\"K\",\"buyer_email\":\"other@example.com\"}}", Says = "another email" } })
                {
                    // Serves exactly one request per answer on a background thread and returns its
                    // path, query and secret header for checking after the call.
                    Task<string> asked = Task.Run(() =>
                    {
                        HttpListenerContext call = server.GetContext();
                        string query = call.Request.Url.PathAndQuery + " " + call.Request.Headers["product-secret-key"];
                        byte[] body = Encoding.UTF8.GetBytes(answer.Body);
                        call.Response.OutputStream.Write(body, 0, body.Length);
                        call.Response.Close();
                        return query;
                    });
                    LicenseInfo info; string msg;
                    // The enabled check comes before the email check, so the second answer is
                    // refused as disabled even though its email matches ignoring case.
                    Assert.False(SystemServices.ActivateOnlinePayhip("Buyer@Example.com", "AB+CD", out info, out msg));
                    Assert.Contains(answer.Says, msg);
                    string query = await asked;
                    // The + in the key must arrive escaped as %2B, and a non-blank
                    // product-secret-key header must follow the space.
                    Assert.StartsWith("/license/verify?license_key=AB%2BCD ", query);
                    Assert.False(string.IsNullOrWhiteSpace(query.Substring(query.IndexOf(' '))));
                }
                // None of the refusals saved a licence.
                Assert.False(SystemServices.LoadLicense().Active);
            }
            finally { Environment.SetEnvironmentVariable("PAYHIP_API_URL", null); server.Stop(); }
        }
    }
}
