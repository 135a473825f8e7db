using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using TheraMon2Client.Communication;
using TheraMon2Client.Communication.Interfaces.Models;
using TheraMon2Client.Helper;
using Xunit;

namespace TheraMon2Client.Tests
{
    /// <summary>
    /// The webservice stand-in on port 5081 with the data.xml it ships with.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:5081";
        public const string PracticeCode = "PRAXIS-4711";
        /// <summary>
        /// The Server constructor loads data.xml and builds the chip table, so the data file is
        /// read when the fixture is created, before Start binds the port.
        /// </summary>
        private readonly TheraMonServer.Server _server = new TheraMonServer.Server(Path.Combine(Events.Root, "stubs", "TheraMonServer", "data.xml"));

        public ServerFixture()
        {
            // HttpListener.Start throws if the prefix is already taken, and that would fail the
            // fixture and every test in the class.
            _server.Start(5081);
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }

    public class CommunicationTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The error texts asserted below are the English ones, so the culture is passed explicitly
        /// instead of using the machine's.
        /// </summary>
        private static readonly CultureInfo English = CultureInfo.GetCultureInfo("en");
        private readonly CommunicationService _service = new CommunicationService();

        public CommunicationTests()
        {
            // Each test therefore starts connected to the instance of PracticeCode.
            Assert.True(_service.SetConnection(ServerFixture.Url, ServerFixture.PracticeCode).Success);
        }

        [Fact]
        public void GoodCodeGivesTheInstanceAndKeepsItsIds()
        {
            var result = _service.TestConnection(ServerFixture.Url + "/", "LABOR-0815", English);

            Assert.True(result.Success);
            Assert.Equal("Labor Beispiel", result.InstanceName);
            Assert.Equal(2, result.Type);
            // These ids are the attributes of the data.xml instance whose code is LABOR-0815, sent
            // back by /api/connect. The asserts show TestConnection keeps them in the service.
            Assert.Equal("86baeac6-b091-4d37-8712-8b681172f6b7", _service.GetOemId());
            Assert.Equal("8629e421-1e5b-4164-903e-6095d43f3a34", _service.GetCustomerId());
            Assert.Equal("f3131b58-1197-4a4a-95b5-7d9af3263cf7", _service.GetTenantId());
        }

        [Fact]
        public void RefusedConnectionsSayWhy()
        {
            Assert.Equal("Authentication with B2 service (" + ServerFixture.Url + ") failed. See inner exception for details.", _service.TestConnection(ServerFixture.Url, "WRONG", English).ErrorMessage);
            Assert.Equal("The client address or code parameters is missing.", _service.TestConnection(" ", ServerFixture.PracticeCode, English).ErrorMessage);
            Assert.Equal("Invalid address string for B2 services (ftp://x). See inner exception for details.", _service.TestConnection("ftp://x", "A", English).ErrorMessage);
            Assert.Equal("Remote service point could not be contacted at the transport level.", _service.TestConnection("http://127.0.0.1:1", "A", English).ErrorMessage);
            // After a refused SetConnection, the OEM id is expected to read as an empty string.
            Assert.False(_service.SetConnection(ServerFixture.Url, "WRONG").Success);
            Assert.Equal(string.Empty, _service.GetOemId());
        }

        [Fact]
        public void ChipIsCreatedFoundLockedAndDeleted()
        {
            var serial = NewSerial();
            var activation = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);
            var category = Guid.NewGuid();

            // For an unknown serial, /api/chip answers a Chip marked i:nil, which the service must
            // turn into null.
            Assert.False(_service.IsChipRegistered(serial));
            Assert.Null(_service.GetChipBySerial(serial));
            var created = _service.CreateChip(serial, Guid.Empty, activation, null, category, "Notiz");
            var found = _service.GetChipBySerial(serial);
            found.Locked = true;
            Assert.True(_service.UpdateChip(found));

