/*
 * Checks configuration transfers against a SimulatedDevice that answers each command code with
 * canned byte replies. Each read test runs a workspace-size operation first. It passes that
 * operation's image size and chunk size to a model-specific read operation, checks the exact
 * sequence of command codes sent, and decodes the server and client streams through the Config_*
 * structures into the models. Replies are written field by field with little-endian BinaryWriter
 * calls, so each byte layout mirrors the structure it feeds. The write test runs the other way: a
 * model saves into a structure, the pending-write command prepares its payload, and fields are
 * read back at fixed offsets.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SelraNia.Models;
using SelraNia.USB;
using SelraNia.USB.Cmds;
using SelraNia.USB.Operations;
using SelraNia.USB.Structures;
using Xunit;

namespace SelraNia.Tests
{
    /// <summary>Jobs J9-J11: reading the current and pending configuration, and the pending-configuration writes.</summary>
    public class ConfigTransferTests
    {
        /// <summary>
        /// Shorthand for the status every run in these tests must end with.
        /// </summary>
        const Transaction.CommunicationStatus Completed = Transaction.CommunicationStatus.Completed;

        /// <summary>
        /// Disposing the writer flushes it before ToArray; ToArray still returns the bytes after
        /// the MemoryStream is closed.
        /// </summary>
        internal static byte[] Bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
                write(writer);
            return stream.ToArray();
        }

        /// <summary>
        /// Keeps only the command code of each request, in the order the device received them, so
        /// tests can compare whole sequences.
        /// </summary>
        internal static ushort[] Codes(SimulatedDevice device) => device.Requests.Select(r => r.Item1).ToArray();

        /// <summary>A J1939 point in the order GAPS.md gives: type, address, PGN, bits, table offset, rate, message offset, priority.</summary>
        static byte[] Point(byte type, byte address, uint pgn, ushort bits, ushort table, ushort rate, ushort msgOffset, byte priority) =>
            Bytes(w => { w.Write(type); w.Write(address); w.Write(pgn); w.Write(bits); w.Write(table); w.Write(rate); w.Write(msgOffset); w.Write(priority); });

        /// <summary>
        /// Each point is 1+1+4+2+2+2+2+1 = 15 bytes, the slot size the J1939 structure uses.
        /// </summary>
        static readonly byte[] InputPoint = Point(0, 0x00, 61444, 16, 8, 100, 24, 3);
        static readonly byte[] OutputPoint = Point(1, 0x21, 65280, 8, 32, 250, 0, 6);

        /// <summary>
        /// Laid out as an 8-byte device name, four flag/setting bytes, a 4-byte offline timeout, an
        /// address count and ten address bytes, then a 2-byte point count and 200 point slots. That
        /// is 16 + 11 + 2 + 3000 = 3029 bytes, the same length the J1939 write payload has below.
        /// </summary>
        static readonly byte[] J1939Reply = Bytes(w =>
        {
            w.Write(0x1122334455667788UL); w.Write((byte)1); w.Write((byte)1); w.Write((byte)0); w.Write((byte)1); w.Write(5000u);
            // The count of 2 limits the model to the first two of the ten address bytes.
            w.Write((byte)2); w.Write(new byte[] { 128, 129, 0, 0, 0, 0, 0, 0, 0, 0 });
            // The 198 zeroed slots after the two real points fill the table to 200, so Load has to
            // read past them to reach the end.
            w.Write((ushort)2); w.Write(InputPoint); w.Write(OutputPoint); w.Write(new byte[198 * 15]);
        });

        /// <summary>Answers the config reads with the given replies, and the workspace reads from image in chunks.</summary>
        static SimulatedDevice ConfigDevice(byte[] server, byte[] client, byte[] image = null, ushort chunk = 0)
        {
            // With no image, the size reply reports 0, and the read operation is expected to
            // request no chunks.
            image = image ?? new byte[0];
            return new SimulatedDevice
            {
                Answer = (cmd, p) =>
                {
                    switch (cmd)
                    {
                        // Server-side reads, current and pending, all get the same reply; the
                        // test's code-sequence check tells which of them was actually sent.
                        case 0x40: case 0x41: case 0x42: case 0x47: case 0x48: case 0x49: return server;
                        case 0x45: case 0x46: case 0x4C: case 0x4D: return client;
                        // Size requests report the image length and the chunk size the read should
                        // use.
                        case 0x58: case 0x5B: return Bytes(w => { w.Write((uint)image.Length); w.Write(chunk); });
                        case 0x59: case 0x5C:
                            // The request's first two bytes give the chunk index. The reply echoes
                            // it with the real length, so the last chunk may be shorter. For
                            // example, a 70-byte image at chunk 16 gives index 4 a 6-byte chunk.
                            ushort n = BitConverter.ToUInt16(p, 0);
                            byte[] data = image.Skip(n * chunk).Take(chunk).ToArray();
                            return Bytes(w => { w.Write(n); w.Write((ushort)data.Length); w.Write(data); });
                        default: return new byte[0];
                    }
                }
            };
        }

        /// <summary>The two operations WorkspaceManager runs: the workspace size, then the model's read.</summary>
        static T Upload<T>(SimulatedDevice device, OpGetConfigWorkspaceFileSize size, Func<uint, ushort, T> read) where T : OperationBase
        {
            // The size must be known before the read is built, because the read is constructed
            // from ImageSize and ChunkSize.
            Assert.Equal(Completed, device.Run(size));
            T op = read(size.ImageSize, size.ChunkSize);
            Assert.Equal(Completed, device.Run(op));
            return op;
        }

        static byte[] Gzip(string text)
        {
            var stream = new MemoryStream();
            using (var zip = new GZipStream(stream, CompressionMode.Compress, true))
                zip.Write(Encoding.UTF8.GetBytes(text), 0, text.Length);
            return stream.ToArray();
        }

        static void AssertJ1939(J1939 model, MemoryStream client, int reserved)
        {
            var config = new Config_J1939();
            Assert.True(config.Load(client));
            Assert.Equal(Config_J1939.Size, client.Position); // the unused point slots are read past too
            // The reply holds one input-type and one output-type point, so each model list should
            // gain exactly one loaded point.
            model.LoadFromStructure(config, true);
            Assert.Equal(0x1122334455667788UL, model.DeviceName);
            // The first setting byte, 1, maps to BaudRate250K. The next three bytes, 1, 0, 1, are
            // checked together with the two enable flags.
            Assert.Equal(J1939.BaudRate250K, model.BaudRate);
            Assert.True(model.IsBusOffCANResetEnabled && model.IsOfflineDetectionEnabled);
            Assert.Equal(5000, model.OfflineTimeoutMs);
            Assert.Equal(new[] { 128, 129 }, model.NetworkAddresses);
            // A model may hold reserved entries ahead of the loaded points; reserved skips them,
            // and Single then demands exactly one loaded point.
            var input = model.Inputs.Points.Skip(reserved).Single();
            Assert.Equal(new object[] { J1939IOPoint.J1939IO_Type.Input, 0, 61444, 16, 8, 100, 24, 3 },
                new object[] { input.IoType, input.TargetAddress, input.Pgn, input.BitLength, input.TableOffset, input.UpdateRateMs, input.PgnOffset, input.Priority });
            var output = model.Outputs.Points.Skip(reserved).Single();
            // Only type, address, PGN, table offset and rate are compared for the output point.
            Assert.Equal(new object[] { J1939IOPoint.J1939IO_Type.Output, 0x21, 65280, 32, 250 },
                new object[] { output.IoType, output.TargetAddress, output.Pgn, output.TableOffset, output.UpdateRateMs });
        }

        [Fact]
        public void ReadCurrentEnetJ1939LoadsBothSidesAndTheStoredWorkspaceWhole()
        {
            byte[] ethernetReply = Bytes(w =>
            {
                // The first four bytes decode to full duplex, 100 Mbps, DHCP off and ACD on, as
                // the assertions below show.
                w.Write((byte)0xFF); w.Write((byte)100); w.Write((byte)0); w.Write((byte)1);
                w.Write(0x0A01A8C0u); w.Write(0x00FFFFFFu); w.Write(0x0101A8C0u);
                w.Write((byte)0); w.Write((byte)1); w.Write((byte)1); w.Write(7u); w.Write((ushort)400); w.Write((ushort)300);
                // The hostname field is 65 bytes: "gw-7" padded with 61 zeros. That brings the
                // whole Ethernet structure to 92 bytes, the length also used in the DeviceNet test
                // and in the Ethernet write payload.
                w.Write(Encoding.ASCII.GetBytes("gw-7")); w.Write(new byte[61]);
            });
            byte[] image = Gzip("<Workspace><Model>EthernetToJ1939</Model><Note>stored on the unit</Note></Workspace>");
            var device = ConfigDevice(ethernetReply, J1939Reply, image, 16);

            var op = Upload(device, new OpGetCurrentConfigWorkspaceFileSize(), (size, chunk) => new OpReadCurrentConfigEnetJ1939(size, chunk));

            // Ceiling division. A 70-byte image at 16 bytes per chunk gives (70 + 15) / 16 = 5
            // chunk requests.
            int chunks = (image.Length + 15) / 16;
            // The size operation's two requests come first, then the server and client reads.
            // Because the image is non-empty, another size request follows, then one chunk request
            // per chunk and a closing 0x5D.
            Assert.Equal(new ushort[] { 0x5B, 0x5D, 0x40, 0x45, 0x5B }.Concat(Enumerable.Repeat((ushort)0x5C, chunks)).Concat(new ushort[] { 0x5D }), Codes(device));
            // The chunks must be joined back into the exact compressed bytes, unchanged.
            Assert.Equal(image, op.CompressedWorkspaceFile.ToArray());
            var config = new Config_Ethernet();
            Assert.True(config.Load(op.ServerConfig));
            var ethernet = new Ethernet();
            ethernet.LoadFromStructure(config);
            Assert.Equal(new object[] { Ethernet.DuplexFull, Ethernet.SpeedHundredMbps, false, true, 0x0A01A8C0u, 0x00FFFFFFu, 0x0101A8C0u },
                new object[] { ethernet.Duplex, ethernet.Speed, ethernet.IsDHCP, ethernet.IsACD, ethernet.IPAddress, ethernet.SubnetMask, ethernet.Gateway });
            Assert.Equal(new object[] { false, true, true, 7, (ushort)400, (ushort)300, "gw-7" },
                new object[] { ethernet.IsEthernetIP, ethernet.IsModbusTCP, ethernet.IsSwapBytesEnabled, ethernet.ModbusTimeout, ethernet.InputPointsSize, ethernet.OutputPointsSize, ethernet.Hostname });
            AssertJ1939(new J1939_EnetJ1939(), op.ClientConfig, 1);
        }

        [Fact]
        public void ReadPendingMbusJ1939WithoutStoredWorkspaceLoadsBothSides()
        {
            // Five setting bytes followed by timeout 300 and point sizes 1000 and 900 make an
            // 11-byte structure, the same length as the Modbus write payload.
            byte[] modbusReply = Bytes(w => { w.Write(new byte[] { 17, 6, 2, 2, 0 }); w.Write((ushort)300); w.Write((ushort)1000); w.Write((ushort)900); });
            var device = ConfigDevice(modbusReply, J1939Reply);

            var op = Upload(device, new OpGetPendingConfigWorkspaceFileSize(), (size, chunk) => new OpReadPendingConfigMbusJ1939(size, chunk));

            // With an empty image, no second size request and no chunk requests are sent.
            Assert.Equal(new ushort[] { 0x58, 0x5A, 0x48, 0x4C }, Codes(device));
            Assert.Equal(0, op.CompressedWorkspaceFile.Length);
            var config = new Config_Modbus();
            Assert.True(config.Load(op.ServerConfig));
            var modbus = new Modbus();
            modbus.LoadFromStructure(config);
            Assert.Equal(new object[] { (byte)17, Modbus.BaudRate115200, Modbus.ParityEven, Modbus.StopBitsTwo, false, (ushort)300, (ushort)1000, (ushort)900 },
                new object[] { modbus.NetworkAddress, modbus.BaudRate, modbus.Parity, modbus.StopBits, modbus.IsSwapBytesEnabled, modbus.Timeout, modbus.InputPointsSize, modbus.OutputPointsSize });
            AssertJ1939(new J1939_MbusJ1939(), op.ClientConfig, 0);
        }

        [Fact]
        public void ReadPendingProfinetJ1939LoadsBothSidesAndTheStoredWorkspaceWhole()
        {
            byte[] profinetReply = Bytes(w =>
            {
                w.Write(new byte[] { 0x0F, 10, 0, 1 }); w.Write(0x0A01A8C0u); w.Write(0x00FFFFFFu); w.Write(0x0101A8C0u);
                w.Write((byte)0); w.Write((ushort)256); w.Write((ushort)128);
            });
            byte[] image = Gzip("<Workspace><Model>ProfinetToJ1939</Model></Workspace>");
            var device = ConfigDevice(profinetReply, J1939Reply, image, 20);

            var op = Upload(device, new OpGetPendingConfigWorkspaceFileSize(), (size, chunk) => new OpReadPendingConfigProfinetJ1939(size, chunk));

            // A chunk size of 20 checks that the chunk count follows the reported size and not a
            // fixed value.
            int chunks = (image.Length + 19) / 20;
            Assert.Equal(new ushort[] { 0x58, 0x5A, 0x49, 0x4C, 0x58 }.Concat(Enumerable.Repeat((ushort)0x59, chunks)).Concat(new ushort[] { 0x5A }), Codes(device));
            Assert.Equal(image, op.CompressedWorkspaceFile.ToArray());
            var config = new Config_Profinet();
            Assert.True(config.Load(op.ServerConfig));
            var profinet = new Profinet();
            profinet.LoadFromStructure(config);
            Assert.Equal(new object[] { Profinet.DuplexHalf, Profinet.SpeedTenMbps, false, true, 0x0A01A8C0u, 0x00FFFFFFu, 0x0101A8C0u, false, (ushort)256, (ushort)128 },
                new object[] { profinet.Duplex, profinet.Speed, profinet.IsDHCP, profinet.IsACD, profinet.IPAddress, profinet.SubnetMask, profinet.Gateway, profinet.IsSwapBytesEnabled, profinet.InputPointsSize, profinet.OutputPointsSize });
            AssertJ1939(new J1939_ProfinetJ1939(), op.ClientConfig, 0);
        }

        [Fact]
        public void ReadCurrentEnetDnetLoadsTheDeviceNetSide()
        {
            // The server side is 92 zero bytes, just enough for an Ethernet structure. Only the
            // DeviceNet client side is decoded.
            var device = ConfigDevice(new byte[92], new byte[] { 12, DeviceNet.BaudRate_500K, 1, DeviceNet.InputSafeState_ZeroData, 0 });

            var op = Upload(device, new OpGetCurrentConfigWorkspaceFileSize(), (size, chunk) => new OpReadCurrentConfigEnetDnet(size, chunk));

            Assert.Equal(new ushort[] { 0x5B, 0x5D, 0x40, 0x46 }, Codes(device));
            var config = new Config_DeviceNet();
            Assert.True(config.Load(op.ClientConfig));
            var dnet = new DeviceNet();
            dnet.LoadFromStructure(config);
            Assert.Equal(new object[] { (byte)12, DeviceNet.BaudRate_500K, true, DeviceNet.InputSafeState_ZeroData, false },
                new object[] { dnet.MacAddress, dnet.BaudRate, dnet.IsAutoBaudEnabled, dnet.InputSafeState, dnet.IsActiveNodeListEnabled });
        }

        /// <summary>
        /// Builds the payload, checks the command code and exact length, and returns a copy for
        /// offset checks.
        /// </summary>
        static byte[] Prepared(BaseUSBCmd command, ushort code, int length)
        {
            Assert.True(command.PreparePayload());
            Assert.Equal(code, command.Command);
            Assert.Equal(length, command.RequestPayload.Length);
            return command.RequestPayload.ToArray();
        }

        [Fact]
        public void PendingConfigWritesCarryTheModelValues()
        {
            var ethernetConfig = new Config_Ethernet();
            new Ethernet { IPAddress = 0x0A01A8C0, IsModbusTCP = true, Hostname = "gw-7" }.SaveToStructure(ref ethernetConfig);
            byte[] p = Prepared(new CmdWritePendingConfigEthernet(ethernetConfig), 0x4E, 92);
            // The IP address starts at offset 4, after the four leading setting bytes. The mask
            // and gateway then fill offsets 8–15.
            Assert.Equal(0x0A01A8C0u, BitConverter.ToUInt32(p, 4));
            // Offset 17 is the Modbus TCP flag, right after the EtherNet/IP flag at 16.
            Assert.Equal(1, p[17]);
            // The hostname starts at 27 and must be NUL-terminated.
            Assert.Equal("gw-7\0", Encoding.ASCII.GetString(p, 27, 5));

            var modbusConfig = new Config_Modbus();
            new Modbus { NetworkAddress = 17, BaudRate = Modbus.BaudRate115200, Timeout = 300 }.SaveToStructure(ref modbusConfig);
            // 300 appears little-endian as 0x2C, 0x01. Fields the test leaves unset take the
            // model's defaults, including 0x0800 for each points size.
            Assert.Equal(new byte[] { 17, 6, 0, 1, 1, 0x2C, 0x01, 0x00, 0x08, 0x00, 0x08 }, Prepared(new CmdWritePendingConfigModbus(modbusConfig), 0x4F, 11));

            var profinetConfig = new Config_Profinet();
            new Profinet { IPAddress = 0x0A01A8C0, IsDHCP = false, InputPointsSize = 256 }.SaveToStructure(ref profinetConfig);
            p = Prepared(new CmdWritePendingConfigProfinet(profinetConfig), 0x50, 21);
            // Offset 2 holds DHCP, 16 holds swap bytes (set by default here) and 17 holds the
            // input points size.
            Assert.Equal(new object[] { (byte)0, 0x0A01A8C0u, (byte)1, (ushort)256 }, new object[] { p[2], BitConverter.ToUInt32(p, 4), p[16], BitConverter.ToUInt16(p, 17) });

            var dnetConfig = new Config_DeviceNet();
            new DeviceNet { MacAddress = 12, IsAutoBaudEnabled = true }.SaveToStructure(ref dnetConfig);
            // The last byte is 1 even though the test does not set it, so it comes from the
            // model's default.
            Assert.Equal(new byte[] { 12, 0, 1, 0, 1 }, Prepared(new CmdWritePendingConfigDeviceNet(dnetConfig), 0x54, 5));

            var j1939 = new J1939_ProfinetJ1939();
            // Defaults fills three network addresses, which later show up as count 3 at offset 16.
            j1939.Defaults();
            j1939.Inputs.Points.Add(new J1939IOPoint { IoType = J1939IOPoint.J1939IO_Type.Input, TargetAddress = 0, Pgn = 61444, BitLength = 16, TableOffset = 8, UpdateRateMs = 100, PgnOffset = 24, Priority = 3 });
            var j1939Config = new Config_J1939();
            j1939.SaveToStructure(ref j1939Config);
            p = Prepared(new CmdWritePendingConfigJ1939(j1939Config), 0x53, 3029);
            Assert.Equal(new byte[] { 3, 128, 129, 130 }, p.Skip(16).Take(4));
            // The point count sits at offset 27, after 16 header bytes and the 11-byte address
            // block, and the first point slot starts at 29.
            Assert.Equal(1, BitConverter.ToUInt16(p, 27));
            Assert.Equal(InputPoint, p.Skip(29).Take(15));
        }
    }
}
