using System.Linq;
using SelraNia.Models;
using SelraNia.ViewModels;
using Xunit;
using Type = SelraNia.Models.J1939IOPoint.J1939IO_Type;

namespace SelraNia.Tests
{
    /// <summary>
    /// J21-J25: the model rules the J1939 point editors and the device-NAME dialog rest on, and the
    /// SPN catalogue they list (J1939ConfigVM itself builds views, so its model calls are made here).
    /// </summary>
    public class ConfigEditingTests
    {
        private static J1939IOPoint Point(int offset, int bits, int pgn = 61444, int target = 255)
        {
            return new J1939IOPoint { IoType = Type.Input, TableOffset = offset, BitLength = bits, Pgn = pgn, TargetAddress = target };
        }

        private static J1939IOPoints Table(ushort bytes, params J1939IOPoint[] points)
        {
            var table = new J1939IOPoints { TableSize = bytes, RegisterSize = 8 };
            foreach (var point in points)
                table.Add(point);
            table.UpdateRegisterBitAddresses();
            return table;
        }

        [Fact]
        public void AddingACataloguePointOnAFreeRegisterOfTheEthernetTable()
        {
            var j1939 = new J1939_EnetJ1939();
            j1939.Defaults();
            var inputs = j1939.Inputs;
            var register = inputs.FreeRegisters().First();
            var speed = J1939SPNDefinitions.Instance.Definitions.Single(d => d.SPN == 190);

            // As AddPoint and the add dialog do: register, catalogue row, then ValidatePoints.
            var point = new J1939IOPoint { IoType = Type.Input, TableOffset = register.TableOffset, RegisterBitOffset = register.RegisterBitOffset };
            point.Pgn = speed.PGN;
            point.PgnOffset = speed.PgnOffset;
            point.BitLength = speed.SPNBitLength;
            point.Priority = speed.DefaultPriority;
            inputs.TestPgnCount(120, point, null);
            Assert.False(inputs.IsOverlappedOrOutOfBounds(point, null));
            Assert.True(point.IsValid);
            inputs.Add(point);

            // The reserved 32-bit status register at 0 comes first and is not counted.
            Assert.Equal((32, "4.0"), (register.TableOffset, register.RegisterBitOffset));
            Assert.Equal((61444, 24, 16, 3), (point.Pgn, point.PgnOffset, point.BitLength, point.Priority));
            Assert.False(inputs.TestPointStatus());
            Assert.Equal((1, 1), (inputs.Entries, inputs.PgnTargetAddressCount));
            Assert.Equal(48, inputs.FreeRegisters().First().TableOffset);
        }

        [Fact]
        public void FreeRegistersOfferOnlyUnusedStartsAndGiveTheEditedPointItsOwnBack()
        {
            var j1939 = new J1939_EnetJ1939();
            j1939.Defaults();
            var inputs = j1939.Inputs;
            var point = Point(40, 16);
            inputs.Add(point);

            // Registers only (8-bit): a register is offered when its first bit is unused.
            var free = inputs.FreeRegisters();
            Assert.Equal(500 - 4 - 2, free.Count);
            Assert.Equal(new[] { 32, 56 }, free.Take(2).Select(r => r.TableOffset));

            // On edit the point's bits are free, and its start is offered off a register boundary.
            point.TableOffset = 43;
            Assert.Equal(new[] { 32, 40, 43, 48, 56 }, inputs.FreeRegisters(point).Take(5).Select(r => r.TableOffset));

            // Bit mode: every unused bit, named in the interface's registers (16-bit from 300001).
            inputs.RegistersOnly = false;
            inputs.RegisterSize = 16;
            inputs.BeginningRegister = 300001;
            free = inputs.FreeRegisters();
            Assert.Equal(500 * 8 - 32 - 16, free.Count);
            Assert.Equal(new[] { "300003.0", "300003.10", "300004.11" }, new[] { free[0], free[10], free[11] }.Select(r => r.RegisterBitOffset));
        }

