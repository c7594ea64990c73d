/*
 * Replays each device model's status pass against a SimulatedDevice whose replies come from a
 * dictionary keyed by command code; commands without an entry get no reply. Poll runs the
 * operations in order and requires each one to complete. The test then copies the results into a
 * BaseStatusVM and into status-info objects the way the completion actions do, and compares the
 * display texts, reading bound rows through PropertyCollection with Shown. The payloads are built
 * with Bytes, and counter values are numbered by position so a misplaced field shows up. The last
 * test runs the operation list that a BootloaderStatusVM builds itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelraNia.Models;
using SelraNia.USB;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using SelraNia.ViewModels;
using Xunit;
using static SelraNia.Resources.Constants;

namespace SelraNia.Tests
{
    /// <summary>
    /// Job J3: each model's status pass, the operations in the order its status VM's
    /// AddStatusOperations lists them, and what the VM would show (the model VMs build their views
    /// in their constructors, so their completion actions are repeated here on a BaseStatusVM).
    /// </summary>
    public class StatusPollTests
    {
        /// <summary>
        /// Short alias for the status every polled operation must reach.
        /// </summary>
        private const Transaction.CommunicationStatus Completed = Transaction.CommunicationStatus.Completed;

        /// <summary>
        /// BinaryWriter writes little-endian; Flush makes sure everything written has reached the
        /// stream before ToArray.
        /// </summary>
        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            write(writer);
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>Replies for run/idle (0x02), firmware revisions (0x70) and major fault (0x04).</summary>
        private static Dictionary<int, byte[]> Replies(byte runIdle, ushort boot, ushort exec, byte fault)
        {
            // The three replies every model's pass shares; each test adds the model-specific
            // command codes to the returned dictionary. Boot revision 0x0102 goes out as two
            // bytes, followed by the exec revision.
            return new Dictionary<int, byte[]>
            {
                { 0x02, new[] { runIdle } },
                { 0x70, Bytes(w => { w.Write(boot); w.Write(exec); }) },
                { 0x04, new[] { fault } },
            };
        }

        private static SimulatedDevice Poll(Dictionary<int, byte[]> replies, params OperationBase[] ops)
        {
            // A command missing from the dictionary gets null, so no reply: its operation times
            // out and the Completed assert in the loop fails.
            var device = new SimulatedDevice { Answer = (cmd, p) => replies.TryGetValue(cmd, out var r) ? r : null };
            // Runs in the order given, so device.Requests lists the commands in that same order.
            foreach (var op in ops)
                Assert.Equal(Completed, device.Run(op));
            return device;
        }

        private static string[] Shown<T>(PropertyCollection<T> rows) where T : System.ComponentModel.INotifyPropertyChanged
        {
            // Returns each row's shown value in the order the property names were listed when the
            // collection was built.
            return rows.Select(r => r.Value).ToArray();
        }

        /// <summary>J1939 status block, 53 bytes: address, six counters, two session counts, six more counters.</summary>
        private static byte[] J1939Block()
        {
            // 1 + 6×4 + 2×2 + 6×4 = 53 bytes. The values 1 to 14 follow field order, so each
            // counter's value names its position; the address is 0x80.
            return Bytes(w =>
            {
                w.Write((byte)0x80);
                for (uint i = 1; i <= 6; i++) w.Write(i);
                w.Write((ushort)7); w.Write((ushort)8);
                for (uint i = 9; i <= 14; i++) w.Write(i);
            });
        }

        [Fact]
        public void EthernetJ1939PassShowsBridgeWayEthernetAndJ1939Status()
        {
            // Exec revision 0x030A shows as "3.10": the high byte, then the low byte in decimal
            // with two digits (0x0A is 10). A fault code of 0 shows "No error".
            var replies = Replies(RunIdle_Run, 0x0102, 0x030A, 0);
            // 0x20 is server status and 0x22 server error, 0x21 client status and 0x23 client
            // error; 5, 5, 4 and 6 show as "Online", "IP address conflict", "Offline" and "CAN bus
            // off error".
            replies[0x20] = new byte[] { 5 };
            replies[0x22] = new byte[] { 5 };
            replies[0x21] = new byte[] { 4 };
            replies[0x23] = new byte[] { 6 };
            // Current configuration, 92 bytes: the byte at offset 16 reads back as
            // EthernetIPEnabled and the one at offset 17 as ModbusTcpEnabled.
            replies[0x40] = Bytes(w => { w.Write(new byte[16]); w.Write((byte)1); w.Write((byte)0); w.Write(new byte[74]); });
            // Ethernet status: IP configuration state 1 ("Assigned by DHCP"), then address,
            // netmask and gateway, then link 1, duplex 255 and speed 100, shown as "Up", "Full"
            // and "100 Mbps", then the six MAC bytes.
            replies[0x24] = Bytes(w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 192, 168, 1, 100, 255, 255, 255, 0, 192, 168, 1, 1 });
                w.Write(new byte[] { 1, 255, 100, 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E });
                for (uint i = 1; i <= 12; i++) w.Write(i);         // interface
                for (uint i = 101; i <= 112; i++) w.Write(i);      // media
                for (ushort i = 201; i <= 209; i++) w.Write(i);    // EtherNet/IP
                // Inside the EtherNet/IP group the field sizes change: two 4-byte counters, then
                // two 2-byte counters, then four 4-byte counters, all numbered on from 210.
                w.Write(210u); w.Write(211u); w.Write((ushort)212); w.Write((ushort)213);
                for (uint i = 214; i <= 217; i++) w.Write(i);
                for (ushort i = 301; i <= 306; i++) w.Write(i);    // Modbus TCP
            });
            replies[0x25] = J1939Block();
            var run = new OpGetRunIdleState(); var fw = new OpReadFirmwareRevisions(); var fault = new OpGetMajorFault();
            var serverStatus = new OpReadServerStatus(); var serverError = new OpReadServerErrorCode();
            var clientStatus = new OpReadClientStatus(); var clientError = new OpReadClientErrorCode();
            var config = new OpReadCurrentConfigEnet();
            var enet = new OpReadServerStatusInfoStructEthernet(); var j1939 = new OpReadClientStatusInfoStructJ1939();

            // The operations run in the order the Ethernet J1939 status VM lists them, ending with
            // the two status blocks.
            Poll(replies, run, fw, fault, serverStatus, serverError, clientStatus, clientError, config, enet, j1939);

            // The VM builds its rows before any value arrives; they follow the values through DependsOn.
            var vm = new BaseStatusVM();
            // The row order follows this name list, so bridgeWayRows[0] is RunIdleStateDisplay,
            // labelled "Run/Idle State".
            var bridgeWayRows = new PropertyCollection<BaseStatusVM>(vm, new List<string> {
                "RunIdleStateDisplay", "BootRevisionDisplay", "ExecRevisionDisplay", "BridgeWayFaultCodeDisplay",
                "EthernetStatusDisplay", "EthernetFaultCodeDisplay", "J1939StatusDisplay", "J1939FaultCodeDisplay" });
            // enetRows is bound to this instance, so the later CopyTo(ref shownEnet) has to fill
            // it in place for the rows to show the values.
            var shownEnet = new StatusInfo_Ethernet();
            var enetRows = new PropertyCollection<StatusInfo_Ethernet>(shownEnet, new List<string> {
                "IPConfigStateDisplay", "IPAddressDisplay", "NetmaskDisplay", "GatewayDisplay",
                "LinkStateDisplay", "DuplexDisplay", "SpeedDisplay", "MacAddressDisplay" });
            var shownJ1939 = new StatusInfo_J1939();

            // Repeats the model VM's completion actions; the status bytes are cast to the VM's
            // enum types.
            vm.RunIdleState = run.RunIdleState;
            vm.BootRevision = fw.BootloaderRevision;
            vm.ExecRevision = fw.ExecRevision;
            vm.BridgeWayFaultCode = fault.MajorFault;
            vm.ServerStatus = (ServerStatusEnum)serverStatus.ServerStatus;
            vm.EthernetFaultCode = serverError.ServerErrorCode;
            vm.ClientStatus = (ClientStatusEnum)clientStatus.ClientStatus;
            vm.J1939FaultCode = clientError.ClientErrorCode;
            enet.EthernetStatusInfo.CopyTo(ref shownEnet);
            j1939.J1939StatusInfo.CopyTo(shownJ1939);

            Assert.Equal("Run/Idle State", bridgeWayRows[0].DisplayName);
            Assert.Equal(new[] { "Running", "1.02", "3.10", "No error", "Online", "IP address conflict", "Offline", "CAN bus off error" },
                         Shown(bridgeWayRows));
            Assert.Equal(new[] { "Assigned by DHCP", "192.168.1.100", "255.255.255.0", "192.168.1.1", "Up", "Full", "100 Mbps", "00-1A-2B-3C-4D-5E" },
                         Shown(enetRows));
            // The EtherNet/IP tab shows, the Modbus TCP one does not.
            Assert.Equal(1, config.EthernetConfig.EthernetIPEnabled);
            Assert.Equal(0, config.EthernetConfig.ModbusTcpEnabled);
            // Checks only the first and last counter of each group: that is enough to prove the
            // group's offset and length.
            var intf = shownEnet.InterfaceStatusInfo; var media = shownEnet.MediaStatusInfo;
            var eip = shownEnet.EipStatusInfo; var mbtcp = shownEnet.MbTcpStatusInfo;
            Assert.Equal(new uint[] { 1, 12, 101, 112 }, new[] { intf.InOctets, intf.LinkDown, media.AlignmentErrors, media.MACReceiveErrors });
            Assert.Equal(new uint[] { 201, 209, 210, 211, 212, 213, 214, 217 },
                         new uint[] { eip.MaxActiveIOConnections, eip.NumCurrentTCPConnections, eip.NumSuccessfulSentIOMessages,
                                      eip.MaxSuccessfulRecvIOMessages, eip.NumFailedSentIOMessages, eip.NumFailedRecvIOMessages,
                                      eip.NumSentClass3Messages, eip.NumRecvUCMMMessages });
            Assert.Equal(new ushort[] { 301, 306 }, new[] { mbtcp.BusMsgCounter, mbtcp.RxOverrunCounter });
            // TxReqCount is the last of the first six counters, RxTpSessions and MaxRxTpSessions
            // are the two 2-byte counts, and BAMSessionCount and RTSSessionsNotRegistered are the
            // first and last of the final six.
            Assert.Equal(new uint[] { 0x80, 1, 6, 7, 8, 9, 14 },
                         new uint[] { shownJ1939.CurrentAddress, shownJ1939.ErrorCount, shownJ1939.TxReqCount, shownJ1939.RxTpSessions,
                                      shownJ1939.MaxRxTpSessions, shownJ1939.BAMSessionCount, shownJ1939.RTSSessionsNotRegistered });
        }

        [Fact]
        public void ModbusJ1939PassShowsModbusStatusAndFallbackTexts()
        {
            // Fault code 7 has no description and shows as "Unknown (0x07)".
            var replies = Replies(RunIdle_Idle, 0x0200, 0x0201, 7);
            // 0x20 = 9 has no description, 0x22 = 3 is "Connection timed out", 0x21 = 5 is
            // "Online", and 0x23 = 2 shows as "Online" as well.
            replies[0x20] = new byte[] { 9 };
            replies[0x22] = new byte[] { 3 };
            replies[0x21] = new byte[] { 5 };
            replies[0x23] = new byte[] { 2 };
            // Modbus status: six 4-byte counters 1 to 6, then five 2-byte counters 7 to 11.
            // SerialRxOverrun is the sixth counter, and NoResponseCounter the last 2-byte one.
            replies[0x24] = Bytes(w => { for (uint i = 1; i <= 6; i++) w.Write(i); for (ushort i = 7; i <= 11; i++) w.Write(i); });
            // A zeroed block of the right size, just so the J1939 read completes; its values are
            // not checked.
            replies[0x25] = new byte[StatusInfo_J1939.Size];
            var run = new OpGetRunIdleState(); var fault = new OpGetMajorFault();
            var serverStatus = new OpReadServerStatus(); var serverError = new OpReadServerErrorCode();
            var clientStatus = new OpReadClientStatus(); var clientError = new OpReadClientErrorCode();
            var modbus = new OpReadServerStatusInfoStructModbus();

            Poll(replies, run, new OpReadFirmwareRevisions(), fault, serverStatus, serverError, clientStatus, clientError,
                 modbus, new OpReadClientStatusInfoStructJ1939());

            // Sets only the VM fields this test reads back.
            var vm = new BaseStatusVM
            {
                RunIdleState = run.RunIdleState,
                BridgeWayFaultCode = fault.MajorFault,
                ServerStatus = (ServerStatusEnum)serverStatus.ServerStatus,
                ModbusFaultCode = serverError.ServerErrorCode,
                ClientStatus = (ClientStatusEnum)clientStatus.ClientStatus,
                J1939FaultCode = clientError.ClientErrorCode,
            };
            var shown = new StatusInfo_Modbus();
            modbus.ModbusStatusInfo.CopyTo(shown);

            Assert.Equal("Idle", vm.RunIdleStateDisplay);
            // Codes with no description give the fallback text.
            Assert.Equal("Unknown (0x07)", vm.BridgeWayFaultCodeDisplay);
            Assert.Equal("Unknown (0x09)", vm.ModbusStatusDisplay);
            Assert.Equal("Connection timed out", vm.ModbusFaultCodeDisplay);
            Assert.Equal("Online", vm.J1939StatusDisplay);
            Assert.Equal("Online", vm.J1939FaultCodeDisplay);
            Assert.Equal(new uint[] { 1, 6, 7, 11 },
                         new uint[] { shown.SerialRxCount, shown.SerialRxOverrun, shown.BusMsgCounter, shown.NoResponseCounter });
        }

        [Fact]
        public void EthernetDeviceNetPassShowsNodesAndDeviceNetStatus()
        {
            // 0x21 = 3 shows "Address error" and 0x23 = 0x0A shows "AutoScan in progress".
            var replies = Replies(RunIdle_Run, 0x0101, 0x0101, 0);
            replies[0x20] = new byte[] { 5 };
            replies[0x22] = new byte[] { 3 };
            replies[0x21] = new byte[] { 3 };
            replies[0x23] = new byte[] { 0x0A };
            // Zeroed blocks of the expected sizes let the configuration and Ethernet reads
            // complete; they are not checked.
            replies[0x40] = new byte[Config_Ethernet.Size];
            replies[0x24] = new byte[new StatusInfo_Ethernet().Size];
            var status = new byte[64];
            status[2] = 100; status[63] = 72;
            // Same layout as the DeviceNet block in the operation tests: address 2, counters 1 to
            // 7, active mask, node statuses.
            replies[0x25] = Bytes(w =>
            {
                w.Write((byte)2);
                for (uint i = 1; i <= 7; i++) w.Write(i);
                w.Write(new byte[] { 0x05, 0, 0, 0, 0, 0, 0, 0x80 });
                w.Write(status);
            });
            var clientStatus = new OpReadClientStatus(); var clientError = new OpReadClientErrorCode();
            var dnet = new OpReadClientStatusInfoStructDeviceNet();

            Poll(replies, new OpGetRunIdleState(), new OpReadFirmwareRevisions(), new OpGetMajorFault(), new OpReadServerStatus(),
                 new OpReadServerErrorCode(), clientStatus, clientError, new OpReadCurrentConfigEnet(),
                 new OpReadServerStatusInfoStructEthernet(), dnet);

            var vm = new BaseStatusVM { ClientStatus = (ClientStatusEnum)clientStatus.ClientStatus, DeviceNetFaultCode = clientError.ClientErrorCode };
            var shown = new StatusInfo_DeviceNet();
            // CurrentAddress is labelled "MAC ID". The rows show the address 2 first, then
            // counters 1 to 7.
            var rows = new PropertyCollection<StatusInfo_DeviceNet>(shown, new List<string> {
                "CurrentAddress", "ErrorCount", "BusOffCount", "OverrunCount", "RxCount", "TxCount", "TxReqCount", "ScanCount" });
            dnet.DeviceNetStatusInfo.CopyTo(shown);
            // As the VM turns the mask into SlaveActive: bit 0 of byte 0 is node 0.
            var active = new bool[64];
            // Mask byte 0 = 0x05 sets nodes 0 and 2, and byte 7 = 0x80 sets bit 7 of byte 7, node
            // 7×8+7 = 63.
            new BitArray(shown.ActiveSlaves).CopyTo(active, 0);

            Assert.Equal("Address error", vm.DeviceNetStatusDisplay);
            Assert.Equal("AutoScan in progress", vm.DeviceNetFaultCodeDisplay);
            Assert.Equal("MAC ID", rows[0].DisplayName);
            Assert.Equal(new[] { "2", "1", "2", "3", "4", "5", "6", "7" }, Shown(rows));
            Assert.Equal(new[] { 0, 2, 63 }, Enumerable.Range(0, 64).Where(n => active[n]));
            Assert.Equal(status, shown.SlaveStatus);
            Assert.Equal((byte)DeviceNetNodeStatus.DnNodeStatus_AutoScan_Discovered, shown.SlaveStatus[2]);
        }

        [Fact]
        public void ProfinetJ1939PassShowsProfinetStatus()
        {
            // Fault code 1 shows "Configuration error", and revisions 0x0100 and 0x0104 show
            // "1.00" and "1.04".
            var replies = Replies(RunIdle_Faulted, 0x0100, 0x0104, 1);
            replies[0x22] = new byte[] { 1 };
            replies[0x23] = new byte[] { 1 };
            // Profinet status in 16 bytes: state 2 ("Waiting for DHCP"), the address, netmask and
            // gateway, then link 0, duplex 15 and speed 10, shown as "Down", "Half" and "10 Mbps".
            replies[0x24] = Bytes(w => w.Write(new byte[] { 2, 10, 0, 0, 5, 255, 0, 0, 0, 10, 0, 0, 1, 0, 15, 10 }));
            // A zeroed J1939 block, only so its read completes.
            replies[0x25] = new byte[StatusInfo_J1939.Size];
            var run = new OpGetRunIdleState(); var fw = new OpReadFirmwareRevisions(); var fault = new OpGetMajorFault();
            var serverError = new OpReadServerErrorCode(); var clientError = new OpReadClientErrorCode();
            var profinet = new OpReadServerStatusInfoStructProfinet();

            // Server error 0x22 = 1 has no description and shows "Unknown (0x01)", while client
            // error 0x23 = 1 shows "Configured".
            var device = Poll(replies, run, fw, fault, serverError, clientError, profinet, new OpReadClientStatusInfoStructJ1939());

            var vm = new BaseStatusVM
            {
                RunIdleState = run.RunIdleState, BootRevision = fw.BootloaderRevision, ExecRevision = fw.ExecRevision,
                BridgeWayFaultCode = fault.MajorFault, ProfinetFaultCode = serverError.ServerErrorCode,
                J1939FaultCode = clientError.ClientErrorCode,
            };
            var shown = new StatusInfo_Profinet();
            // Keeps the original reference, to check after CopyTo(ref shown) that the variable
            // still points to the same object.
            var bound = shown;
            profinet.ProfinetStatusInfo.CopyTo(ref shown);

            // No server or client status is read for this model.
            Assert.Equal(new ushort[] { 0x02, 0x70, 0x04, 0x22, 0x23, 0x24, 0x25 }, device.Requests.Select(r => r.Item1));
            Assert.Equal(new[] { "Faulted", "1.00", "1.04", "Configuration error", "Unknown (0x01)", "Configured" },
                         new[] { vm.RunIdleStateDisplay, vm.BootRevisionDisplay, vm.ExecRevisionDisplay,
                                 vm.BridgeWayFaultCodeDisplay, vm.ProfinetFaultCodeDisplay, vm.J1939FaultCodeDisplay });
            // The view binds the VM's object, so the copy must fill it, not replace it.
            Assert.Same(bound, shown);
            Assert.Equal(new[] { "Waiting for DHCP", "10.0.0.5", "255.0.0.0", "10.0.0.1", "Down", "Half", "10 Mbps" },
                         new[] { shown.IPConfigStateDisplay, shown.IPAddressDisplay, shown.NetmaskDisplay, shown.GatewayDisplay,
                                 shown.LinkStateDisplay, shown.DuplexDisplay, shown.SpeedDisplay });
            // The Profinet block is 16 bytes; the Ethernet operation rejects it.
            Assert.NotEqual(Completed, device.Run(new OpReadServerStatusInfoStructEthernet()));
        }

        /// <summary>
        /// Exposes the VM's protected AddStatusOperations and _updateStatusOps, so the test runs
        /// the VM's own list of operations, each paired with its completion action.
        /// </summary>
        private class BootloaderProbe : BootloaderStatusVM
        {
            public List<Tuple<OperationBase, Action<OperationBase>>> Operations()
            {
                AddStatusOperations();
                return _updateStatusOps;
            }
        }

        [Fact]
        public void BootloaderPassShowsStateAndRevisionsAndRejectsAnUnknownState()
        {
            var vm = new BootloaderProbe();
            // Only 0x02, 0x70 and 0x04 have entries; the indexer throws for any other command
            // instead of returning null.
            var device = new SimulatedDevice { Answer = (cmd, p) => Replies(RunIdle_Idle, 0x0105, 0, 0)[cmd] };
            // Runs each operation, then calls its completion action with it, as the VM's pass
            // does, which fills the VM's properties.
            foreach (var t in vm.Operations())
            {
                Assert.Equal(Completed, device.Run(t.Item1));
                t.Item2(t.Item1);
            }

            Assert.Equal(new ushort[] { 0x02, 0x70 }, device.Requests.Select(r => r.Item1));
            // Exec revision 0 still goes through the same formatting and shows as "0.00".
            Assert.Equal(new[] { "Idle", "1.05", "0.00" }, new[] { vm.RunIdleStateDisplay, vm.BootRevisionDisplay, vm.ExecRevisionDisplay });

            // A state outside 0..3 does not complete, so the pass leaves the shown state alone.
            device.Answer = (cmd, p) => new byte[] { 7 };
            // Entry 0 is the run/idle read, as the request order above shows; every command now
            // gets the reply 7.
            Assert.Equal(Transaction.CommunicationStatus.Corrupted, device.Run(vm.Operations()[0].Item1));
        }
    }
}
