/*
 * Drives the main client windows end to end on the shared UI thread against a local HTTP server
 * run by the class fixture. The tests then check what lands in the DbManager connection store, the
 * settings and the upload archive. The fixture points XDG_CONFIG_HOME and XDG_DATA_HOME at a fresh
 * temporary folder, and each test's constructor empties the stored connection list. Forms come
 * from a Ninject kernel built on TheraMon2Module, are created and driven through Ui.Run, and are
 * reached by control name or private field through reflection. Dispose closes the main window and
 * clears event-aggregator subscribers so no handler outlives its test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Ionic.Zip;
using Ninject;
using Ninject.Parameters;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Communication.Interfaces.Models;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.Db;
using TheraMon2Client.EventAggregator;
using TheraMon2Client.Helper;
using TheraMon2Client.Models;
using TheraMon2Client.Properties;
using TheraMon2Client.Views;
using Xunit;

namespace TheraMon2Client.Tests
{
    /// <summary>
    /// The webservice stand-in on port 5082, and the stored connections and settings in a folder
    /// of the test's own.
    /// </summary>
    public sealed class MainProgramFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:5082";
        /// <summary>
        /// The server reads data.xml under Events.Root and listens on the port that Url names once
        /// the constructor starts it.
        /// </summary>
        private readonly TheraMonServer.Server _server = new TheraMonServer.Server(Path.Combine(Events.Root, "stubs", "TheraMonServer", "data.xml"));

        public MainProgramFixture()
        {
            // A new GUID folder per fixture keeps stored connections and settings of earlier runs
            // out of reach.
            var home = Path.Combine(Path.GetTempPath(), "TheraMon2Client.Tests", Guid.NewGuid().ToString());
            // These variables have to be set before anything reads them, which is why the fixture
            // sets them rather than each test.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            _server.Start(5082);
        }

        public void Dispose()
        {
            // Runs once after the last test of the class, so every test shares one running server.
            _server.Stop();
        }
    }

    public class MainProgramTests : IClassFixture<MainProgramFixture>, IDisposable
    {
        /// <summary>
        /// xUnit builds the class anew for each fact, so each test gets its own kernel and its own
        /// resolved forms.
        /// </summary>
        private readonly StandardKernel _kernel = new StandardKernel(new TheraMon2Module());
        private FrmMain _main;

        public MainProgramTests()
        {
            // Reload, clear and Save run in that order so every test starts with no connection,
            // both in memory and in the stored file.
            DbManager.Instance.Reload();
            DbManager.Instance.Database.Connections.Clear();
            DbManager.Instance.Save();
        }

        public void Dispose()
        {
            // Only tests that called ShowMain set _main; the close goes through Ui.Run because the
            // form belongs to the UI thread.
            if (_main != null)
            {
                Ui.Run(() => _main.Close());
            }

            Ui.ForgetSubscriptions();
        }

        [Fact]
        public void FirstConnectionIsStoredAndOpened()
        {
            // With the store emptied, the main window opens on UcFirstConnection, as the assert
            // below checks.
            ShowMain();
            // The first view is kept before connecting, because after the switch the content panel
            // holds UcStandard instead.
            var first = Ui.Run(() => (Control)Content());

            Ui.Run(() =>
            {
                Ui.Find<TextBox>(first, "txtBoxAddress").Text = MainProgramFixture.Url;
                Ui.Find<TextBox>(first, "txtBoxAccessCode").Text = "PRAXIS-4711";
                Ui.Find<Button>(first, "btnConnect").PerformClick();
            });
            // Connecting swaps the panel content later, so the test polls until UcStandard is
            // shown.
            Ui.WaitUntil(() => Content() is UcStandard);

            Assert.IsType<UcFirstConnection>(first);
            var stored = DbManager.Instance.Database.Connections.Single();
            Assert.Equal("Praxis Dr. Beispiel", stored.InstanceName);
            Assert.Equal(1, stored.Type);
            Assert.True(stored.LastUsed);
            // Assert.Same shows the main window holds the very object in the store.
            Assert.Same(stored, _main.CurrentConnection);
        }

        [Fact]
        public void NewConnectionIsAddedAndEdited()
        {
            // Forms are resolved inside Ui.Run because WinForms controls must be created on the
            // thread that runs their message loop.
            var added = Ui.Run(() => _kernel.Get<FrmNewConnection>());
            Ui.Run(() =>
            {
                added.Show();
                Ui.Find<TextBox>(added, "txtBoxAddress").Text = MainProgramFixture.Url;
                Ui.Find<TextBox>(added, "txtBoxAccessCode").Text = "LABOR-0815";
                Ui.Find<Button>(added, "btnSave").PerformClick();
            });
            // The test polls because btnSave sets DialogResult only after it has finished.
            Ui.WaitUntil(() => added.DialogResult == DialogResult.OK);
            Ui.Run(() => added.Close());
            // The Ninject ConstructorArgument named "id" hands the new entry's ID to the edit
            // form's constructor.
            var edited = Ui.Run(() => _kernel.Get<FrmEditConnection>(new ConstructorArgument("id", added.NewConnectionId)));
            Ui.Run(() =>
            {
                edited.Show();
                Ui.Find<TextBox>(edited, "txtBoxAccessCode").Text = "PRAXIS-4711";
                Ui.Find<Button>(edited, "btnSave").PerformClick();
            });
            Ui.WaitUntil(() => edited.DialogResult == DialogResult.OK);
            Ui.Run(() => edited.Close());

            // Single proves the edit changed the existing entry and added no second one.
            var stored = DbManager.Instance.Database.Connections.Single();
            Assert.Equal(added.NewConnectionId, stored.Id);
            Assert.Equal("PRAXIS-4711", stored.Code);
            Assert.Equal("Praxis Dr. Beispiel", stored.InstanceName);
        }

        [Fact]
        public void StoredConnectionIsNotAddedTwice()
        {
            // Store adds to the in-memory list without saving; the form reads that same list
            // through DbManager.Instance.
            Store(MainProgramFixture.Url, "PRAXIS-4711");
            var added = Ui.Run(() => _kernel.Get<FrmNewConnection>());

            Ui.Run(() =>
            {
                added.Show();
                // The address is upper-cased with a trailing space and the code is lower-cased,
                // yet the form must still match them to the stored pair and refuse to save.
                Ui.Find<TextBox>(added, "txtBoxAddress").Text = MainProgramFixture.Url.ToUpperInvariant() + " ";
                Ui.Find<TextBox>(added, "txtBoxAccessCode").Text = "praxis-4711";
            });
            // Post is used instead of Run because the click opens a modal error box, which would
            // block Invoke until it closed; Answer closes it from the test thread.
            Ui.Post(() => Ui.Find<Button>(added, "btnSave").PerformClick());
            Ui.Answer(Resources.Err_Dialog_Title, DialogResult.OK);
            Ui.Run(() => added.Close());

            Assert.Single(DbManager.Instance.Database.Connections);
        }

        [Fact]
        public void DeletedConnectionGivesWayToTheNextOne()
        {
            // Marking the first entry LastUsed makes the main window open it; the second entry is
            // the one expected to survive the delete.
            Store(MainProgramFixture.Url, "PRAXIS-4711").LastUsed = true;
            Store(MainProgramFixture.Url, "LABOR-0815");
            // Saved before ShowMain so both entries and the LastUsed flag are on disk as well as
            // in memory.
            DbManager.Instance.Save();
            ShowMain();
            Ui.WaitUntil(() => Content() is UcStandard);

            // Posted because the click waits on the delete confirmation box that Answer closes
            // below.
            Ui.Post(() => Ui.Field<ToolStripButton>(_main, "btnDeleteConnection").PerformClick());
            Ui.Answer(Resources.FrmMain_DeleteConnection_Caption, DialogResult.Yes);
            Ui.WaitUntil(() => Content() is UcTech);

            Assert.Equal("LABOR-0815", DbManager.Instance.Database.Connections.Single().Code);
            Assert.Equal("LABOR-0815", _main.CurrentConnection.Code);
        }

        [Fact]
        public void ChosenLanguageIsSavedPublishedAndShown()
        {
            var published = new List<string>();
            // Subscribes before the window exists so every LanguageChanged message carries its
            // "language" value into the list.
            this.Subscribe(MessageType.LanguageChanged, message => published.Add(message.GetValue<string>("language")));
            ShowMain();

            // Index 1 is the entry the asserts expect to be "en".
            Ui.Run(() => Ui.Field<ToolStripComboBox>(_main, "comboBoxLanguage").SelectedIndex = 1);

            Assert.Equal("en", Settings.Default.Languange);
            Assert.Equal("en", published.Last());
            Assert.Equal("File", Ui.Field<ToolStripMenuItem>(_main, "mnuFiles").Text);
            Assert.Equal("Connect to ALDATIA server", Ui.Find<Label>(Content(), "lblTitle").Text);
            // Switching back to index 0 restores the German title and leaves that language saved
            // for later tests.
            Ui.Run(() => Ui.Field<ToolStripComboBox>(_main, "comboBoxLanguage").SelectedIndex = 0);
            Assert.Equal("Mit ALDATIA-Server verbinden", Ui.Find<Label>(Content(), "lblTitle").Text);
        }

        [Fact]
        public void ChosenSpeedIsSavedAndGivenToTheReader()
        {
            ShowMain();
            // The test relies on this resolving to the reader service the main window updates,
            // since it reads that object's private _interval afterwards.
            var reader = _kernel.Get<IDataTerminalService>();

            // Posted so the test thread can go on while the menu click opens the settings form.
            Ui.Post(() => Ui.Field<ToolStripMenuItem>(_main, "mnuSettings").PerformClick());
            Form settings = null;
            Ui.WaitUntil(() => (settings = Application.OpenForms.OfType<FrmSettings>().FirstOrDefault()) != null);
            Ui.Run(() =>
            {
                Ui.Find<RadioButton>(settings, "rbStable").Checked = true;
                Ui.Find<Button>(settings, "btnSave").PerformClick();
            });
            // The form counts as done once it is no longer visible.
            Ui.WaitUntil(() => !settings.Visible);

            // The test expects rbStable to store 200 and pass the same value to the reader.
            Assert.Equal(200, Settings.Default.ReaderInterval);
            Assert.Equal(200, Ui.Field<int>(reader, "_interval"));
            // Resets the setting to 50 so later tests start from that interval.
            Settings.Default.ReaderInterval = 50;
            Settings.Default.Save();
        }

        [Fact]
        public void PatientIsPickedFromTheSearch()
        {
            // The connection is set before the form is resolved so its search goes to the local
            // server.
            _kernel.Get<ICommunicationService>().SetConnection(MainProgramFixture.Url, "PRAXIS-4711");
            var patients = Ui.Run(() => _kernel.Get<FrmPatient>());

            Ui.Run(() =>
            {
                // SetTechVersion(true) is the reason the title is expected to be
                // FrmPatient_Title_Tech.
                patients.SetTechVersion(true);
                patients.Show();
                Ui.Find<TextBox>(patients, "txtBoxSearch").Text = "Musterfrau";
                Ui.Find<Button>(patients, "btnSearch").PerformClick();
                // The list is filled within the same UI call, since the assert below reads the
                // selection without waiting.
                Ui.Find<ListBox>(patients, "lstPatients").SelectedIndex = 0;
            });

            Assert.Equal(Guid.Parse("75f5278e-ad56-44e6-83be-d156546f1a8b"), patients.GetSelectedClientId());
            Assert.Equal(Resources.FrmPatient_Title_Tech, Ui.Find<Label>(patients, "lblTitle").Text);
            Ui.Run(() => patients.Close());
        }

        [Fact]
        public void EachCategoryKeepsItsOwnId()
        {
            // Each call builds a fresh form, selects the given index and returns that category's
            // ID, disposing the form afterwards.
            Func<int, Guid> chosen = index => Ui.Run(() =>
            {
                using (var form = _kernel.Get<FrmTimeAndCategory>())
                {
                    Ui.Find<ComboBox>(form, "comboBoxCategory").SelectedIndex = index;
                    return form.GetSelectedCategoryId();
                }
            });

            // The same index in two separate forms must give one ID, and a different index must
            // give another.
            Assert.Equal(chosen(3), chosen(3));
            Assert.NotEqual(chosen(3), chosen(4));
        }

        [Fact]
        public void UploadFileHoldsMeasurementsAndUserMemory()
        {
            // Ticks % 100 gives a suffix from 0 to 99, for example "-37", so repeated runs seldom
            // reuse one upload file.
            var serial = "E0-04-01-50-0A-1B-2C-" + DateTime.Now.Ticks % 100;
            var items = new List<MeasureItemClient> { new MeasureItemClient { MeasureDate = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), Data = 36.5m } };

            IoHelper.CreateUploadFile(serial);
            IoHelper.SaveUserMemory(serial, new List<string> { "02-22-88" });
            IoHelper.Save(serial, items);
            // The second Save of the same list must not add an archive entry or a second item, as
            // the asserts below check.
            IoHelper.Save(serial, items);

            using (var zip = ZipFile.Read(IoHelper.GetUploadFileName(serial)))
            {
                // The names are sorted so the comparison does not depend on the order of entries
                // in the archive.
                Assert.Equal(new[] { serial + ".xml", serial + "_mem.xml" }, zip.EntryFileNames.OrderBy(n => n));
                var read = (List<MeasureItemClient>)new XmlSerializer(typeof(List<MeasureItemClient>)).Deserialize(zip[serial + ".xml"].OpenReader());
                // Single shows the repeated Save replaced the measurement list instead of adding
                // to it.
                Assert.Equal(36.5m, read.Single().Data);
            }
        }

        private Connection Store(string url, string code)
        {
            // InstanceName is set to the code because no server is asked for one here; nothing is
            // saved.
            var connection = new Connection { Id = DbManager.Instance.GetNextId(), BaseUrl = url, Code = code, InstanceName = code };
            DbManager.Instance.Database.Connections.Add(connection);
            return connection;
        }

        private void ShowMain()
        {
            _main = Ui.Run(() => _kernel.Get<FrmMain>());
            Ui.Run(() => _main.Show());
            // The window fills its content panel later, so ShowMain waits until a child appears.
            Ui.WaitUntil(() => Content() != null);
        }

        private Control Content()
        {
            var panel = Ui.Field<Panel>(_main, "contentPanel");
            // The first child is taken as the current view; an empty panel gives null, which
            // ShowMain and the tests poll on.
            return panel.Controls.Count > 0 ? panel.Controls[0] : null;
        }
    }
}
