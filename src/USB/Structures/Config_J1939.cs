/*
 * Reads and writes a J1939 configuration as a fixed-length binary record, so its byte length does
 * not depend on how many addresses or points are in use. ExtractData and PackData handle the
 * fields in the same order: the scalar settings, then a count byte and a fixed-size address block,
 * then a ushort point count and a fixed-size block of point slots. Each count is range-checked in
 * both directions, and unused slots are zero-filled on write and skipped on read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelraNia.USB.Structures
{
	public class Config_J1939 : StructureBase
	{
		const int Config_J1939BaseSize = 19;

		public ulong DeviceName { get; set; }
		public byte BaudRate { get; set; }
		public byte BusOffResetEnabled { get; set; }
		public byte Spare { get; set; }
		public byte OfflineDetectionEnabled { get; set; }
		public uint OfflineTimeout { get; set; }

		List<byte> _networkAddresses = new List<byte>();
		public List<byte> NetworkAddresses
		{ get { return _networkAddresses; } set { _networkAddresses = value; } }

		List<Config_J1939Point> _points = new List<Config_J1939Point>();
		public List<Config_J1939Point> Points
		{ get { return _points; } set { _points = value; } }

		#region Implementation of StructureBase
		//----------------------------------------------------------------------
		public void CopyTo(ref Config_J1939 destination)
		{
			destination.DeviceName = DeviceName;
			destination.BaudRate = BaudRate;
			destination.BusOffResetEnabled = BusOffResetEnabled;
			destination.Spare = Spare;
			destination.OfflineDetectionEnabled = OfflineDetectionEnabled;
			destination.OfflineTimeout = OfflineTimeout;
			// New lists are built, so adding to or removing from the destination's lists leaves
			// this object's lists unchanged.
			destination.NetworkAddresses = new List<byte>(NetworkAddresses);
			destination.Points = new List<Config_J1939Point>(Points);
		}
		//----------------------------------------------------------------------
		public static int Size
		{
			// Every record takes this many bytes because all J1939_MaxPoints slots are always
			// written, whether or not they are used.
			get { return 29 + (Resources.Constants.J1939_MaxPoints * Config_J1939Point.Size); }
		}

		//----------------------------------------------------------------------
		public override void ExtractData(BinaryReader reader)
		{
			DeviceName = reader.ReadUInt64();
			BaudRate = reader.ReadByte();
			BusOffResetEnabled = reader.ReadByte();
			Spare = reader.ReadByte();
			OfflineDetectionEnabled = reader.ReadByte();
			OfflineTimeout = reader.ReadUInt32();

			var networkAddressesCount = reader.ReadByte();

			// A count of zero is rejected as well as an oversized one, so a valid record always
			// has at least one address.
			if ((networkAddressesCount <= 0) || (networkAddressesCount > Resources.Constants.J1939_MaxNetworkAddresses))
				throw new System.Exception($"Network address count out of range: {networkAddressesCount}");


			// The whole fixed address block is read whatever the count is, so the reader ends up
			// at the point count. For example, with a count of 3, only the first 3 bytes are kept.
			var networkAddresses = reader.ReadBytes(Resources.Constants.J1939_MaxNetworkAddresses);

			NetworkAddresses = new List<byte>();

			for (var index = 0; index < networkAddressesCount; index++)
				NetworkAddresses.Add(networkAddresses[index]);

			var pointCount = reader.ReadUInt16();

			if (pointCount > Resources.Constants.J1939_MaxPoints)
				throw new System.Exception($"I/O point count out of range: {pointCount}");

			Points = new List<Config_J1939Point>();
			// Each point reads its own bytes, which advances the shared reader to the next slot.
			for (ushort index = 0; index < pointCount; index++)
			{
				var point = new Config_J1939Point();
				point.ExtractData(reader);
				Points.Add(point);
			}

			// Skips the zero padding that PackData writes for the unused point slots.
			reader.ReadBytes((Resources.Constants.J1939_MaxPoints - pointCount) * Config_J1939Point.Size);
		}

		//----------------------------------------------------------------------
		public override void PackData(BinaryWriter writer)
		{
			writer.Write(DeviceName);
			writer.Write(BaudRate);
			writer.Write(BusOffResetEnabled);
			writer.Write(Spare);
			writer.Write(OfflineDetectionEnabled);
			writer.Write(OfflineTimeout);

			// This check matches the one in ExtractData, so a record that is written can be read
			// back.
			if ((NetworkAddresses.Count <= 0) || (NetworkAddresses.Count > Resources.Constants.J1939_MaxNetworkAddresses))
				throw new System.Exception($"{GetType().Name}.PackData: NetworkAddresses.Count out of range: {NetworkAddresses.Count}");

			writer.Write(System.Convert.ToByte(NetworkAddresses.Count));

			var networkAddresses = NetworkAddresses.ToArray();
			// The array starts zeroed, so the slots after the real addresses are written as zeros
			// and the block keeps its fixed length.
			var networkAddressesPadded = new byte[Resources.Constants.J1939_MaxNetworkAddresses];
			System.Array.Copy(networkAddresses, networkAddressesPadded, networkAddresses.Length);
			writer.Write(networkAddressesPadded, 0, networkAddressesPadded.Length);

			if (Points.Count > Resources.Constants.J1939_MaxPoints)
				throw new System.Exception($"{GetType().Name}.PackData: Points.Count out of range: {Points.Count}");

			writer.Write(System.Convert.ToUInt16(Points.Count));

			foreach (var point in Points)
				point.PackData(writer);

			// For example, with 2 points in use, this writes (J1939_MaxPoints - 2) *
			// Config_J1939Point.Size zero bytes, which ExtractData then skips.
			var fill = new byte[(Resources.Constants.J1939_MaxPoints - Points.Count) * Config_J1939Point.Size];
			writer.Write(fill, 0, fill.Length);
		}
		#endregion
	}
}