        [Fact]
        public void TableStatusFlagsOverlapsAndPointsPastTheEndButOnlyWarnsOfMixedTargets()
        {
            var a = Point(0, 8);
            var b = Point(8, 8, target: 0);
            var table = Table(2, a, b);

            // The same PGN both at 255 and at a specific address: a warning, not an error.
            Assert.False(table.TestPointStatus());
            Assert.Equal("The same PGN is configured with a specific target address", a.StatusText);
            Assert.Equal("The same PGN is configured with target address of 255", b.StatusText);
            Assert.True(a.WarningStatus && a.IsValid && b.IsValid);

            // Ranges are inclusive: one shared bit overlaps, and each point names the other.
            b.TableOffset = 7;
            table.UpdateRegisterBitAddresses();
            Assert.True(table.TestPointStatus());
            Assert.Equal("Overlaps another point in the table: 0.7.", a.StatusText);
            Assert.Equal("Overlaps another point in the table: 0.0.", b.StatusText);
            Assert.False(a.IsValid);
            Assert.Contains(a.StatusText, a.Error);

            // Shrinking the table tests again at once: b now ends past bit 7, a is clear.
            b.TableOffset = 8;
            table.TableSize = 1;
            Assert.Equal("Extends past the end of the table. Table length is 1 bytes (8 bits).", b.StatusText);
            Assert.Equal((false, true), (b.IsValid, a.IsValid));
        }

        [Fact]
        public void APointUnderEditIsTestedWithoutItsOriginal()
        {
            var existing = Point(0, 16);
            var table = Table(4, existing);

            var added = Point(8, 8);
            Assert.True(table.IsOverlappedOrOutOfBounds(added, null));
            Assert.Equal("Overlaps another point in the table: 0.0.", added.StatusText);
            Assert.False(added.IsValid);
            added.TableOffset = 16;
            Assert.False(table.IsOverlappedOrOutOfBounds(added, null));
            Assert.True(added.IsValid);

            var copy = new J1939IOPoint(existing) { BitLength = 32 };
            Assert.False(table.IsOverlappedOrOutOfBounds(copy, existing));
            copy.BitLength = 33;
            Assert.True(table.IsOverlappedOrOutOfBounds(copy, existing));
            Assert.Contains("Extends past the end of the table. Table length is 4 bytes (32 bits).", copy.Error);
        }

        [Fact]
        public void PgnBudgetCountsDistinctPgnAndTargetAddressPairs()
        {
            var reserved = new J1939IOPoint { IoType = Type.InputReserved, Pgn = -1, TargetAddress = -1, BitLength = 32 };
            var a = Point(32, 8);
            var b = Point(48, 8, 65262, 0);
            var table = Table(16, reserved, a, Point(40, 8), b);
            Assert.Equal((3, 2), (table.Entries, table.PgnTargetAddressCount));

            // With a budget of 2 a known pair fits; the same PGN at another address does not.
            var point = Point(56, 8);
            table.TestPgnCount(2, point, null);
            Assert.False(point.PgnTargetAddressOverflow);
            point.TargetAddress = 1;
            table.TestPgnCount(2, point, null);
            Assert.False(point.IsValid);
            Assert.Equal("Too many unique Pgn/Target Address pairs.", point.Error);

            // An edit may move the only point of a pair to a new pair, not one of a shared pair.
            table.TestPgnCount(2, point, b);
            Assert.True(point.IsValid);
            table.TestPgnCount(2, point, a);
            Assert.True(point.PgnTargetAddressOverflow);

            // Removing the last point of a pair frees its place; a reserved point holds none.
            table.Remove(b);
            table.Remove(reserved);
            table.TestPgnCount(2, point, null);
            Assert.Equal((1, true), (table.PgnTargetAddressCount, point.IsValid));

            // A point edited in its grid cell is counted under its new pair, and can still be removed.
            a.TargetAddress = 7;
            table.RecountPgnTargetAddressPairs();
            Assert.Equal(2, table.PgnTargetAddressCount);
            table.Remove(a);
            Assert.Equal(1, table.PgnTargetAddressCount);
        }

