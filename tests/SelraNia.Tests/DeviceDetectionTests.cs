/*
 * Checks device identification through a SimulatedDevice. The IdentityReply helper builds the
 * payload a device would send, each test sets Answer to return it (or nothing), runs an OpIdentity
 * through Run, and then reads the status and the fields the operation parsed. The three tests
 * cover a listed model, a model code the operation does not accept, and a device that never
 * answers.
 */
using System;
using System.IO;
using SelraNia.Resources;
using SelraNia.USB;
using SelraNia.USB.Operations;
using Xunit;

namespace SelraNia.Tests
{
    public class DeviceDetectionTests
    {
        /// <summary>
        /// Lays out the payload in BinaryWriter's little-endian order: 2-byte maximum message size,
        /// 2-byte model, 4-byte serial, 8 bytes in all; 0x1000 goes out as 00 10.
        /// </summary>
        private static byte[] IdentityReply(ushort maxMessageSize, ushort model, uint serial)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(maxMessageSize);
            writer.Write(model);
            writer.Write(serial);
            return stream.ToArray();
        }

        [Fact]
        public void IdentityReplyGivesModelSerialAndMessageSize()
        {
            // Only command 0x00 gets the identity payload; any other command gets null, which
            // means no reply at all.
            var device = new SimulatedDevice { Answer = (cmd, p) => cmd == 0x00 ? IdentityReply(0x1000, Constants.BwModel_RtuToJ1939, 123456) : null };
            var identity = new OpIdentity();

            Assert.Equal(Transaction.CommunicationStatus.Completed, device.Run(identity));
            Assert.Equal(Constants.BwModel_RtuToJ1939, identity.ModelType);
            Assert.Equal(123456u, identity.SerialNumber);
            Assert.Equal(0x1000, identity.MaxMessageSize);
        }

        [Fact]
        public void UnknownModelDoesNotComplete()
        {
            // Every command gets a reply carrying model code 0x1234, so the test shows that a
            // well-formed reply with a model the operation does not accept still fails to
            // complete.
            var device = new SimulatedDevice { Answer = (cmd, p) => IdentityReply(0x1000, 0x1234, 1) };
            var identity = new OpIdentity();

            Assert.NotEqual(Transaction.CommunicationStatus.Completed, device.Run(identity));
        }

        [Fact]
        public void SilentDeviceTimesOutAndRaisesDisconnected()
        {
            // Null for every command means no response is ever stored, so the 300 ms read timeout
            // runs out and the processor raises Disconnected.
            var device = new SimulatedDevice { Answer = (cmd, p) => null };
            bool disconnected = false;
            device.Processor.Disconnected += (s, e) => disconnected = true;

            Assert.Equal(Transaction.CommunicationStatus.TimedOut, device.Run(new OpIdentity(), 300));
            Assert.True(disconnected);
        }
    }
}
