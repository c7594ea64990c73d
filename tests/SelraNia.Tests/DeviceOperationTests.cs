/*
 * Exercises single device operations on a SimulatedDevice. Each test scripts replies through
 * Answer or queues error codes in ErrorReplies, runs the operations with Run, and then checks two
 * things: the command codes and payloads the device recorded in Requests, and the values each
 * operation parsed from its reply. Codes and Bytes come from ConfigTransferTests through the using
 * static import. A device instance is reused within a test, so Requests keeps growing across its
 * Runs and the asserted counts are running totals.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SelraNia.Resources;
using SelraNia.USB;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using Xunit;
using static SelraNia.Tests.ConfigTransferTests;

namespace SelraNia.Tests
{
    /// <summary>Jobs J12-J18 and the device's error replies.</summary>
    public class DeviceOperationTests
    {
        /// <summary>
        /// Short aliases for the two statuses these tests compare against most often.
        /// </summary>
        const Transaction.CommunicationStatus Completed = Transaction.CommunicationStatus.Completed;
        const Transaction.CommunicationStatus Corrupted = Transaction.CommunicationStatus.Corrupted;

        [Fact]
        public void FactoryDefaultsAndClearFaultsSendOneEmptyCommandAndWantAnEmptyReply()
        {
            // The default Answer returns an empty payload, which these two operations accept.
            var device = new SimulatedDevice();
            Assert.Equal(Completed, device.Run(new OpRestoreFactoryDefaults()));
            Assert.Equal(Completed, device.Run(new OpClearFaults()));
            // Codes follow the order of the Runs: 0x5E for factory defaults, then 0x05 for clear
            // faults.
            Assert.Equal(new ushort[] { 0x5E, 0x05 }, Codes(device));
            Assert.All(device.Requests, r => Assert.Empty(r.Item2));

            // A one-byte reply where an empty one is wanted makes the operation report Corrupted.
            device.Answer = (cmd, p) => new byte[] { 0 };
            Assert.Equal(Corrupted, device.Run(new OpClearFaults()));
        }

        [Fact]
        public void RunIdleStateIsReadAndSetAndRefusedOutsideItsRange()
        {
            byte state = Constants.RunIdle_Idle;
            // Set (0x03) gets its own first payload byte echoed back; every other command gets the
            // captured variable state, so changing state later changes the replies too.
            var device = new SimulatedDevice { Answer = (cmd, p) => cmd == 0x03 ? new[] { p[0] } : new[] { state } };
            var get = new OpGetRunIdleState();
            Assert.Equal(Completed, device.Run(get));
            Assert.Equal(Constants.RunIdle_Idle, get.RunIdleState);

            var set = new OpSetRunIdleState { RequestedRunIdleState = Constants.RunIdle_Run };
            Assert.Equal(Completed, device.Run(set));
            Assert.Equal(new ushort[] { 0x02, 0x03 }, Codes(device));
            // Requests[1] is the set command, and its one-byte payload carries RunIdle_Run as the
            // value 1.
            Assert.Equal(new byte[] { 1 }, device.Requests[1].Item2);
            Assert.Equal(Constants.RunIdle_Run, set.RunIdleState);

            // PrepareCommands refuses Faulted as a requested state, so nothing is sent for it.
            Assert.False(new OpSetRunIdleState { RequestedRunIdleState = Constants.RunIdle_Faulted }.PrepareCommands());
            // A reply of 7 lies outside the accepted states; the read ends Corrupted and
            // RunIdleState falls back to RunIdle_NotDetected.
            state = 7;
            Assert.Equal(Corrupted, device.Run(get = new OpGetRunIdleState()));
            Assert.Equal(Constants.RunIdle_NotDetected, get.RunIdleState);
        }

        [Fact]
        public void FirmwareImageInfoIsReadAndTheFileSentInChunks()
        {
            // The i * 7 pattern makes each byte depend on its position, so chunks that are
            // reordered or shifted would fail the comparison at the end.
            byte[] file = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            // An 8-byte header goes in at offset 512: a 4-byte marker, a 2-byte model and a 2-byte
            // version, 0x0203. Load reads these back as IsExecImage, ModelType and
            // SoftwareVersion.
            Array.Copy(Bytes(w => { w.Write(0xDDE3ECDDu); w.Write(Constants.BwModel_EnetToJ1939); w.Write((ushort)0x0203); }), 0, file, 512, 8);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, file);
            var info = new BW_FirmwareImageInfo();
            using (var stream = File.OpenRead(path))
                info.Load(stream);
            Assert.True(info.IsExecImage && info.IsValid);
            Assert.Equal(Constants.BwModel_EnetToJ1939, info.ModelType);
            Assert.Equal(0x0203, info.SoftwareVersion);

            var device = new SimulatedDevice();
            // The file is deleted only after the download, because OpFirmwareDownload reads it
            // from the path while it runs.
            Assert.Equal(Completed, device.Run(new OpFirmwareDownload(path, 1023)));
            File.Delete(path);

            // One start request (0x71), three chunk requests (0x72) and one end request (0x73):
            // 2500 bytes take three chunks.
            Assert.Equal(new ushort[] { 0x71, 0x72, 0x72, 0x72, 0x73 }, Codes(device));
            // The start payload carries the marker, the file length 2500 and a chunk size of 1020,
            // although 1023 was passed to the operation.
            Assert.Equal(Bytes(w => { w.Write(0xDDE3ECDDu); w.Write(2500u); w.Write((ushort)1020); }), device.Requests[0].Item2);
            var chunks = device.Requests.Skip(1).Take(3).Select(r => r.Item2).ToList();
            // Each chunk opens with a 2-byte index, counting 0, 1, 2, and a 2-byte data length
            // that must match the bytes that follow.
            Assert.Equal(new[] { 0, 1, 2 }, chunks.Select(c => (int)BitConverter.ToUInt16(c, 0)));
            Assert.All(chunks, c => Assert.Equal(c.Length - 4, BitConverter.ToUInt16(c, 2)));
            // Joining the data after each 4-byte chunk header rebuilds the whole file, which
            // proves that no byte is lost or repeated.
            Assert.Equal(file, chunks.SelectMany(c => c.Skip(4)));
            Assert.Empty(device.Requests[4].Item2);
        }

        [Fact]
        public void RebootIsResentOnRequestAndStopsOnCancelOrFault()
        {
            var device = new SimulatedDevice();
            // One queued code 1 turns the first reply into an error reply; reboot sends again, and
            // the second, normal reply completes it, giving two 0x01 requests.
            device.ErrorReplies.Enqueue(1);
            Assert.Equal(Completed, device.Run(new OpReboot()));
            Assert.Equal(new ushort[] { 0x01, 0x01 }, Codes(device));

            // Code 2 ends the operation with the cancel status after a single send, so the running
            // total is 3.
            device.ErrorReplies.Enqueue(2);
            Assert.Equal(Transaction.CommunicationStatus.CancelledByBridgeWay, device.Run(new OpReboot()));
            Assert.Equal(3, device.Requests.Count);

            var reboot = new OpReboot();
            // Any other code, here 9, gives BridgeWayFault with ErrorCode set to 9 and no second
            // send, so only one request is added.
            device.ErrorReplies.Enqueue(9);
            Assert.Equal(Transaction.CommunicationStatus.BridgeWayFault, device.Run(reboot));
            Assert.Equal(9, reboot.ErrorCode);
            Assert.Equal(4, device.Requests.Count);
        }

        /// <summary>
        /// Finds the operation type by its full name in the assembly that defines OperationBase and
        /// builds it with its parameterless constructor. If the name is wrong, GetType returns null
        /// and CreateInstance throws.
        /// </summary>
        static OperationBase ErrorLogOp() =>
            (OperationBase)Activator.CreateInstance(typeof(OperationBase).Assembly.GetType("SelraNia.USB.Operations.OpReadErrorLogs"));

        [Fact]
        public void ErrorLogTextHasTheReportedLength()
        {
            // The reply carries a 2-byte length, then 700 ASCII bytes starting with the message.
            // Only the first length characters, 12 here, become ErrorLog.
            ushort length = 12;
            var device = new SimulatedDevice
            {
                Answer = (cmd, p) => Bytes(w => { w.Write(length); w.Write(Encoding.ASCII.GetBytes("CAN1 bus off".PadRight(700, 'x'))); })
            };
            var op = ErrorLogOp();
            Assert.Equal(Completed, device.Run(op));
            Assert.Equal(0x07, device.Requests[0].Item1);
            // ErrorLog is read by reflection as a char array and turned into a string to compare.
            Assert.Equal("CAN1 bus off", new string((char[])op.GetType().GetProperty("ErrorLog").GetValue(op)));

            // A length of 701 asks for more text than the 700 bytes sent, so the read ends
            // Corrupted.
            length = 701;
            Assert.Equal(Corrupted, device.Run(ErrorLogOp()));
        }

        [Fact]
        public void DeviceNetAutoScanStartsStopsAndReportsNodeStatus()
        {
            // Builds the DeviceNet status block: 1-byte address 63, seven 4-byte counters 1 to 7,
            // an 8-byte active-node mask, and 64 node status bytes, one for each node.
            byte[] status = Bytes(w =>
            {
                w.Write((byte)63);
                for (uint counter = 1; counter <= 7; counter++)
                    w.Write(counter);
                w.Write(new byte[] { 0x05, 0, 0, 0, 0, 0, 0, 0x80 });
                var nodes = new byte[64];
                nodes[3] = (byte)Constants.DeviceNetNodeStatus.DnNodeStatus_AutoScan_Discovered;
                nodes[63] = (byte)Constants.DeviceNetNodeStatus.DnNodeStatus_AutoScan_Configured;
                w.Write(nodes);
            });
            byte reply = 0;
            // Only the status read, 0x25, gets the block; start and stop get the single captured
            // byte reply, so setting reply later changes their result.
            var device = new SimulatedDevice { Answer = (cmd, p) => cmd == 0x25 ? status : new[] { reply } };

            var start = new OpDnetAutoScanStart { IOSizePerSlave = 5, AutoScanTimeSecs = 20 };
            Assert.Equal(Completed, device.Run(start));
            Assert.True(start.AutoScanStarted);
            // The start payload is the two settings in order: IOSizePerSlave, then
            // AutoScanTimeSecs.
            Assert.Equal(new byte[] { 5, 20 }, device.Requests[0].Item2);
            var stop = new OpDnetAutoScanStop();
            Assert.Equal(Completed, device.Run(stop));
            Assert.True(stop.AutoScanStopped);

            // With reply 1 both operations still complete, but they report that autoscan did not
            // start and did not stop; a reply of 0 means success.
            reply = 1;
            Assert.Equal(Completed, device.Run(start = new OpDnetAutoScanStart()));
            Assert.False(start.AutoScanStarted);
            Assert.Equal(Completed, device.Run(stop = new OpDnetAutoScanStop()));
            Assert.False(stop.AutoScanStopped);

            var read = new OpReadClientStatusInfoStructDeviceNet();
            Assert.Equal(Completed, device.Run(read));
            // Two start/stop pairs (0x80, 0x81), then the status read (0x25), in the order they
            // ran.
            Assert.Equal(new ushort[] { 0x80, 0x81, 0x80, 0x81, 0x25 }, Codes(device));
            var info = read.DeviceNetStatusInfo;
            // The counters come back in block order, so each field's value shows its position.
            Assert.Equal(new uint[] { 63, 1, 2, 3, 4, 5, 6, 7 },
                new uint[] { info.CurrentAddress, info.ErrorCount, info.BusOffCount, info.OverrunCount, info.RxCount, info.TxCount, info.TxReqCount, info.ScanCount });
            Assert.Equal(new byte[] { 0x05, 0, 0, 0, 0, 0, 0, 0x80 }, info.ActiveSlaves);
            // The enum values written for nodes 3 and 63 read back as 100 and 101.
            Assert.Equal(new byte[] { 100, 101 }, new[] { info.SlaveStatus[3], info.SlaveStatus[63] });
        }
    }
}