            Assert.Equal(created.Id, found.Id);
            // Dates travel with seven fractional digits, one per tick, so the exact activation
            // time comes back.
            Assert.Equal(activation, found.ActivationDate);
            Assert.Null(found.TestDate);
            Assert.Equal(category, found.CategoryId);
            Assert.True(_service.IsChipRegistered(serial));
            Assert.True(_service.IsChipLocked(serial));
            Assert.False(_service.IsChipTested(serial));
            // A soft delete only sets Deleted, so the chip stays stored but no longer counts as
            // registered. A force delete then removes it, and a second force delete finds nothing
            // and returns false.
            Assert.True(_service.DeleteChip(serial, false));
            Assert.False(_service.IsChipRegistered(serial));
            Assert.True(_service.DeleteChip(serial, true));
            Assert.Null(_service.GetChipBySerial(serial));
            Assert.False(_service.DeleteChip(serial, true));
        }

        [Fact]
        public void UploadedMeasurementsAreAnalysedAndTheTestDateIsSet()
        {
            var serial = NewSerial();
            var chip = _service.CreateChip(serial, Guid.Empty, DateTime.UtcNow, null, Guid.Empty, "");
            IoHelper.CreateUploadFile(serial);
            IoHelper.Save(serial, new List<MeasureItemClient>
            {
                new MeasureItemClient { MeasureDate = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc), Data = 36.5m },
                new MeasureItemClient { MeasureDate = new DateTime(2026, 12, 1, 8, 15, 0, DateTimeKind.Utc), Data = 2.9m, IsVoltage = true }
            });
            var file = IoHelper.GetUploadFileName(serial);

            // With nothing uploaded yet, Analyze returns false and analyzetest answers -1.
            Assert.False(_service.AnalyzeChipData(serial));
            Assert.Equal(-1, _service.AnalyzeChipDataSetTest(serial));
            Assert.True(_service.UploadChipData(serial, file));
            Assert.True(_service.AnalyzeChipData(serial));
            // Taken just before the server stamps TestDate with UtcNow, so the returned ticks must
            // lie between this and the time read afterwards.
            var before = DateTime.UtcNow.Ticks;
            var ticks = _service.AnalyzeChipDataSetTest(serial);
            Assert.True(_service.ConfirmFirstPointerSet(serial));
            Assert.True(_service.LogChipInfo(serial, new ChipLogInfo { Number = serial, ItemCount = 2 }));

            Assert.InRange(ticks, before, DateTime.UtcNow.Ticks);
            // Seven fractional digits keep all ticks, so the stored test date matches the returned
            // number exactly.
            Assert.Equal(ticks, _service.GetChipBySerial(serial).TestDate.Value.Ticks);
            Assert.True(_service.IsChipTested(serial));
            // The report branch is chosen before the access code is checked, so WebClient needs no
            // code header. The path is lowercased, so the mixed case matches.
            var report = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(ServerFixture.Url + "/Report/GetTestReportClient?chipId=" + chip.Id);
            Assert.Contains("<tr><th>Mean temperature</th><td>36.5</td></tr>", report);
            Assert.Contains("<tr><th>Hours worn</th><td>0.25</td></tr>", report);
            // Each count is one because this chip received exactly one confirmation and one log
            // call.
            Assert.Contains("<tr><th>First pointer confirmations</th><td>1</td></tr>", report);
            Assert.Contains("<tr><th>Chip logs</th><td>1</td></tr>", report);
        }

        [Fact]
        public void PatientsAreFoundByName()
        {
            // Matching is case-insensitive against "LastName FirstName" of the connected
            // instance's patients.
            var patients = _service.SearchPatients("MUSTER");

            Assert.Equal(new[] { "Mustermann Erika", "Musterfrau Max" }, patients.Select(p => p.ToString()));
            Assert.Equal(new DateTime(1984, 3, 12), patients[0].Birthday);
            Assert.Null(patients[1].Birthday);
            Assert.Empty(_service.SearchPatients("Beispiel"));
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            var encryption = new EncryptionService();
            string publicKey, privateKey;
            // A fresh 1024-bit key pair is made for each run. The public-only XML encrypts, and
            // the XML with private parts decrypts.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                publicKey = rsa.ToXmlString(false);
                privateKey = rsa.ToXmlString(true);
            }

            var encrypted = encryption.EncryptAsymmetric(publicKey, "Zugangscode 4711");

            Assert.Equal("Zugangscode 4711", encryption.DecryptAsymmetric(privateKey, encrypted));
            // An empty public key is expected to give an empty string rather than an exception.
            Assert.Equal(string.Empty, encryption.EncryptAsymmetric("", "x"));
            Assert.Equal("Grüße", encryption.DecryptString(encryption.EncryptString("Grüße", "geheim"), "geheim"));
            Assert.Equal("Temperatur 36,5", encryption.DecompressString(encryption.CompressString("Temperatur 36,5")));
        }

        private static string NewSerial()
        {
            // The first 8 bytes of a new Guid in hex with hyphens, e.g. "3F-A0-1B-77-C2-09-5D-E4",
            // which is 23 characters.
            return BitConverter.ToString(Guid.NewGuid().ToByteArray(), 0, 8);
        }
    }
}
