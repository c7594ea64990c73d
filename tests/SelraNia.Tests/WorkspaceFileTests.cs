/*
 * Checks that each bridge workspace model keeps its settings through an XML save and load, that
 * the shipped default templates open with valid J1939 point tables, and that legacy binary .cfg
 * files import into the models field by field. The XML tests write with Save, read back through
 * Load, which also runs the model's Clone, and compare every serialized property with
 * AssertSameSaved. The .cfg tests build a byte image with Cfg and Point, then call the models'
 * Import methods in the order the file lays out its blocks, since each call reads on from where
 * the last one stopped. Describe flattens a point to one string so that a whole table can be
 * compared in one assertion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SelraNia.Interfaces;
using SelraNia.Models;
using Xunit;

namespace SelraNia.Tests
{
    /// <summary>
    /// Workspace files (jobs J5-J8) through the models, as the Bw*WorkspaceVM Serialize, Deserialize
    /// and Import methods drive them (the VMs themselves build views).
    /// </summary>
    public class WorkspaceFileTests
    {
        // WorkspaceManager.WorkspaceSave + VM Serialize.
        private static MemoryStream Save<T>(T model)
        {
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // xsi and xsd declarations, which RoundTrip checks for.
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            var stream = new MemoryStream();
            // CloseOutput stays at its default of false, so disposing the writer flushes it into
            // the MemoryStream without closing it, and the rewind below can still work.
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { IndentChars = "    ", Indent = true }))
                new XmlSerializer(typeof(T), string.Empty).Serialize(writer, model, ns);
            stream.Position = 0;
            return stream;
        }

        // WorkspaceManager.LoadWorkspace (root element picks the workspace) + VM Deserialize.
        private static T Load<T>(XmlReader reader, string root) where T : IBridgeWay, new()
        {
            // IsStartElement moves past the declaration and whitespace to the first element and
            // checks its name, so a file whose root names another workspace fails here before any
            // deserializing.
            Assert.True(reader.IsStartElement(root));
            var model = new T();
            // The deserialized object is copied into a fresh instance through Clone, so a property
            // that Clone does not copy is lost and fails the comparison even if the serializer
            // read it.
            model.Clone((T)new XmlSerializer(typeof(T), string.Empty).Deserialize(reader));
            return model;
        }

        // Every member the file holds (public, settable, not [XmlIgnore]), compared in depth.
        private static void AssertSameSaved(object expected, object actual, string path)
        {
            // Leaf values are compared with Equals. String is tested before IEnumerable because a
            // string would otherwise be walked char by char. A null expected passes only when
            // actual is null too.
            if (expected == null || expected is string || expected.GetType().IsPrimitive || expected.GetType().IsEnum)
            {
                Assert.True(Equals(expected, actual), string.Format("{0}: {1} != {2}", path, expected, actual));
                return;
            }
            // A collection is compared by count and then item by item, each path gaining an index
            // such as [1]. Only its items are visited, not any other properties the collection
            // type carries.
            if (expected is IEnumerable list)
            {
                var e = list.Cast<object>().ToList();
                var a = ((IEnumerable)actual).Cast<object>().ToList();
                Assert.True(e.Count == a.Count, path + ".Count");
                for (int i = 0; i < e.Count; i++)
                    AssertSameSaved(e[i], a[i], path + "[" + i + "]");
                return;
            }
            // Any other object recurses into the properties the serializer would write. Indexers
            // are left out because GetValue without index arguments cannot read them, and
            // XmlIgnore members never reach the file.
            foreach (var p in expected.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite
                && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(XmlIgnoreAttribute), true)))
                AssertSameSaved(p.GetValue(expected), p.GetValue(actual), path + "." + p.Name);
        }

        private static T RoundTrip<T>(T source, string root) where T : IBridgeWay, new()
        {
            var stream = Save(source);
            // The StreamReader is left undisposed so the MemoryStream stays open for the rewind on
            // the next line.
            Assert.DoesNotContain("xmlns", new StreamReader(stream).ReadToEnd());
            stream.Position = 0;
            using (var reader = XmlReader.Create(stream))
                return Load<T>(reader, root);
        }

        // Every saved J1939 value away from its default.
        private static void Fill(J1939 j)
        {
            j.DeviceName = 0x80001C00FFE00042UL;
            j.BaudRate = J1939.BaudRate500K;
            j.IsBusOffCANResetEnabled = true;
            j.IsOfflineDetectionEnabled = true;
            j.OfflineTimeoutMs = 7000;
            j.NetworkAddresses = new List<int> { 10, 20 };
            // The points differ in type, offset and text fields. The DM1 input leaves
            // UpdateRateMs, Priority and every text field but PgnAcronym unset, so unset values
            // are round-tripped as well.
            j.Inputs.Add(new J1939IOPoint { IoType = J1939IOPoint.J1939IO_Type.Input, TableOffset = 64, Pgn = 61444, PgnOffset = 24,
                BitLength = 16, UpdateRateMs = 100, TargetAddress = 0, Priority = 3, PgnLabel = "Electronic Engine Controller 1",
                PgnAcronym = "EEC1", Spn = "190", SpnName = "Engine Speed", Description = "rpm" });
            j.Inputs.Add(new J1939IOPoint { IoType = J1939IOPoint.J1939IO_Type.InputDM1, TableOffset = 128, Pgn = 65226,
                BitLength = 48, TargetAddress = 0, PgnAcronym = "DM1 Table" });
            j.Outputs.Add(new J1939IOPoint { IoType = J1939IOPoint.J1939IO_Type.Output, TableOffset = 64, Pgn = 65280,
                BitLength = 8, UpdateRateMs = 250, TargetAddress = 3, Priority = 5, Description = "lamp" });
        }

        [Fact]
        public void EachModelSavedAndOpenedKeepsEveryValue()
        {
            // Each bridge calls StandardConfig first, then overrides its server side by hand and
            // its J1939 client side through Fill.
            var enet = new BwEthernetToJ1939();
            enet.StandardConfig();
            var e = enet.ServerInterface;
            e.Speed = Ethernet.SpeedHundredMbps; e.Duplex = Ethernet.DuplexFull; e.IsDHCP = false; e.IsACD = false;
            e.IPAddress = 0x0A01A8C0; e.SubnetMask = 0x0000FFFF; e.Gateway = 0x0101A8C0; e.IsEthernetIP = false;
            e.IsModbusTCP = true; e.IsSwapBytesEnabled = false; e.ModbusTimeout = 9; e.InputPointsSize = 64;
            e.OutputPointsSize = 32; e.Hostname = "gw-7";
            Fill(enet.ClientInterface);
            AssertSameSaved(enet, RoundTrip(enet, "EthernetToJ1939"), "EthernetToJ1939");

            var mbus = new BwModbusToJ1939();
            mbus.StandardConfig();
            var m = mbus.ServerInterface;
            m.NetworkAddress = 17; m.BaudRate = Modbus.BaudRate115200; m.Parity = Modbus.ParityEven;
            m.StopBits = Modbus.StopBitsTwo; m.IsSwapBytesEnabled = false; m.Timeout = 7; m.InputPointsSize = 64; m.OutputPointsSize = 32;
            Fill(mbus.ClientInterface);
            AssertSameSaved(mbus, RoundTrip(mbus, "ModbusToJ1939"), "ModbusToJ1939");

            var dnet = new BwEthernetToDeviceNet();
            dnet.StandardConfig();
            // The DeviceNet bridge takes its Ethernet settings from the first bridge by cloning
            // them into its own server side.
            dnet.ServerInterface.Clone(e);
            var d = dnet.ClientInterface;
            d.MacAddress = 12; d.BaudRate = DeviceNet.BaudRate_500K; d.IsAutoBaudEnabled = true;
            d.IsActiveNodeListEnabled = false; d.InputSafeState = DeviceNet.InputSafeState_NegativeOne;
            AssertSameSaved(dnet, RoundTrip(dnet, "EthernetToDeviceNet"), "EthernetToDeviceNet");

            var pnet = new BwProfinetToJ1939();
            pnet.StandardConfig();
            var p = pnet.ServerInterface;
            p.Speed = Profinet.SpeedTenMbps; p.Duplex = Profinet.DuplexHalf; p.IsDHCP = false; p.IsACD = false;
            p.IsSwapBytesEnabled = false; p.IPAddress = 0x0A01A8C0; p.SubnetMask = 0x0000FFFF; p.Gateway = 0x0101A8C0;
            p.InputPointsSize = 64; p.OutputPointsSize = 32;
            Fill(pnet.ClientInterface);
            AssertSameSaved(pnet, RoundTrip(pnet, "ProfinetToJ1939"), "ProfinetToJ1939");
        }

        // Table sizes follow the server side as TransferConfigToVM sets them; then the overlap and
        // bounds check of J1939ConfigVM.IsConfigurationValid, each point's own validation, and the
        // register alignment the add dialog offers.
        private static void AssertPointsValid(J1939 j1939, ushort inputSize, ushort outputSize)
        {
            // The sizes must be set before TestPointStatus, because that check measures the points
            // against the table bounds.
            j1939.Inputs.TableSize = inputSize;
            j1939.Outputs.TableSize = outputSize;
            foreach (var table in new[] { j1939.Inputs, j1939.Outputs })
            {
                // False here means no point overlaps another and none runs past the table size.
                Assert.False(table.TestPointStatus());
                // Reserved placeholder points are left out of per-point validation and of the
                // alignment check.
                foreach (var point in table.Points.Where(x => !x.IsReserved))
                {
                    point.Validate();
                    Assert.True(point.IsValid, point.Error);
                    // An offset must be a whole multiple of the table's RegisterSize: with a
                    // RegisterSize of 16, offset 24 fails (24 % 16 = 8) and offset 32 passes.
                    Assert.Equal(0, point.TableOffset % table.RegisterSize);
                }
            }
            // Assert.Subset takes the larger set first, so this requires SPNs 190, 110 and 100 all
            // to appear among the input points. Other SPNs may be present too.
            Assert.Subset(new HashSet<string>(j1939.Inputs.Points.Select(x => x.Spn)), new HashSet<string> { "190", "110", "100" });
        }

        private static T Template<T>(string name, string root) where T : IBridgeWay, new()
        {
            // Templates are read from the test output folder, so the .bwnxg files must be copied
            // next to the test assembly.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Default Configurations", name + "-CommonParameters.bwnxg");
            using (var reader = XmlReader.Create(path))
                return Load<T>(reader, root);
        }

        [Fact]
        public void ShippedTemplatesLoadWithValidPoints()
        {
            // Load starts from new T() without StandardConfig, so every value checked comes from
            // the constructor and the template file.
            var enet = Template<BwEthernetToJ1939>("EnetToJ1939", "EthernetToJ1939");
            AssertPointsValid(enet.ClientInterface, enet.ServerInterface.InputPointsSize, enet.ServerInterface.OutputPointsSize);
            var mbus = Template<BwModbusToJ1939>("MbusToJ1939", "ModbusToJ1939");
            AssertPointsValid(mbus.ClientInterface, mbus.ServerInterface.InputPointsSize, mbus.ServerInterface.OutputPointsSize);
            var pnet = Template<BwProfinetToJ1939>("ProfinetToJ1939", "ProfinetToJ1939");
            AssertPointsValid(pnet.ClientInterface, pnet.ServerInterface.InputPointsSize, pnet.ServerInterface.OutputPointsSize);
        }

        // Legacy .cfg body after the header (JOBS.md section 4), little-endian.
        private static MemoryStream Cfg(Action<BinaryWriter> body)
        {
            var stream = new MemoryStream();
            // BinaryWriter writes little-endian and picks its overload from the argument type: an
            // int literal writes four bytes, a ulong eight and a cast byte one. The layouts below
            // depend on these casts.
            body(new BinaryWriter(stream));
            stream.Position = 0;
            return stream;
        }

        private static void Point(BinaryWriter w, byte type, byte target, uint pgn, ushort bits, ushort offset, ushort rate, ushort pgnOffset, byte priority)
        {
            // One point record is 15 bytes: type and target as bytes, the PGN as four bytes, four
            // ushorts for bit length, offset, rate and PGN offset, then a priority byte.
            w.Write(type); w.Write(target); w.Write(pgn); w.Write(bits); w.Write(offset); w.Write(rate); w.Write(pgnOffset); w.Write(priority);
        }

        private static string Describe(J1939IOPoint p)
        {
            // A null PgnAcronym joins as an empty string, which leaves the trailing space in the
            // expected strings.
            return string.Join(" ", p.IoType, p.TableOffset, p.Pgn, p.PgnOffset, p.BitLength, p.UpdateRateMs, p.TargetAddress, p.Priority, p.PgnAcronym);
        }

        [Fact]
        public void EthernetJ1939CfgImportsEveryBlock()
        {
            var stream = Cfg(w =>
            {
                w.Write(4031);                                              // BW code, skipped
                w.Write(0x80001C00FFE00042UL);                              // J1939 block, version >= 3
                w.Write(1); w.Write(1); w.Write(0); w.Write(0); w.Write(0); // baud (ignored), bus-off reset, reserved, swap off, reserved
                w.Write(2); w.Write((byte)10); w.Write((byte)20);
                w.Write(90000);                                             // offline timeout: on, clamped to 60000
                w.Write(1);                                                 // 1 -> 500 k
                w.Write(3);
                // Type codes 0, 2 and 1 come back as Input, InputDM1 and Output. The file offsets
                // are 0, 16 and 8.
                Point(w, 0, 255, 61444, 16, 0, 100, 24, 3);
                Point(w, 2, 0, 65226, 48, 16, 0, 0, 6);
                Point(w, 1, 3, 65280, 8, 8, 250, 0, 5);
                w.Write(0x0A01A8C0u); w.Write(0x0000FFFFu); w.Write(0x0101A8C0u); // Ethernet block
                w.Write(0); w.Write(2); w.Write(1); w.Write(2500);           // DHCP off, 100 Mbps, full duplex, 2500 ms
                w.Write(498);                                               // table sizes: 498 in, 496 (capped) out
            });
            var reader = new BinaryReader(stream);
            var bw = new BwEthernetToJ1939();

            // BwEnetToJ1939WorkspaceVM.Import
            reader.ReadInt32();
            bw.StandardConfig();
            // Each Import reads on from the previous one's position, so the calls must follow the
            // file's block order. The J1939 block hands its swap flag back instead of storing it,
            // and the same 6 goes to the table-size import.
            bw.ClientInterface.Import(reader, 6, 32, 32, out bool swap);
            bw.ServerInterface.Import(reader);
            // Assigned after the Ethernet import, so the flag from the J1939 block is the one that
            // stays.
            bw.ServerInterface.IsSwapBytesEnabled = swap;
            bw.ServerInterface.ImportJ1939IOTableSizes(reader, 6);

            // Ending exactly at the stream's end shows the blocks together read as many bytes as
            // were written, no more and no less.
            Assert.Equal(stream.Length, stream.Position);
            var j = bw.ClientInterface;
            Assert.Equal(0x80001C00FFE00042UL, j.DeviceName);
            Assert.Equal(J1939.BaudRate500K, j.BaudRate);
            Assert.True(j.IsBusOffCANResetEnabled);
            Assert.True(j.IsOfflineDetectionEnabled);
            Assert.Equal(60000, j.OfflineTimeoutMs);
            Assert.Equal(new[] { 10, 20 }, j.NetworkAddresses);
            // Each table here begins with a reserved 32-bit point at 0, and every file offset
            // comes back 32 higher: the input at 0 becomes 32, the DM1 at 16 becomes 48 and the
            // output at 8 becomes 40. Target 255 is kept as written.
            Assert.Equal(new[] { "InputReserved 0 -1 0 32 -1 -1 -1 ", "Input 32 61444 24 16 100 255 3 ", "InputDM1 48 65226 0 48 0 0 6 DM1 Table" },
                j.Inputs.Points.Select(Describe));
            Assert.Equal(new[] { "OutputReserved 0 -1 0 32 -1 -1 -1 ", "Output 40 65280 0 8 250 3 5 " }, j.Outputs.Points.Select(Describe));
            var e = bw.ServerInterface;
            Assert.Equal(new uint[] { 0x0A01A8C0, 0x0000FFFF, 0x0101A8C0 }, new[] { e.IPAddress, e.SubnetMask, e.Gateway });
            Assert.False(e.IsDHCP);
            Assert.Equal(Ethernet.SpeedHundredMbps, e.Speed);
            Assert.Equal(Ethernet.DuplexFull, e.Duplex);
            Assert.True(e.IsModbusTCP);
            // The 2500 ms in the file arrives as 2.
            Assert.Equal(2, e.ModbusTimeout);
            Assert.False(e.IsSwapBytesEnabled);
            Assert.Equal(498, e.InputPointsSize);
            // One int of 498 yields both sizes: the input table keeps 498 and the output table is
            // held at 496.
            Assert.Equal(496, e.OutputPointsSize);
        }

        [Fact]
        public void ModbusJ1939CfgOldLayoutImports()
        {
            var stream = Cfg(w =>
            {
                w.Write(2031);                                              // BW code, skipped
                w.Write(17); w.Write(115200); w.Write(2); w.Write(2);       // Modbus block: node, baud (-> 19200 code), even, 2 stop bits
                w.Write(7000); w.Write(0); w.Write(0);                      // timeout ms; type 12 adds two skipped ints
                w.Write(0x80001C00FFE00042UL);                              // J1939 block, version < 3 with both 0xFFFF markers
                w.Write(0xFFFF); w.Write(1); w.Write(0xFFFF); w.Write(0);   // bus-off reset on, swap off
                w.Write(1); w.Write((byte)40);
                w.Write(1);
                Point(w, 3, 0, 65227, 48, 16, 0, 0, 6);
            });
            var reader = new BinaryReader(stream);
            var bw = new BwModbusToJ1939();

            // BwMbusToJ1939WorkspaceVM.Import; WorkspaceImport hands the types on as (client 9, server 12).
            reader.ReadInt32();
            // In this layout the Modbus block comes before the J1939 block, so the server imports
            // first. The swap flag still comes from the J1939 block and is set last.
            bw.StandardConfig();
            bw.ServerInterface.Import(reader, 2, 9, 12);
            // With 0, 0 here there is no reserved point and no offset shift: the DM2 point read at
            // 16 stays at 16.
            bw.ClientInterface.Import(reader, 2, 0, 0, out bool swap);
            bw.ServerInterface.IsSwapBytesEnabled = swap;

            Assert.Equal(stream.Length, stream.Position);
            var m = bw.ServerInterface;
            Assert.Equal(new byte[] { 17, Modbus.BaudRate19200, Modbus.ParityEven, Modbus.StopBitsTwo }, new[] { m.NetworkAddress, m.BaudRate, m.Parity, m.StopBits });
            Assert.Equal(7, m.Timeout);
            Assert.False(m.IsSwapBytesEnabled);
            var j = bw.ClientInterface;
            Assert.True(j.IsBusOffCANResetEnabled);
            Assert.False(j.IsOfflineDetectionEnabled);                      // no timeout before version 5: off, clamped to 1000
            Assert.Equal(1000, j.OfflineTimeoutMs);
            // The version 2 block carries no baud code, and the rate ends up as 250 k.
            Assert.Equal(J1939.BaudRate250K, j.BaudRate);
            Assert.Equal(new[] { 40 }, j.NetworkAddresses);
            // Type code 3 comes back as InputDM2 with the acronym DM2 Table. No output points were
            // written, so the output table stays empty.
            Assert.Equal(new[] { "InputDM2 16 65227 0 48 0 0 6 DM2 Table" }, j.Inputs.Points.Select(Describe));
            Assert.Empty(j.Outputs.Points);
        }

        [Fact]
        public void EthernetDeviceNetCfgImports()
        {
            var stream = Cfg(w =>
            {
                w.Write(4030);                                              // BW code, skipped
                w.Write(12); w.Write(1); w.Write(1); w.Write(0);            // DeviceNet block: MAC, 250 k, autobaud, swap off
                w.Write(1); w.Write(1);                                     // version >= 3: node list on, safe state 1 -> zero data
                w.Write(0x0A01A8C0u); w.Write(0x0000FFFFu); w.Write(0x0101A8C0u); // Ethernet block
                w.Write(1); w.Write(1); w.Write(2); w.Write(0);             // DHCP on, 10 Mbps, half duplex, Modbus TCP off
            });
            var reader = new BinaryReader(stream);
            var bw = new BwEthernetToDeviceNet();

            // BwEnetToDnetWorkspaceVM.Import
            reader.ReadInt32();
            bw.StandardConfig();
            // With version 3 the import also reads the node-list and safe-state ints.
            bw.ClientInterface.Import(reader, 3, out bool swap);
            bw.ServerInterface.Import(reader);
            bw.ServerInterface.IsSwapBytesEnabled = swap;

            Assert.Equal(stream.Length, stream.Position);
            var d = bw.ClientInterface;
            // Baud code 1 maps to BaudRate_250K and safe-state code 1 to InputSafeState_ZeroData.
            Assert.Equal(new byte[] { 12, DeviceNet.BaudRate_250K, DeviceNet.InputSafeState_ZeroData }, new[] { d.MacAddress, d.BaudRate, d.InputSafeState });
            Assert.True(d.IsAutoBaudEnabled);
            Assert.True(d.IsActiveNodeListEnabled);
            var e = bw.ServerInterface;
            Assert.Equal(0x0A01A8C0u, e.IPAddress);
            Assert.True(e.IsDHCP);
            Assert.Equal(Ethernet.SpeedTenMbps, e.Speed);
            Assert.Equal(Ethernet.DuplexHalf, e.Duplex);
            // The same Ethernet import read a last int of 2500 as Modbus TCP on with ModbusTimeout
            // 2. A 0 there comes back as Modbus TCP off with ModbusTimeout 1.
            Assert.False(e.IsModbusTCP);
            Assert.Equal(1, e.ModbusTimeout);
            Assert.False(e.IsSwapBytesEnabled);
        }
    }
}
