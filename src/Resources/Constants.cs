/*
 * Holds the fixed values that the rest of the tool shares: workspace file extensions and dialog
 * filters, default network settings, per-protocol limits and defaults, product codes, serial
 * framing bytes and timeouts, the command and reply codes exchanged with the device, and status
 * enums with their display text. There are no methods. The only runtime state is the group of
 * static description tables. Each table is built once, when the class is first used, around a
 * dictionary that nothing else refers to, so its contents cannot change afterwards. The
 * byte-backed enums let a raw status byte be cast directly and then looked up in the matching
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Packaging;
using System.Collections.ObjectModel;

namespace SelraNia.Resources
{
    /// <summary>
    /// Every member is a const, a nested enum or a static lookup table. A const value is fixed into
    /// the code that uses it when that code is built, so code using a changed value must be rebuilt
    /// to see the change.
    /// </summary>
    public class Constants
    {
        // default titles etc. for the workspace
        public const string DefaultUnsavedWorkspaceTitle = "New workspace";
        /// <summary>
        /// The dotted form suits building or checking file names: "plant" + DefaultDotExtension
        /// gives "plant.bwnxg". The next constant is the wildcard form of the same extension, for
        /// use as a search pattern.
        /// </summary>
        public const string DefaultDotExtension = ".bwnxg";
        public const string DefaultExtension = "*.bwnxg";
        /// <summary>
        /// This pattern names the same .cfg extension as FileFilterBWConfigFiles below. Keep the
        /// two in step if either changes.
        /// </summary>
        public const string DefaultImportExtension = "*.cfg";

        // filters for the workspace
        public const string FileFilterSeparator = "|";
        /// <summary>
        /// Each filter is a "description|pattern" pair, the format that file dialogs expect.
        /// Joining two pairs needs one more separator between them: FileFilterBwnxgWorkspace +
        /// FileFilterSeparator + FileFilterAllFiles gives "BridgeWay Workspace|*.bwnxg|All
        /// files|*.*". The pattern is spelled out here rather than taken from DefaultExtension, so
        /// a new extension must be edited in both places.
        /// </summary>
        public const string FileFilterBwnxgWorkspace = "BridgeWay Workspace" + FileFilterSeparator + "*.bwnxg";
        public const string FileFilterBWConfigFiles = "BridgeWay Configuration" + FileFilterSeparator + "*.cfg";
        /// <summary>
        /// "*.*" matches any file name, so this pair is the usual catch-all entry that goes last in
        /// a combined filter.
        /// </summary>
        public const string FileFilterAllFiles = "All files" + FileFilterSeparator + "*.*";


        // default network settings (192.168.1.100 and 255.255.255.0)
        public const uint DefaultIPAddress = 1677830336;
        public const uint DefaultSubnetMask = 16777215;
        public const uint DefaultGateway = 0;


        // EtherNet/IP
        public const int Ethernet_MinModbusTimeout = 1;
        /// <summary>
        /// The upper bound equals int.MaxValue, so any positive int passes the maximum check, and
        /// only values below 1 are out of range.
        /// </summary>
        public const int Ethernet_MaxModbusTimeout = 2147483647;
        /// <summary>
        /// The default of 5 lies inside the 1 to int.MaxValue range above. It matches
        /// Modbus_DefaultTimeout further down.
        /// </summary>
        public const int Ethernet_DefaultModbusTimeout = 5;

        // J1939
        public const int J1939_PgnMin = 0;
        /// <summary>
        /// 0x3FFFF is 262143, the largest 18-bit value, so any valid PGN fits in 18 bits. That is
        /// wider than a UInt16, which is why this bound is an int.
        /// </summary>
        public const int J1939_PgnMax = 0x3FFFF;
        public const int J1939_MaxNetworkAddresses = 10;
        /// <summary>
        /// The input cap plus the output cap is 120 + 100 = 220, which is more than the 200 total
        /// points allowed. A configuration can therefore stay under both direction caps and still
        /// exceed this total, so each limit needs its own check.
        /// </summary>
        public const int J1939_MaxPoints = 200;
        public const int J1939_MaxInputs = 120;
        public const int J1939_MaxOutputs = 100;
        /// <summary>
        /// These are UInt16 values, so the maximum of 60000 stays under 65535. The default of 3000
        /// falls between the minimum of 1000 and the maximum of 60000.
        /// </summary>
        public const UInt16 J1939_MinOfflineTimeout = 1000;
        public const UInt16 J1939_MaxOfflineTimeout = 60000;
        public const UInt16 J1939_DefaultOfflineTimeout = 3000;

        // J1939, dynamic transmit rate
        public const int J1939_NoUpdates_UpdateRate = 0;
        public const int J1939_MinUpdateRate = 10;
        /// <summary>
        /// 65535 equals UInt16.MaxValue, so a rate inside this range also fits a 16-bit field, even
        /// though the constant is typed as int.
        /// </summary>
        public const int J1939_MaxUpdateRate = 65535;

        // Modbus
        public const byte Modbus_MinNetworkAddress = 1;
        /// <summary>
        /// 1 to 247 is the standard range of Modbus serial slave addresses. Address 0 is the Modbus
        /// broadcast address and is excluded by the minimum of 1. The default of 5 lies within the
        /// range.
        /// </summary>
        public const byte Modbus_MaxNetworkAddress = 247;
        public const byte Modbus_DefaultNetworkAddress = 5;
        public const UInt16 Modbus_MinTimeout = 1;
        /// <summary>
        /// 65535 is UInt16.MaxValue, so every nonzero UInt16 is a valid timeout. Only 0 falls below
        /// the minimum.
        /// </summary>
        public const UInt16 Modbus_MaxTimeout = 65535;
        public const UInt16 Modbus_DefaultTimeout = 5;

        // DeviceNet
        public const byte DeviceNet_MinMacAddress = 0;
        /// <summary>
        /// MAC IDs 0 through 63 give 64 distinct addresses, which is the value of
        /// DeviceNet_MaxNodes on the next line. The default MAC sits at the top of the range.
        /// </summary>
        public const byte DeviceNet_MaxMacAddress = 63;
        public const byte DeviceNet_MaxNodes = 64;
        public const byte DeviceNet_DefaultMacAddress = 63;
        /// <summary>
        /// The maximum equals byte.MaxValue, so any byte of 15 or more is valid. The default equals
        /// the minimum of 15.
        /// </summary>
        public const byte DeviceNet_MinAutoScanTimeout = 15;
        public const byte DeviceNet_MaxAutoScanTimeout = 255;
        public const byte DeviceNet_DefaultAutoScanTimeout = 15;
        /// <summary>
        /// The range of 1 to 255 per slave excludes zero, and 255 is the most a byte field can
        /// hold. The default of 5 lies within it.
        /// </summary>
        public const byte DeviceNet_MinIoBytesPerSlave = 1;
        public const byte DeviceNet_MaxIoBytesPerSlave = 255;
        public const byte Devicenet_DefaultIoBytesPerSlave = 5;



        // firmware image header flags
        public const UInt32 ImageID_Boot = 0xCCB00FCC;
        /// <summary>
        /// These two 32-bit IDs tell a boot image from an executable image. FirmwareInfo_Offset on
        /// the next line is a byte offset of 512 (0x200).
        /// </summary>
        public const UInt32 ImageID_Exec = 0xDDE3ECDD;
        public const int FirmwareInfo_Offset = 512;


        // the product codes on current BridgeWay hardware
        public const UInt16 BwModel_EnetToJ1939 = (UInt16)(0x0101);
        /// <summary>
        /// In every product code, the high byte selects the fieldbus side and the low byte the
        /// other network, as the model description table pairs them. 0x01 is Ethernet, 0x02
        /// PROFINET, 0x03 Modbus RTU, 0x04 CC Ethernet and 0x05 CC PROFINET. A low byte of 0x01
        /// means J1939 and 0x02 means DeviceNet. For example, 0x0302 has high byte 0x03 and low
        /// byte 0x02, which the table shows as "Modbus-DeviceNet".
        /// </summary>
        public const UInt16 BwModel_ProfinetToJ1939 = (UInt16)(0x0201);
        public const UInt16 BwModel_RtuToJ1939 = (UInt16)(0x0301);
        public const UInt16 BwModel_CCEnetToJ1939 = (UInt16)(0x0401);
        public const UInt16 BwModel_CCProfinetToJ1939 = (UInt16)(0x0501);

        /// <summary>
        /// This group repeats the high bytes of the J1939 group above, with the low byte changed
        /// from 0x01 to 0x02.
        /// </summary>
        public const UInt16 BwModel_EnetToDeviceNet = (UInt16)(0x0102);
        public const UInt16 BwModel_ProfinetToDeviceNet = (UInt16)(0x0202);
        public const UInt16 BwModel_RtuToDeviceNet = (UInt16)(0x0302);
        public const UInt16 BwModel_CCEnetToDeviceNet = (UInt16)(0x0402);
        public const UInt16 BwModel_CCProfinetToDeviceNet = (UInt16)(0x0502);

        /// <summary>
        /// BwModel_BootloaderOnly has an entry in BridgeWayModelToDescription, but
        /// BwModel_Uninitialized (0xFFFF, which equals UInt16.MaxValue) has none. Indexing that
        /// table with it throws KeyNotFoundException, so use TryGetValue when the code comes from a
        /// device.
        /// </summary>
        public const UInt16 BwModel_BootloaderOnly = (UInt16)(0xB0B0);
        public const UInt16 BwModel_Uninitialized = (UInt16)(0xFFFF);


        // shared by both the .cfg files and .bwnxg workspace
        public const UInt32 BwConfigSignature = 0xBADF00D1;


        // config types
        // from enum: CS_ConfigType
        public const int BwConfigType_DeviceNetMaster = 1;
        /// <summary>
        /// The config types run from 1 to 12 with no gaps and no zero. Each of the twelve has a
        /// text in BridgeWayImportToDescription, so any value from 1 to 12 can be looked up safely,
        /// but 0 or 13 cannot.
        /// </summary>
        public const int BwConfigType_DeviceNetSlave = 2;
        public const int BwConfigType_ControlNetMaster = 3;
        public const int BwConfigType_ControlNetSlave = 4;
        public const int BwConfigType_EtherNetIPMaster = 5;
        public const int BwConfigType_EtherNetIPSlave = 6;
        public const int BwConfigType_ModbusMaster = 7;
        public const int BwConfigType_ModbusSlave = 8;
        public const int BwConfigType_J1939 = 9;
        public const int BwConfigType_J1708 = 10;
        public const int BwConfigType_ProfibusSlave = 11;
        public const int BwConfigType_ModbusSlaveEnh = 12;

        // max payload sizes
        public const UInt16 SmallestMaxPacketSize = (UInt16)32;
        /// <summary>
        /// The packet size ranges from 32 bytes up to UInt16.MaxValue (65535), and the default of
        /// 4096 lies between them.
        /// </summary>
        public const UInt16 LargestMaxPacketSize = UInt16.MaxValue;
        public const UInt16 DefaultMaxPacketSize = (UInt16)4096;

        // how many times to retry certain operations
        public const int RetriesAllowed = 2;

        // serial port timeouts in milliseconds
        public const int ReadTimeoutMs_FirmwareDownload = 20000;
        /// <summary>
        /// A firmware download read waits 20000 ms (20 s). Every other read waits 11000 ms (11 s),
        /// and a write waits 500 ms.
        /// </summary>
        public const int ReadTimeoutMs = 11000;
        public const int WriteTimeoutMs = 500;
        /// <summary>
        /// This polling timeout is also 500 ms, but it is typed UInt32 where the others are int.
        /// </summary>
        public const UInt32 ComPortPollingTimeoutMs = 500; 

        // chunk size for large messages
        public const UInt16 DefaultChunkSize = (UInt16)1024;

        // the maximum allowable size of the workspace .cfg data
        // covering both Pending workspace commands and commands directly on the
        // config module (like BwCmd_WritePendingConfig_ModbusRtu) 
        public const UInt16 PendingConfig_MaxWorkspaceFileSize = (UInt16)(1024 * 16 - 8);    

        // byte "sentinel" value for "unused" bytes in the workspace .cfg,
        // these will not be used in the config module 
        public const UInt16 Config_WorkspaceFileUnused = 0xDEAD;

        // how big is the hostname? including the null terminator!
        // the actual parsed length in chars is 64
        public const byte HostnameWithTerminatorLength = 65;
        /// <summary>
        /// The length is derived from the terminated length, so the two cannot drift apart: 65 - 1
        /// = 64 characters.
        /// </summary>
        public const byte HostnameLength = HostnameWithTerminatorLength - 1;

        // how big is a MAC address?
        public const byte MacAddressLength = 6;


        // Codes for Flags in BridgeWayPacketHeader
        // from VMBWErrorCode in BridgeWay.h
        public const UInt16 PacketOption_Error = (UInt16)0x8000;
        /// <summary>
        /// 0x8000 is the top bit of a 16-bit flags word, and 0x0FFF covers the low 12 bits. Because
        /// 0x8000 &amp; 0x0FFF is 0, the two never overlap and can be tested separately.
        /// </summary>
        public const UInt16 PacketOption_CommandOnly = (UInt16)0x0FFF;

        // delimiters for messages
        public const byte StartOfMessageDelimiter = 0x01;
        /// <summary>
        /// The start and end delimiters are 0x01 and 0x04, and ControlEscape below is 0x1B. All
        /// three are control characters outside the printable ASCII range.
        /// </summary>
        public const byte EndOfMessageDelimiter = 0x04;

        // also a delimiter, but escaped
        public const byte ControlEscape = 0x1B;
        /// <summary>
        /// XOR with 0x20 undoes itself: 0x04 ^ 0x20 = 0x24, and 0x24 ^ 0x20 = 0x04 again. None of
        /// the three special bytes maps onto another special byte: 0x01 becomes 0x21, 0x04 becomes
        /// 0x24 and 0x1B becomes 0x3B.
        /// </summary>
        public const byte ControlEscapeXOR = 0x20;


        // Codes for payload in BridgeWayPacketResponse
        // from VMBWErrorCode in BridgeWay.h
        public const byte ErrorCode_NoError = (byte)0x00;
        /// <summary>
        /// The reply codes are 0 through 4, then 9. The values 5 to 8 are unassigned, so they have
        /// no name here.
        /// </summary>
        public const byte ErrorCode_Resend = (byte)0x01;
        public const byte ErrorCode_Cancel = (byte)0x02;
        public const byte ErrorCode_PayloadTooBig = (byte)0x03;
        public const byte ErrorCode_OperationAborted = (byte)0x04;
        public const byte ErrorCode_Unspecified = (byte)0x09;

        // Codes for Flags in BridgeWayPacketHeader
        // from VMBWErrorCode in BridgeWay.h
        public const UInt16 BwCmd_Identity = (UInt16)0x0000;
        /// <summary>
        /// The command codes fall into blocks: 0x00 to 0x07 for device control, 0x20 to 0x25 for
        /// status, 0x40 to 0x60 for configuration, 0x70 to 0x73 for firmware and 0x80 to 0x81 for
        /// DeviceNet autoscan. The gaps between blocks hold no codes.
        /// </summary>
        public const UInt16 BwCmd_Reboot = (UInt16)0x0001;
        public const UInt16 BwCmd_GetRunIdleState = (UInt16)0x0002;
        public const UInt16 BwCmd_SetRunIdleState = (UInt16)0x0003;
        public const UInt16 BwCmd_GetMajorFault = (UInt16)0x0004;
        public const UInt16 BwCmd_ClearFaults = (UInt16)0x0005;
        public const UInt16 BwCmd_AbortOperations = (UInt16)0x0006;
        public const UInt16 BWCmd_ReadErrorLogs = (UInt16)0x0007;

        /// <summary>
        /// The status commands come in server and client pairs: the server command is the even
        /// code, and the client command is that code plus one.
        /// </summary>
        public const UInt16 BwCmd_ReadServerStatus = (UInt16)0x0020;
        public const UInt16 BwCmd_ReadClientStatus = (UInt16)0x0021;
        public const UInt16 BwCmd_ReadServerErrorCode = (UInt16)0x0022;
        public const UInt16 BwCmd_ReadClientErrorCode = (UInt16)0x0023;

        public const UInt16 BwCmd_ReadServerStatusInfoStruct = (UInt16)0x0024;
        public const UInt16 BwCmd_ReadClientStatusInfoStruct = (UInt16)0x0025;

        /// <summary>
        /// Each of the three configuration blocks lists the protocols in the same order: Ethernet,
        /// ModbusRtu, Profinet, CCEthernet, CCProfinet, J1939, Devicenet. So the commands for one
        /// protocol are 7 apart. For Ethernet, the current read is 0x40, the pending read is 0x47
        /// and the pending write is 0x4E.
        /// </summary>
        public const UInt16 BwCmd_ReadCurrentConfig_Ethernet = (UInt16)0x0040;
        public const UInt16 BwCmd_ReadCurrentConfig_ModbusRtu = (UInt16)0x0041;
        public const UInt16 BwCmd_ReadCurrentConfig_Profinet = (UInt16)0x0042;
        public const UInt16 BwCmd_ReadCurrentConfig_CCEthernet = (UInt16)0x0043;
        public const UInt16 BwCmd_ReadCurrentConfig_CCProfinet = (UInt16)0x0044;
        public const UInt16 BwCmd_ReadCurrentConfig_J1939 = (UInt16)0x0045;
        public const UInt16 BwCmd_ReadCurrentConfig_Devicenet = (UInt16)0x0046;

        public const UInt16 BwCmd_ReadPendingConfig_Ethernet = (UInt16)0x0047;
        public const UInt16 BwCmd_ReadPendingConfig_ModbusRtu = (UInt16)0x0048;
        public const UInt16 BwCmd_ReadPendingConfig_Profinet = (UInt16)0x0049;
        public const UInt16 BwCmd_ReadPendingConfig_CCEthernet = (UInt16)0x004A;
        public const UInt16 BwCmd_ReadPendingConfig_CCProfinet = (UInt16)0x004B;
        public const UInt16 BwCmd_ReadPendingConfig_J1939 = (UInt16)0x004C;
        public const UInt16 BwCmd_ReadPendingConfig_Devicenet = (UInt16)0x004D;

        /// <summary>
        /// Only the pending configuration has write commands. The current configuration can only be
        /// read.
        /// </summary>
        public const UInt16 BwCmd_WritePendingConfig_Ethernet = (UInt16)0x004E;
        public const UInt16 BwCmd_WritePendingConfig_ModbusRtu = (UInt16)0x004F;
        public const UInt16 BwCmd_WritePendingConfig_Profinet = (UInt16)0x0050;
        public const UInt16 BwCmd_WritePendingConfig_CCEthernet = (UInt16)0x0051;
        public const UInt16 BwCmd_WritePendingConfig_CCProfinet = (UInt16)0x0052;
        public const UInt16 BwCmd_WritePendingConfig_J1939 = (UInt16)0x0053;
        public const UInt16 BwCmd_WritePendingConfig_Devicenet = (UInt16)0x0054;

        /// <summary>
        /// Each transfer has a start, chunk and complete command. If a maximum workspace of 1024 *
        /// 16 - 8 = 16376 bytes is sent in DefaultChunkSize pieces, it takes 16 chunks: fifteen of
        /// 1024 bytes and a last one of 1016 bytes.
        /// </summary>
        public const UInt16 BwCmd_PendingConfig_StartWorkspaceWrite = (UInt16)0x0055;
        public const UInt16 BwCmd_PendingConfig_WriteWorkspaceChunk = (UInt16)0x0056;
        public const UInt16 BwCmd_PendingConfig_CompleteWorkspaceWrite = (UInt16)0x0057;
        public const UInt16 BwCmd_PendingConfig_StartWorkspaceRead = (UInt16)0x0058;
        public const UInt16 BwCmd_PendingConfig_ReadWorkspaceChunk = (UInt16)0x0059;
        public const UInt16 BwCmd_PendingConfig_CompleteWorkspaceRead = (UInt16)0x005A;

        /// <summary>
        /// The current configuration has the read half of the transfer commands only. It has no
        /// write counterpart to the pending set above.
        /// </summary>
        public const UInt16 BwCmd_CurrentConfig_StartWorkspaceRead = (UInt16)0x005B;
        public const UInt16 BwCmd_CurrentConfig_ReadWorkspaceChunk = (UInt16)0x005C;
        public const UInt16 BwCmd_CurrentConfig_CompleteWorkspaceRead = (UInt16)0x005D;

        /// <summary>
        /// These three close the configuration block. The block then jumps to 0x70 for the firmware
        /// commands.
        /// </summary>
        public const UInt16 BwCmd_PendingConfig_FactoryDefaults = (UInt16)0x005E;
        public const UInt16 BwCmd_StartPendingConfigUpdate = (UInt16)0x005F;
        public const UInt16 BwCmd_CommitPendingConfigUpdate = (UInt16)0x0060;

        /// <summary>
        /// The download commands follow the same start, chunk and complete pattern as the workspace
        /// transfer. Reads during a download use the longer ReadTimeoutMs_FirmwareDownload.
        /// </summary>
        public const UInt16 BwCmd_ReadFirmwareRevisions = (UInt16)0x0070;
        public const UInt16 BwCmd_StartFirmwareDownload = (UInt16)0x0071;
        public const UInt16 BwCmd_DownloadFirmwareChunk = (UInt16)0x0072;
        public const UInt16 BwCmd_CompleteFirmwareDownload = (UInt16)0x0073;

        /// <summary>
        /// Both autoscan codes start with 0x80, keeping the DeviceNet-only commands apart from
        /// those shared by every model.
        /// </summary>
        public const UInt16 BwCmd_DevNet_StartAutoScan = (UInt16)0x0080;
        public const UInt16 BwCmd_DevNet_AbortAutoScan = (UInt16)0x0081;




        // what all the various values of RunIdle mean
        public const byte RunIdle_Idle = (byte)0;
        /// <summary>
        /// The RunIdle values run from 0 to 3. A byte above 3 has no name here.
        /// </summary>
        public const byte RunIdle_Run = (byte)1;
        public const byte RunIdle_Faulted = (byte)2;
        public const byte RunIdle_NotDetected = (byte)3;



        /// <summary>
        /// 0xFECA is 65226 and 0xFECB is 65227. Both fit in 16 bits and lie well inside the 18-bit
        /// PGN range of 0 to 0x3FFFF above.
        /// </summary>
        public const UInt16 Pgn_DM1 = (UInt16)0xFECA;
        public const UInt16 Pgn_DM2 = (UInt16)0xFECB;


        // minimum and maximum input/output tables for EtherNet/IP
        public const UInt16 MinInputTable_EIP = (UInt16)4;
        /// <summary>
        /// The EtherNet/IP tables have a floor of 4. The input maximum is 500 and the output
        /// maximum 496, four less.
        /// </summary>
        public const UInt16 MaxInputTable_EIP = (UInt16)500;
        public const UInt16 MinOutputTable_EIP = (UInt16)4;
        public const UInt16 MaxOutputTable_EIP = (UInt16)496;

        // minimum and maximum input/output tables for ModbusTCP
        public const UInt16 MinInputTable_ModbusTCP = (UInt16)4;
        /// <summary>
        /// Both ModbusTCP directions share the same range, 4 to 2048.
        /// </summary>
        public const UInt16 MaxInputTable_ModbusTCP = (UInt16)2048;
        public const UInt16 MinOutputTable_ModbusTCP = (UInt16)4;
        public const UInt16 MaxOutputTable_ModbusTCP = (UInt16)2048;

        // minimum and maximum input/output tables for Modbus
        public const UInt16 MinInputTable_Modbus = (UInt16)0;
        /// <summary>
        /// Unlike the TCP variant above, the Modbus tables may be empty: their minimum is 0, and
        /// the maximum is again 2048.
        /// </summary>
        public const UInt16 MaxInputTable_Modbus = (UInt16)2048;
        public const UInt16 MinOutputTable_Modbus = (UInt16)0;
        public const UInt16 MaxOutputTable_Modbus = (UInt16)2048;

        // minimum and maximum input/output tables for PROFINET
        public const UInt16 MinInputTable_Profinet = (UInt16)0;
        /// <summary>
        /// PROFINET tables may also be empty, and they top out at 512 in either direction.
        /// </summary>
        public const UInt16 MaxInputTable_Profinet = (UInt16)512;
        public const UInt16 MinOutputTable_Profinet = (UInt16)0;
        public const UInt16 MaxOutputTable_Profinet = (UInt16)512;

        // maximum number of bits of all tables combined
        public const UInt16 MaxTableBits = (UInt16) 16384;


        // hostname character restrictions
        public const string Hostname_ValidChars = "[-a-zA-Z0-9]";
        /// <summary>
        /// ValidChars is a single-character class, and InvalidChars is its exact negation. The
        /// hyphen comes first in each class, so it is taken literally rather than as a range.
        /// Hostname_Valid requires a letter first, then any valid characters, and its (?&lt;!-)
        /// lookbehind before $ rejects a trailing hyphen. "bridge-1" and "a" match, but "1bridge",
        /// "bridge-" and the empty string do not. The pattern sets no length limit, so
        /// HostnameLength must be checked separately.
        /// </summary>
        public const string Hostname_InvalidChars = "[^-a-zA-Z0-9]";
        // hostname regex
        public const string Hostname_Valid = "^[a-zA-Z]" + Hostname_ValidChars + "*(?<!-)$";

        // mean time before upating status
        public const int StatusUpdateInterval = 2000;

        // mean time before checking for IP address conflict
        public const int StatusIdentityCheck = 2000;


        // what all the various error codes mean
        public enum EnetErrorNum : byte
        {
            /// <summary>
            /// Casting any byte to this enum succeeds, but a byte above 5 gives an unnamed value
            /// with no entry in the table below. The Connected value (3) shows that these codes
            /// report a state, not only failures.
            /// </summary>
            EipError_Unknown = 0x00,
            EipError_NoIPAddressAssigned = 0x01,
            EipError_NotConnected = 0x02,
            EipError_Connected = 0x03,
            EipError_ConnectionTimedOut = 0x04,
            EipError_IPAddressConflict = 0x05
        };
        /// <summary>
        /// The table covers all six members. Its inner dictionary is reachable only through this
        /// wrapper, so the entries cannot change after type initialization. Indexing with an
        /// unnamed cast value throws KeyNotFoundException, so use TryGetValue.
        /// </summary>
        public static ReadOnlyDictionary<EnetErrorNum, string> EnetErrorNumDescriptions =
            new ReadOnlyDictionary<EnetErrorNum, string>
            (new Dictionary<EnetErrorNum, string>() 
            { 
                {EnetErrorNum.EipError_Unknown,"Unknown error" },
                {EnetErrorNum.EipError_NoIPAddressAssigned, "No IP address assigned" },
                {EnetErrorNum.EipError_NotConnected, "Not connected" },
                {EnetErrorNum.EipError_Connected, "Connected" },
                {EnetErrorNum.EipError_ConnectionTimedOut, "Connection timed out" },
                {EnetErrorNum.EipError_IPAddressConflict, "IP address conflict"}
            });


        /// <summary>
        /// The numbers differ from EnetErrorNum: here NotConnected is 0x01, while there 0x01 means
        /// no IP address assigned. A raw byte must therefore be cast to the enum of the protocol
        /// that reported it.
        /// </summary>
        public enum MbusErrorNum : byte
        {
            MbusError_Unknown = 0x00,
            MbusError_NotConnected = 0x01,
            MbusError_Connected = 0x02,
            MbusError_ConnectionTimedOut = 0x03
        };
        /// <summary>
        /// All four members have a text. A byte cast from 4 upward has none.
        /// </summary>
        public static ReadOnlyDictionary<MbusErrorNum, string> MbusErrorNumDescriptions =
            new ReadOnlyDictionary<MbusErrorNum, string>
            (new Dictionary<MbusErrorNum, string>()
            {
                {MbusErrorNum.MbusError_Unknown, "Unknown error" },
                {MbusErrorNum.MbusError_NotConnected, "Not connected" },
                {MbusErrorNum.MbusError_Connected, "Connected" },
                {MbusErrorNum.MbusError_ConnectionTimedOut, "Connection timed out" }
            });


        /// <summary>
        /// The codes run from 0 to 7 with no gaps. Values 1 and 2 are normal states rather than
        /// errors.
        /// </summary>
        public enum J1939ErrorNum : byte
        {
            J1939Error_Unknown = 0x00,
            J1939Error_Configured = 0x01,
            J1939Error_Online = 0x02,
            J1939Error_Offline = 0x03,
            J1939Error_AddressLost = 0x04,
            J1939Error_TransmitError = 0x05,
            J1939Error_CANBusOff = 0x06,
            J1939Error_TransProtocolError = 0x07
        };
        /// <summary>
        /// All eight members have a text. The trailing comma after the last entry is legal in a
        /// collection initializer.
        /// </summary>
        public static ReadOnlyDictionary<J1939ErrorNum, string> J1939ErrorNumDescriptions =
            new ReadOnlyDictionary<J1939ErrorNum, string>
            (new Dictionary<J1939ErrorNum, string>()
            {
                {J1939ErrorNum.J1939Error_Unknown, "Unknown error" },
                {J1939ErrorNum.J1939Error_Configured, "Configured" },
                {J1939ErrorNum.J1939Error_Online, "Online" },
                {J1939ErrorNum.J1939Error_Offline, "Offline" },
                {J1939ErrorNum.J1939Error_AddressLost, "Address lost" },
                {J1939ErrorNum.J1939Error_TransmitError, "Transmit error" },
                {J1939ErrorNum.J1939Error_CANBusOff, "CAN bus off error" },
                {J1939ErrorNum.J1939Error_TransProtocolError, "Transport protocol error" },
            });


        /// <summary>
        /// The codes run from 0x00 to 0x0A, which is eleven members with no gaps.
        /// </summary>
        public enum DeviceNetErrorNum : byte
        {
            DeviceNetError_Unknown = 0x00,
            DeviceNetError_Configured = 0x01,
            DeviceNetError_Online = 0x02,
            DeviceNetError_AutobaudInProgress = 0x03,
            DeviceNetError_DuplicateMacInProgress = 0x04,
            DeviceNetError_DuplicateMacError = 0x05,
            DeviceNetError_NetworkDisabled = 0x06,
            DeviceNetError_NetworkFault = 0x07,
            DeviceNetError_NoNetworkPower = 0x08,
            DeviceNetError_BusOff = 0x09,
            DeviceNetError_AutoScanInProgress = 0x0A
        };
        /// <summary>
        /// Each of the eleven members has a text. A byte of 0x0B or above has none.
        /// </summary>
        public static ReadOnlyDictionary<DeviceNetErrorNum, string> DeviceNetErrorNumDescriptions =
            new ReadOnlyDictionary<DeviceNetErrorNum, string>
            (new Dictionary<DeviceNetErrorNum, string>()
            {
                {DeviceNetErrorNum.DeviceNetError_Unknown, "Unknown error" },
                {DeviceNetErrorNum.DeviceNetError_Configured, "Configured" },
                {DeviceNetErrorNum.DeviceNetError_Online, "Online" },
                {DeviceNetErrorNum.DeviceNetError_AutobaudInProgress, "Autobaud in progress" },
                {DeviceNetErrorNum.DeviceNetError_DuplicateMacInProgress, "Duplicate MAC test in progress" },
                {DeviceNetErrorNum.DeviceNetError_DuplicateMacError, "Duplicate MAC error" },
                {DeviceNetErrorNum.DeviceNetError_NetworkDisabled, "Network disabled" },
                {DeviceNetErrorNum.DeviceNetError_NetworkFault, "Network fault" },
                {DeviceNetErrorNum.DeviceNetError_NoNetworkPower, "No network power" },
                {DeviceNetErrorNum.DeviceNetError_BusOff, "Bus off" },
                {DeviceNetErrorNum.DeviceNetError_AutoScanInProgress, "AutoScan in progress"}
            });


        /// <summary>
        /// Unlike the other enums, these node codes are not contiguous: 0, 60 to 61, 70 to 92 with
        /// gaps, and 100 to 101. Bytes such as 1, 71, 74, 82 or 86 cast to unnamed values, so the
        /// table below has no entry for them.
        /// </summary>
        public enum DeviceNetNodeStatus : byte
        {
            DnNodeStatus_Ok = 0,
            DnNodeStatus_DupMacTestActive = 60,
            DnNodeStatus_AutobaudInProgress = 61,
            DnNodeStatus_DupMacError = 70,
            DnNodeStatus_CommFailure = 72,
            DnNodeStatus_IncorrectDevType = 73,
            DnNodeStatus_NetworkQuiet = 75,
            DnNodeStatus_NoScannerMsg = 76,
            DnNodeStatus_DataSizeMismatch = 77,
            DnNodeStatus_NoDevice = 78,
            DnNodeStatus_TransmitFailure = 79,
            DnNodeStatus_Idle = 80,
            DnNodeStatus_Faulted = 81,
            DnNodeStatus_ConnectionInitError = 83,
            DnNodeStatus_ConnNotInitialized = 84,
            DnNodeStatus_IODataSizeError = 85,
            DnNodeStatus_SharedMasterError = 87,
            DnNodeStatus_SharedChoiceError = 88,
            DnNodeStatus_AdrDownloadFailed = 89,
            DnNodeStatus_CANDisabled = 90,
            DnNodeStatus_CANBusOff = 91,
            DnNodeStatus_NoNetworkPower = 92,
            /// <summary>
            /// The last two codes are the only ones in the 100 range. Both report autoscan results
            /// rather than connection faults.
            /// </summary>
            DnNodeStatus_AutoScan_Discovered = 100,
            DnNodeStatus_AutoScan_Configured = 101
        };
        /// <summary>
        /// There are 24 members and 24 texts, so every named status is covered. Any other byte cast
        /// to DeviceNetNodeStatus fails an indexer lookup.
        /// </summary>
        public static ReadOnlyDictionary<DeviceNetNodeStatus, string> DeviceNetStatusDescriptions =
            new ReadOnlyDictionary<DeviceNetNodeStatus, string>
            (new Dictionary<DeviceNetNodeStatus, string>()
            {
                {DeviceNetNodeStatus.DnNodeStatus_Ok, "OK" },
                {DeviceNetNodeStatus.DnNodeStatus_DupMacTestActive, "Duplicate MAC test in progress" },
                {DeviceNetNodeStatus.DnNodeStatus_AutobaudInProgress, "CAN autobaud in progress" },
                {DeviceNetNodeStatus.DnNodeStatus_DupMacError, "Duplicate MAC failed" },
                {DeviceNetNodeStatus.DnNodeStatus_CommFailure, "Device stopped communicating" },
                {DeviceNetNodeStatus.DnNodeStatus_IncorrectDevType, "Device type does not match configuration" },
                {DeviceNetNodeStatus.DnNodeStatus_NetworkQuiet, "No CAN traffic detected on network" },
                {DeviceNetNodeStatus.DnNodeStatus_NoScannerMsg, "No CAN msgs addressed to the scanner" },
                {DeviceNetNodeStatus.DnNodeStatus_DataSizeMismatch, "Data size does not match configuration" },
                {DeviceNetNodeStatus.DnNodeStatus_NoDevice, "Device not answering connection requests" },
                {DeviceNetNodeStatus.DnNodeStatus_TransmitFailure, "CAN transmit error" },
                {DeviceNetNodeStatus.DnNodeStatus_Idle, "Device is in idle mode" },
                {DeviceNetNodeStatus.DnNodeStatus_Faulted, "Device is faulted" },
                {DeviceNetNodeStatus.DnNodeStatus_ConnectionInitError, "Device rejected connection request" },
                {DeviceNetNodeStatus.DnNodeStatus_ConnNotInitialized, "Device connection not initialized" },
                {DeviceNetNodeStatus.DnNodeStatus_IODataSizeError, "I/O data size does not match configuration" },
                {DeviceNetNodeStatus.DnNodeStatus_SharedMasterError, "Shared master has not allocated slave" },
                {DeviceNetNodeStatus.DnNodeStatus_SharedChoiceError, "Shared master has not allocated required choices" },
                {DeviceNetNodeStatus.DnNodeStatus_AdrDownloadFailed, "Auto device replacement configuration download failed" },
                {DeviceNetNodeStatus.DnNodeStatus_CANDisabled, "CAN port is disabled" },
                {DeviceNetNodeStatus.DnNodeStatus_CANBusOff, "CAN is bus off" },
                {DeviceNetNodeStatus.DnNodeStatus_NoNetworkPower, "No CAN network power" },
                {DeviceNetNodeStatus.DnNodeStatus_AutoScan_Discovered, "Device responded to autoscan requests" },
                {DeviceNetNodeStatus.DnNodeStatus_AutoScan_Configured, "Device added to scanlist" }
            });


        /// <summary>
        /// This enum has a single named value, 0. Any other byte cast to it has no name and no
        /// description.
        /// </summary>
        public enum ProfinetErrorNum : byte
        {
            ProfinetError_Unknown = 0x00
        };
        public static ReadOnlyDictionary<ProfinetErrorNum, string> ProfinetErrorNumDescriptions =
            new ReadOnlyDictionary<ProfinetErrorNum, string>
            (new Dictionary<ProfinetErrorNum, string>()
            {
                {ProfinetErrorNum.ProfinetError_Unknown, "Unknown error" }
            });


        /// <summary>
        /// The codes run from 0 to 5, plus 0xFF (255) for Unknown. Bytes 6 to 254 cast to unnamed
        /// values.
        /// </summary>
        public enum ServerStatusEnum : byte
        {
            ServerStatus_NotConfigured = 0x00,
            ServerStatus_ConfigurationError = 0x01,
            ServerStatus_InitializationError = 0x02,
            ServerStatus_AddressError = 0x03,
            ServerStatus_Offline = 0x04,
            ServerStatus_Online = 0x05,
            ServerStatus_Unknown = 0xFF
        };
        /// <summary>
        /// All seven members have a text, including Unknown at 0xFF.
        /// </summary>
        public static ReadOnlyDictionary<ServerStatusEnum, string> ServerStatusDescriptions =
            new ReadOnlyDictionary<ServerStatusEnum, string>
            (new Dictionary<ServerStatusEnum, string>()
            {
                {ServerStatusEnum.ServerStatus_NotConfigured, "Not configured" },
                {ServerStatusEnum.ServerStatus_ConfigurationError, "Configuration error" },
                {ServerStatusEnum.ServerStatus_InitializationError, "Initialization error" },
                {ServerStatusEnum.ServerStatus_AddressError, "Address error" },
                {ServerStatusEnum.ServerStatus_Offline, "Offline" },
                {ServerStatusEnum.ServerStatus_Online, "Online" },
                {ServerStatusEnum.ServerStatus_Unknown, "Unknown" }
            });


        /// <summary>
        /// The values and texts match ServerStatusEnum one for one. Because it is a separate type,
        /// a server status and a client status cannot be mixed without a cast.
        /// </summary>
        public enum ClientStatusEnum : byte
        {
            ClientStatus_NotConfigured = 0x00,
            ClientStatus_ConfigurationError = 0x01,
            ClientStatus_InitializationError = 0x02,
            ClientStatus_AddressError = 0x03,
            ClientStatus_Offline = 0x04,
            ClientStatus_Online = 0x05,
            ClientStatus_Unknown = 0xFF
        };
        public static ReadOnlyDictionary<ClientStatusEnum, string> ClientStatusDescriptions =
            new ReadOnlyDictionary<ClientStatusEnum, string> 
            (new Dictionary<ClientStatusEnum, string>()
            {
                {ClientStatusEnum.ClientStatus_NotConfigured, "Not configured" },
                {ClientStatusEnum.ClientStatus_ConfigurationError, "Configuration error" },
                {ClientStatusEnum.ClientStatus_InitializationError, "Initialization error" },
                {ClientStatusEnum.ClientStatus_AddressError, "Address error" },
                {ClientStatusEnum.ClientStatus_Offline, "Offline" },
                {ClientStatusEnum.ClientStatus_Online, "Online" },
                {ClientStatusEnum.ClientStatus_Unknown, "Unknown" }
            });


        /// <summary>
        /// The values 0, 1, 2 and 0xFF are defined. A byte from 3 to 254 has no name and no table
        /// entry.
        /// </summary>
        public enum BWErrorCodeEnum : byte
        {
            BWErrorCode_OK = 0x00,
            BWErrorCode_ConfigurationError = 0x01,
            BWErrorCode_InitializationError = 0x02,
            BWErrorCode_Unknown = 0xFF
        };
        /// <summary>
        /// Each of the four members has a text, so lookups only miss on a byte cast from outside
        /// that set.
        /// </summary>
        public static ReadOnlyDictionary<BWErrorCodeEnum, string> BWErrorCodeDescriptions =
            new ReadOnlyDictionary<BWErrorCodeEnum, string>
            (new Dictionary<BWErrorCodeEnum, string>()
             {
                {BWErrorCodeEnum.BWErrorCode_OK, "No error" },
                {BWErrorCodeEnum.BWErrorCode_ConfigurationError, "Configuration error" },
                {BWErrorCodeEnum.BWErrorCode_InitializationError, "Initialization error" },
                {BWErrorCodeEnum.BWErrorCode_Unknown, "Unknown" }
            });
        
        /// <summary>
        /// The three states are 0 to 2. Value 2 marks a DHCP request still in progress, apart from
        /// an address DHCP has already assigned.
        /// </summary>
        public enum IPConfigState : byte
        {
            IPConfig_Static = 0x00,
            IPConfig_DHCP = 0x01,
            IPConfig_DHCP_Pending = 0x02
        };
        /// <summary>
        /// All three members are described. This table and the two below it close the class.
        /// </summary>
        public static ReadOnlyDictionary<IPConfigState, string> IPConfigStateDescriptions =
            new ReadOnlyDictionary<IPConfigState, string>
            (new Dictionary<IPConfigState, string>() 
            {
                {IPConfigState.IPConfig_Static, "Static" },
                {IPConfigState.IPConfig_DHCP, "Assigned by DHCP" },
                {IPConfigState.IPConfig_DHCP_Pending, "Waiting for DHCP" }
            });
        
        
        // what all the various module codes mean
        public static ReadOnlyDictionary<UInt16, string> BridgeWayModelToDescription =
            new ReadOnlyDictionary<UInt16, string>
            (new Dictionary<UInt16, string>()
            {
                { BwModel_EnetToJ1939, "Ethernet-J1939" },
                { BwModel_ProfinetToJ1939, "PROFINET-J1939" },
                { BwModel_RtuToJ1939, "Modbus-J1939" },
                { BwModel_CCEnetToJ1939, "CC Ethernet-J1939" },
                { BwModel_CCProfinetToJ1939, "CC PROFINET-J1939" },

                { BwModel_EnetToDeviceNet, "Ethernet-DeviceNet" },
                { BwModel_ProfinetToDeviceNet, "PROFINET-DeviceNet" },
                { BwModel_RtuToDeviceNet, "Modbus-DeviceNet" },
                { BwModel_CCEnetToDeviceNet, "CC Ethernet-DeviceNet" },
                { BwModel_CCProfinetToDeviceNet, "CC PROFINET-DeviceNet" },

                { BwModel_BootloaderOnly, "Bootloader Only" }
            });

        
        // what all of the BridgeWay config type codes imported from SOFT 
        // circa Dec. 2015 mean
        public static ReadOnlyDictionary<int, string> BridgeWayImportToDescription =
            new ReadOnlyDictionary<int, string>
            (new Dictionary<int, string>()
            {
                {BwConfigType_DeviceNetMaster, "DeviceNet Master" },
                {BwConfigType_DeviceNetSlave, "DeviceNet Slave" },
                {BwConfigType_ControlNetMaster, "ControlNet Master" },
                {BwConfigType_ControlNetSlave, "ControlNet Slave" },
                {BwConfigType_EtherNetIPMaster, "EtherNet/IP Master" },
                {BwConfigType_EtherNetIPSlave, "EtherNet/IP Slave" },
                {BwConfigType_ModbusMaster, "Modbus RTU Master" },
                {BwConfigType_ModbusSlave, "Modbus RTU Slave" },
                {BwConfigType_J1939, "J1939" },
                {BwConfigType_J1708, "J1708" },
                {BwConfigType_ProfibusSlave, "Profibus Slave" },
                {BwConfigType_ModbusSlaveEnh, "Modbus RTU Enhanced Slave" }
            }); 
                
    }
}
