/*
 * Runs DataTerminalService against a Python script that emulates the serial reader and its chips,
 * and also tests ReaderCommand and ReaderTools framing on their own. ReaderFixture starts the
 * script, waits for its first output line, starts SerialPump and the reader, and blocks until the
 * service reports the reader present. Every test in the class shares that one service. Each
 * hardware test calls Place to put a named chip from chip.json on the reader, then triggers one
 * service call and waits for the matching event through WaitFor, which unsubscribes again
 * afterwards. The assembly attribute turns off parallel runs, since tests share the reader
 * process, the static Ui thread and the stored data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Ionic.Zip;
using Ninject;
using TheraMon2Client.Communication;
using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Communication.Interfaces.Models;
using TheraMon2Client.DataTerminal;
using TheraMon2Client.DataTerminal.Interfaces;
using TheraMon2Client.DataTerminal.Interfaces.Events;
using TheraMon2Client.DataTerminal.Reader;
using TheraMon2Client.DataTerminal.StateMachine;
using TheraMon2Client.Helper;
using TheraMon2Client.Properties;
using TheraMon2Client.StandIn;
using TheraMon2Client.Views;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TheraMon2Client.Tests
{
    /// <summary>
    /// The reader stand-in on /dev/ttyUSB0 and one DataTerminalService that has found it.
    /// </summary>
    public sealed class ReaderFixture : IDisposable
    {
        /// <summary>
        /// One service for the whole class; tests subscribe to its events and unsubscribe through
        /// Events.Wait, so handlers do not pile up across tests.
        /// </summary>
        public readonly DataTerminalService Service = new DataTerminalService();
        private readonly Process _standIn;

        public ReaderFixture()
        {
            // The script takes one-line commands on redirected standard input; "--chip none" is
            // passed so it starts without a chip.
            _standIn = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Events.Root, "stubs", "reader", "reader_standin.py") + "\" --chip none")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // The first output line is read and dropped, which makes the fixture wait until the
            // script has started before the service looks for the reader.
            _standIn.StandardOutput.ReadLine();
            // German culture, so ReaderErrorEventArgs.Information comes in German, as asserted in
            // the retry-limit test.
            Service.SetCulture(CultureInfo.GetCultureInfo("de"));
            SerialPump.Start(Service);
            // StartReader is the start action, so the handler is already subscribed when presence
            // is reported; the wait allows 30 seconds and throws TimeoutException after that.
            Events.Wait<ReaderPresentEventArgs>(h => Service.OnReaderPresentChanged += h, h => Service.OnReaderPresentChanged -= h, e => e.ReaderIsPresent, Service.StartReader, 30);
        }

        /// <summary>
        /// Takes any chip off the reader, then places the chip of chip.json with that name and
        /// waits until the service has read it.
        /// </summary>
        public ChipPresentEventArgs Place(string chip)
        {
            // Waiting for force 0 after "remove" and LookForChip clears whatever an earlier test
            // left on the reader. Without it, the next chip event could belong to the old chip.
            Events.Wait<FieldForceChangedEventArgs>(h => Service.OnFieldForceChanged += h, h => Service.OnFieldForceChanged -= h, e => e.Force == 0, () =>
            {
                Control("remove");
                Service.LookForChip();
            });
            // Events with an empty ChipId are skipped, so only the report of the newly placed chip
            // ends the wait.
            return Events.Wait<ChipPresentEventArgs>(h => Service.OnChipPresentChanged += h, h => Service.OnChipPresentChanged -= h, e => e.ChipId != "", () => Control("place " + chip));
        }

        public void Control(string line)
        {
            _standIn.StandardInput.WriteLine(line);
            // Flush makes the script receive the line at once instead of when the buffer fills.
            _standIn.StandardInput.Flush();
        }

        public void Dispose()
        {
            // The reader is stopped before the process is killed, so the service does not keep
            // talking to a port that vanishes.
            Service.StopReader();
            _standIn.Kill();
        }
    }

    /// <summary>
    /// ServerFixture is taken so its server runs for the practice test, which uses its static Url
    /// and PracticeCode.
    /// </summary>
    public class ReaderTests : IClassFixture<ReaderFixture>, IClassFixture<ServerFixture>
    {
        private readonly ReaderFixture _reader;
        private readonly DataTerminalService _service;

        public ReaderTests(ReaderFixture reader, ServerFixture server)
        {
            _reader = reader;
            _service = reader.Service;
        }

        [Fact]
        public void ChipOnTheReaderIsReportedWithItsSerial()
        {
            var present = _reader.Place("blank");

            Assert.Equal("E0-04-01-50-0A-1B-2C-3D", present.ChipId);
            Assert.False(present.ChipInfo.SamplingActivated);
            Assert.False(_service.IsChipActivated());
        }

        [Fact]
        public void FieldLevelsOfTheStatusBecomeFieldStrengths()
        {
            _reader.Place("blank");
            // Each level has the lower bound of its expected strength; for example, level 1 must
            // give a force from 65 up to 66. The order 1, 0, 3 makes every step a change.
            foreach (var level in new[] { new { Level = 1, Low = 65m }, new { Level = 0, Low = 10m }, new { Level = 3, Low = 95m } })
            {
                // The predicate skips force events still reporting the previous level and ends
                // only on one inside the expected band.
                var force = WaitFor<FieldForceChangedEventArgs>(h => _service.OnFieldForceChanged += h, h => _service.OnFieldForceChanged -= h, e => e.Force >= level.Low && e.Force < level.Low + 1, () => _reader.Control("field " + level.Level));
                Assert.InRange(force.Force, level.Low, level.Low + 1);
            }
        }

        [Fact]
        public void ChipTakenOffTheReaderDropsTheFieldToZero()
        {
            _reader.Place("blank");

            var force = WaitFor<FieldForceChangedEventArgs>(h => _service.OnFieldForceChanged += h, h => _service.OnFieldForceChanged -= h, e => e.Force == 0, () => _reader.Control("remove"));

            Assert.Equal(0, force.Force);
        }

        [Fact]
        public void ReadWordGivesTheWordInChipOrder()
        {
            _reader.Place("blank");

            // e => true takes the first WordRead event after the call.
            var read = WaitFor<WordReadEventArgs>(h => _service.OnWordRead += h, h => _service.OnWordRead -= h, e => true, () => _service.ReadWord("Calibration", 2));

            Assert.False(read.HasError);
            Assert.Equal("Calibration", read.Type);
            // temperature offset 0, increase 16.00, compensation 0, voltage offset -100, increase 50.00
            Assert.Equal(new byte[] { 0, 0, 0x40, 0x06, 0, 0, 0x9C, 0xFF, 0x88, 0x13, 0, 0, 0, 0, 0, 0 }, read.Result);
        }

        [Fact]
        public void WrittenAndLockedWordIsReadBackAndRefusesASecondWrite()
        {
            _reader.Place("blank");
            // A fresh GUID per run means the read-back can only match this run's write.
            var oem = Guid.NewGuid();

            var written = WaitFor<WordWrittenEventArgs>(h => _service.OnWordWrittenAndLocked += h, h => _service.OnWordWrittenAndLocked -= h, e => true, () => _service.WriteAndLockWord(oem.ToByteArray().ToList(), "SetOEM", 5));
            var read = WaitFor<WordReadEventArgs>(h => _service.OnWordRead += h, h => _service.OnWordRead -= h, e => true, () => _service.ReadWord("CheckOEM", 5));
            // Writing the same locked word a second time must be reported as an error.
            var again = WaitFor<WordWrittenEventArgs>(h => _service.OnWordWrittenAndLocked += h, h => _service.OnWordWrittenAndLocked -= h, e => true, () => _service.WriteAndLockWord(Guid.NewGuid().ToByteArray().ToList(), "SetOEM", 5));

            Assert.False(written.HasError);
            // new Guid(byte[]) reverses ToByteArray, so equality shows the bytes came back
            // unchanged and in order.
            Assert.Equal(oem, new Guid(read.Result.ToArray()));
            Assert.True(again.HasError);
        }

        [Fact]
        public void ActivatedChipReportsSampling()
        {
            _reader.Place("blank");

            var activated = WaitFor<ActivatedEventArgs>(h => _service.OnActivated += h, h => _service.OnActivated -= h, e => true, _service.ActivateChip);
            // A second LookForChip is needed to get a fresh ChipPresent report that carries the
            // new activation state.
            var present = WaitFor<ChipPresentEventArgs>(h => _service.OnChipPresentChanged += h, h => _service.OnChipPresentChanged -= h, e => e.ChipId != "", _service.LookForChip);

            Assert.False(activated.HasError);
            Assert.True(present.ChipInfo.SamplingActivated);
            Assert.True(_service.IsChipActivated());
        }

        [Fact]
        public void ReadDataDecodesTheBlocksBetweenThePointers()
        {
            _reader.Place("blank");

            // The wait is 30 seconds because a full data read takes longer than the 15-second
            // default.
            var data = WaitFor<ReaderDataEventArgs>(h => _service.OnReaderDataChanged += h, h => _service.OnReaderDataChanged -= h, e => true, () => _service.ReadData(false), 30);

            Assert.Equal(0, data.FirstPointer);
            // The pointers 0 and 3 give blocks 0, 1 and 2, which is 3 × 11 = 33 items, the same
            // items Blank lists.
            Assert.Equal(3, data.NextPointer);
            Assert.Equal(15, data.UserMemoryItems.Count);
            Assert.Equal(Blank(0).Concat(Blank(1)).Concat(Blank(2)), data.Items.Select(i => Tuple.Create(i.Value, i.IsVoltage)));
        }

        [Fact]
        public void MemoryDumpReadsFromTheFirstBlockAndKeepsTheRawBlocks()
        {
            _reader.Place("blank");
            // The pointer is moved to block 2 first, to show that a memory dump ignores it and
            // still starts at 0.
            WaitFor<FirstPointerSetEventArgs>(h => _service.OnFirstPointerSet += h, h => _service.OnFirstPointerSet -= h, e => true, () => _service.SetPointer(0, 2));

            var dump = WaitFor<MemoryDumpEventArgs>(h => _service.OnMemoryDumpChanged += h, h => _service.OnMemoryDumpChanged -= h, e => true, () => _service.ReadData(true), 30);

            Assert.Equal(0, dump.FirstPointer);
            Assert.Equal(3, dump.MemoryDumpItems.Count);
            // Three raw blocks of 11 items each give 33 items.
            Assert.Equal(33, dump.Items.Count);
        }

        [Fact]
        public void NextReadStartsAtTheSetPointer()
        {
            var present = _reader.Place("blank");

            var set = WaitFor<FirstPointerSetEventArgs>(h => _service.OnFirstPointerSet += h, h => _service.OnFirstPointerSet -= h, e => true, () => _service.SetPointer(0, 2));
            // After SetPointer(0, 2), a normal read must return only block 2.
            var data = WaitFor<ReaderDataEventArgs>(h => _service.OnReaderDataChanged += h, h => _service.OnReaderDataChanged -= h, e => true, () => _service.ReadData(false), 30);

            Assert.False(set.HasError);
            // The pointer event names the chip it was set on, which must be the chip just placed.
            Assert.Equal(present.ChipId, set.Serial);
            Assert.Equal(Blank(2), data.Items.Select(i => Tuple.Create(i.Value, i.IsVoltage)));
        }

        [Fact]
        public void UnreadableBlockEndsTheReadWithTheRetryLimitError()
        {
            _reader.Place("damaged");

            var error = WaitFor<ReaderErrorEventArgs>(h => _service.OnReaderError += h, h => _service.OnReaderError -= h, e => true, () => _service.ReadData(false), 30);

            // On the "damaged" chip, the read gives up after its retries and reports this code
            // instead of data.
            Assert.Equal(ReaderError.ReadChip_Read_RetryCounterFull, error.Error);
            Assert.Equal("Die Messdaten konnten nach mehreren Versuchen nicht gelesen werden.", error.Information);
        }

        [Fact]
        public void ReadAndLockOfAChipThatIsGoneFailOnce()
        {
            _reader.Place("blank");
            // The chip is taken off first, so both the read and the lock below address a chip that
            // is no longer there.
            WaitFor<FieldForceChangedEventArgs>(h => _service.OnFieldForceChanged += h, h => _service.OnFieldForceChanged -= h, e => e.Force == 0, () => _reader.Control("remove"));

            var read = WaitFor<WordReadEventArgs>(h => _service.OnWordRead += h, h => _service.OnWordRead -= h, e => true, () => _service.ReadWord("Calibration", 2));
            // An empty start action and a 2-second wait expect no second event; the
            // TimeoutException proves the failure was reported exactly once.
            Assert.Throws<TimeoutException>(() => WaitFor<WordReadEventArgs>(h => _service.OnWordRead += h, h => _service.OnWordRead -= h, e => true, () => { }, 2));
            var locked = WaitFor<LockedEventArgs>(h => _service.OnLocked += h, h => _service.OnLocked -= h, e => true, () => _service.LockWord("SetOEM", 5));
            Assert.Throws<TimeoutException>(() => WaitFor<LockedEventArgs>(h => _service.OnLocked += h, h => _service.OnLocked -= h, e => true, () => { }, 2));

            Assert.True(read.HasError);
            Assert.True(locked.HasError);
        }

        [Fact]
        public void ChipWithAnUnreadableActivationWordIsGivenUpAndTheSearchGoesOn()
        {
            // The field is cleared without Place because this test puts a different chip down
            // itself.
            WaitFor<FieldForceChangedEventArgs>(h => _service.OnFieldForceChanged += h, h => _service.OnFieldForceChanged -= h, e => e.Force == 0, () =>
            {
                _reader.Control("remove");
                _service.LookForChip();
            });

            // The "worn" chip must end in a ChipPresent event with an empty ID, meaning it was
            // given up.
            var givenUp = WaitFor<ChipPresentEventArgs>(h => _service.OnChipPresentChanged += h, h => _service.OnChipPresentChanged -= h, e => true, () => _reader.Control("place worn"));
            // Taking the chip off still brings force 0, which shows the search kept running after
            // giving up.
            var gone = WaitFor<FieldForceChangedEventArgs>(h => _service.OnFieldForceChanged += h, h => _service.OnFieldForceChanged -= h, e => e.Force == 0, () => _reader.Control("remove"));

            Assert.Equal("", givenUp.ChipId);
            Assert.Equal(0, gone.Force);
        }

        [Fact]
        public void PracticeReadsARegisteredChipOnceTheFieldIsBack()
        {
            var communication = new CommunicationService();
            communication.SetConnection(ServerFixture.Url, ServerFixture.PracticeCode);
            var kernel = new StandardKernel(new TheraMon2Module());
            // Rebinding to constants makes UcStandard use the shared reader service and this
            // connection instead of new instances.
            kernel.Rebind<IDataTerminalService>().ToConstant(_service);
            kernel.Rebind<ICommunicationService>().ToConstant(communication);
            var serial = _reader.Place("registered").ChipId;
            // Registers the placed chip on the server so the view treats it as a known chip.
            communication.CreateChip(serial, Guid.Empty, DateTime.UtcNow, null, Guid.Empty, "");
            // The old upload file is deleted so the archive checked at the end can only come from
            // this read.
            File.Delete(IoHelper.GetUploadFileName(serial));
            var form = Ui.Run(() => new Form());
            var view = Ui.Run(() => kernel.Get<UcStandard>());
            var start = Ui.Find<Button>(view, "btnStart");
            // The server date is taken before the read as the lower bound for the newest sample.
            var readAt = communication.GetCurrentSystemDate();
            try
            {
                Ui.Run(() =>
                {
                    view.Activate();
                    form.Controls.Add(view);
                    form.Show();
                });
                Ui.WaitUntil(() => start.Enabled);
                _reader.Control("field 0");
                // Field level 0 must disable Start and level 3 must enable it again, proving the
                // view follows the field.
                Ui.WaitUntil(() => !start.Enabled);
                _reader.Control("field 3");
                Ui.WaitUntil(() => start.Enabled);

                Ui.Run(() => start.PerformClick());
                // The caption is read on the UI thread so the resource lookup uses that thread's
                // culture, as the dialog does.
                Ui.Answer(Ui.Run(() => Resources.Terminal_Info), DialogResult.OK);
            }
            finally
            {
                // This runs even if a wait times out, so the view and the form are not left
                // holding reader events.
                Ui.Run(() =>
                {
                    view.Deactivate();
                    form.Close();
                });
                Ui.ForgetSubscriptions();
            }

            using (var zip = ZipFile.Read(IoHelper.GetUploadFileName(serial)))
            {
                var read = (List<MeasureItemClient>)new XmlSerializer(typeof(List<MeasureItemClient>)).Deserialize(zip[serial + ".xml"].OpenReader());
                // Only temperatures are kept; voltage items carry no sample time that the asserts
                // check.
                var dates = read.Where(i => !i.IsVoltage).Select(i => i.MeasureDate).ToList();
                // 15 samples 15 minutes apart: the newest at the read (the unused places after it
                // take no time), the one the sensor missed left out but keeping its place
                Assert.Equal(14, dates.Count);
                Assert.InRange(dates.Max().Ticks, readAt.Ticks, DateTime.UtcNow.Ticks);
                // The missed sample keeps its place, so 15 places 15 minutes apart still span 14 ×
                // 15 = 210 minutes.
                Assert.Equal(TimeSpan.FromMinutes(14 * 15), dates.Max() - dates.Min());
            }
        }

        [Fact]
        public void ReaderWithoutAPortFailsEachCommandAndItsReplacementReachesTheStates()
        {
            // This Reader has no port opened, so every command sent must fail with
            // ERR_READER_LOST.
            var reader = new Reader(115200);
            // The command object is built with another Reader and then given this one, so failures
            // on this one must clear its CurrentReaderCommand.
            var command = new TheramonReaderCommand(new Reader(115200)) { Reader = reader };
            var failed = new List<ReaderCommand>();
            reader.ReaderResponse += (sender, e) => failed.Add(e.Command);
            command.CurrentReaderCommand = new ReaderCommand(CommandType.GET_STATUS, new List<byte>());

            reader.SendCommand(new ReaderCommand(CommandType.INVENTORY, new List<byte>()));
            reader.SendCommand(new ReaderCommand(CommandType.GET_STATUS, new List<byte>()));

            // Both commands fail in the order sent and none stays queued.
            Assert.Equal(new[] { CommandType.INVENTORY, CommandType.GET_STATUS }, failed.Select(c => c.Command).ToArray());
            Assert.All(failed, c => Assert.Equal(CommandResult.ERR_READER_LOST, c.Result));
            Assert.Equal(0, reader.InQueue);
            Assert.Null(command.CurrentReaderCommand);
        }

        [Fact]
        public void FramesCarryLengthCrcAndChecksum()
        {
            var inventory = new ReaderCommand(CommandType.INVENTORY, new List<byte>()).Request;
            var statusEm = new ReaderCommand(CommandType.STATUS_EM, new List<byte>()).Request;

            // 0x02, length 9 (5 command bytes, 2 CRC bytes, plus 2), CRC over 26 01 00, XOR from
            // the length byte, 0x03
            Assert.Equal(new byte[] { 0x02, 0x09, 0x88, 0x60, 0x26, 0x01, 0x00, 0xF6, 0x0A, 0x3A, 0x03 }, inventory);
            Assert.Equal(new byte[] { 0x02, 0x03, 0xFD, 0xFE, 0x03 }, statusEm);
        }

        [Fact]
        public void ReplyResultAndDataAreTakenFromTheirPlaces()
        {
            var reset = new ReaderCommand(CommandType.SPI_WRITE_WITH_RF_RESET, new List<byte>());
            // Replies are built by hand so result and data parsing are tested without a reader.
            reset.Response.AddRange(new byte[] { 0x02, 0x04, 0xF2, 0x00, 0xF6, 0x03 });
            var inventory = new ReaderCommand(CommandType.INVENTORY, new List<byte>());
            inventory.Response.AddRange(new byte[] { 0x02, 0x0E, 0x88, 0x12, 0, 0, 1, 2, 3, 4, 5, 6, 7, 8, 0x00, 0x03 });
            var shortReply = new ReaderCommand(CommandType.GET_STATUS, new List<byte>());
            // Three bytes are too short to hold a result, so the result must be UNKNOWN and the
            // data empty.
            shortReply.Response.AddRange(new byte[] { 0x02, 0x01, 0x03 });

            // CheckCommandResponse takes its argument by ref, so the result is written into the
            // variables asserted below.
            ReaderTools.CheckCommandResponse(ref reset);
            ReaderTools.CheckCommandResponse(ref inventory);
            ReaderTools.CheckCommandResponse(ref shortReply);

            Assert.Equal(CommandResult.OK, reset.Result);
            Assert.Equal(CommandResult.ERR_NO_TAG, inventory.Result);
            // The eight data bytes 1 to 8 come back reversed, as 8 down to 1.
            Assert.Equal(new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }, ReaderTools.GetResponseData(inventory));
            Assert.Equal(CommandResult.UNKNOWN, shortReply.Result);
            Assert.Empty(ReaderTools.GetResponseData(shortReply));
            // For each of these types, a reply shorter than the data that type expects must give
            // no data instead of a partial slice.
            foreach (var type in new[] { CommandType.INVENTORY, CommandType.GET_STATUS, CommandType.READ_SINGLE_WORD, CommandType.READ_MEASURE_DATA })
            {
                var cut = new ReaderCommand(type, new List<byte>());
                cut.Response.AddRange(new byte[] { 0x02, 0x0C, 0x88, 0x00, 0, 1, 2, 3, 4, 5, 0x00, 0x03 });
                Assert.Empty(ReaderTools.GetResponseData(cut));
            }
        }

        /// <summary>
        /// The items block n of the blank chip in chip.json gives: its temperatures, -100 for each
        /// unused place of the last block, then its voltage.
        /// </summary>
        private static IEnumerable<Tuple<decimal, bool>> Blank(int block)
        {
            // Each block holds 10 temperature places and then the voltage at index 10; block 2
            // shows the last three places unused.
            var blocks = new[]
            {
                new[] { 36.5m, 36.75m, 37m, 36.25m, 35.5m, 22m, 21.5m, 21.75m, 34.5m, 36m, 3.0m },
                new[] { 36.5m, 36.5m, 36.75m, 37.25m, 37m, 36.5m, 36m, 35.75m, 36.25m, 36.5m, 2.96m },
                new[] { 35m, 34.5m, 23.25m, 22.5m, 22m, 35.75m, 36m, -100m, -100m, -100m, 1.9m }
            };
            // Only index 10 is marked as a voltage; for example, Blank(2) ends with (-100, false)
            // three times and then (1.9, true).
            return blocks[block].Select((value, index) => Tuple.Create(value, index == 10));
        }

        private static T WaitFor<T>(Action<EventHandler<T>> subscribe, Action<EventHandler<T>> unsubscribe, Func<T, bool> match, Action start, int seconds = 15)
        {
            // The default of 15 seconds applies unless a caller passes more, as the data reads do
            // with 30.
            return Events.Wait(subscribe, unsubscribe, match, start, seconds);
        }
    }
}