        [Fact]
        public void AnOutOfRangeValueMakesThePointInvalidWithItsMessage()
        {
            var point = Point(0, 8);
            Assert.True(point.IsValid);

            point.Priority = 8;
            Assert.Equal("Priority is ranges from 0 to 7. A lower number is a higher priority.", point.Error);
            point.TargetAddress = 254;
            point.UpdateRateMs = 5;
            point.Pgn = 0x40000;
            point.TableOffset = 0x4000;
            point.PgnOffset = 0x10000; // the device holds it in 16 bits
            Assert.False(point.IsValid);
            Assert.Equal("Target Address must be 255 or between 0 to 253.", point["TargetAddress"]);
            Assert.Equal("Update Rate must be 0 or between 10 and 65535.", point["UpdateRateMs"]);
            Assert.Equal("PGN must be between 0 and 262143.", point["Pgn"]);
            Assert.Equal("TableOffset must be between 0 and 16383.", point["TableOffset"]);
            Assert.Equal("PgnOffset must be between 0 and 65535.", point["PgnOffset"]);
            Assert.Equal(6, point.Error.Split('\n').Length);

            point.Priority = 7;
            point.TargetAddress = 253;
            point.UpdateRateMs = 0;
            point.Pgn = 0x3FFFF;
            point.TableOffset = 0x3FFF;
            point.PgnOffset = 0xFFFF;
            Assert.True(point.IsValid);
            Assert.Equal("", point.Error);

            // A length under one bit is raised to one.
            point.BitLength = 0;
            Assert.Equal((1, true), (point.BitLength, point.IsValid));
        }

        [Fact]
        public void DeviceNameFieldsPackIntoAndOutOfTheNameAndClampToTheirMask()
        {
            var vm = new J1939EditDeviceNameVM { DeviceName = J1939.DefaultDeviceName }; // 0x80001C00FFE00001
            Assert.True(vm.ArbitraryAddressCapable);
            Assert.Equal(new uint[] { 0, 0, 0, 28, 0, 0, 2047, 1 }, new[] { vm.IndustryGroup, vm.VehicleSystemInstance,
                vm.VehicleSystem, vm.Function, vm.FunctionInstance, vm.EcuInstance, vm.ManufacturerCode, vm.IdentityNumber });

            vm = new J1939EditDeviceNameVM
            {
                ArbitraryAddressCapable = true, IndustryGroup = 2, VehicleSystemInstance = 3, VehicleSystem = 100,
                Function = 130, FunctionInstance = 5, EcuInstance = 6, ManufacturerCode = 1234, IdentityNumber = 0x12345
            };
            ulong name = 1UL << 63 | 2UL << 60 | 3UL << 56 | 100UL << 49 | 130UL << 40 | 5UL << 35 | 6UL << 32 | 1234UL << 21 | 0x12345;
            Assert.Equal(name, vm.DeviceName);

            // Too large a value is held at the field's maximum and leaves its neighbours alone.
            vm.FunctionInstance = 40;
            vm.IndustryGroup = 9;
            vm.IdentityNumber = uint.MaxValue;
            Assert.Equal(new uint[] { 31, 7, 0x1FFFFF }, new[] { vm.FunctionInstance, vm.IndustryGroup, vm.IdentityNumber });
            Assert.Equal(name | 31UL << 35 | 7UL << 60 | 0x1FFFFF, vm.DeviceName);
            vm.ArbitraryAddressCapable = false;
            Assert.Equal((name | 31UL << 35 | 7UL << 60 | 0x1FFFFF) & ~(1UL << 63), vm.DeviceName);
        }

        [Fact]
        public void EveryCatalogueRowMakesAValidPointInsideItsPgn()
        {
            var definitions = J1939SPNDefinitions.Instance.Definitions;
            var speed = definitions.Single(d => d.SPN == 190);
            Assert.Equal(("Electronic Engine Controller 1", "EEC1", "Engine Speed"), (speed.PGNLabel, speed.PGNAcronym, speed.SPNName));
            Assert.True(definitions.Count > 20);
            Assert.Equal(definitions.Count, definitions.Select(d => d.SPN).Distinct().Count());
            Assert.All(definitions, d =>
            {
                var point = new J1939IOPoint { Pgn = d.PGN, PgnOffset = d.PgnOffset, BitLength = d.SPNBitLength, Priority = d.DefaultPriority };
                Assert.True(point.IsValid && point.BitLength == d.SPNBitLength && d.PgnOffset + d.SPNBitLength <= 64, d.SPNName);
            });
        }
    }
}
