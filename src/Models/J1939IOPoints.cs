using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using SelraNia.Mvvm;
using SelraNia.Resources;

namespace SelraNia.Models
{
    /// <summary>
    /// J1939 point set and other stuff.
    /// </summary>
    [Serializable]
    public class J1939IOPoints : ObservableObject
    {
        #region -- Private data --
        private readonly string dtcWarningText = @"A DTC PGN or table with a target address of 255 can be updated from multiple sources.";
        private readonly string mixedTargetWarning_255 = @"The same PGN is configured with target address of 255";
        private readonly string mixedTargetWarning_spec = @"The same PGN is configured with a specific target address";
        private readonly string outOfBoundsTextFormat = @"Extends past the end of the table. Table length is {0} bytes ({1} bits).";
        private readonly string overlapsTextFormat = @"Overlaps another point in the table: {0}.";

        private ObservableCollection<J1939IOPoint> _points = new ObservableCollection<J1939IOPoint>();
        /// <summary>
        /// Counts the non-reserved points for each PGN and target address pair. Add and Remove must
        /// keep it in step with Points, because the PGN limit check reads it.
        /// </summary>
        private Dictionary<PgnAddressPair, int> _pgnTargetAddressPairs = new Dictionary<PgnAddressPair, int>();
        #endregion

        #region -- Backing fields --
        ushort _tableBytes;
        int _registerBits;
        int _registerBeginning;
        #endregion

        #region -- Public constants --
        /// <summary>
        /// Registers are 8 bits long
        /// </summary>
        public const int Register8bit = 8;
        /// <summary>
        /// Registers are 16 bits long
        /// </summary>
        public const int Register16bit = 16;
        /// <summary>
        /// Registers are 32 bits long
        /// </summary>
        public const int Register32bit = 32;
        #endregion

        /// <summary>
        /// This is used for keeping track of old point ID numbers
        /// </summary>
        [XmlIgnore]
        public string ID { get; set; }

        [XmlIgnore]
        public ushort TableSize
        {
            get { return _tableBytes; }
            set
            {
                Set(ref _tableBytes, value, (oldVal, newVal) =>
                {
                    TestPointStatus(); 
                });
            }
        }

        [XmlIgnore]
        public bool RegistersOnly { get; set; }

        [XmlIgnore]
        [DependsOn(@"Points")]
        public int Entries 
        { 
            get
            {
                // Counts the non-reserved points only.
                return _points.Where(x => !x.IsReserved).Select(x => x.IsReserved).ToArray().Count();
            }
        }

        [XmlIgnore]
        [DependsOn(@"Points")]
        public int PgnTargetAddressCount
        {
            // This is the number of distinct PGN and target address pairs, not the number of
            // points.
            get { return _pgnTargetAddressPairs.Count(); }
        }

        [XmlIgnore]
        public int RegisterSize
        {
            get { return _registerBits; }
            set
            {
                Set(ref _registerBits, value, (oldVal, newVal) =>
                {
                    UpdateRegisterBitAddresses();
                });
            }
        }

        [XmlIgnore]
        public int BeginningRegister
        {
            get { return _registerBeginning; }
            set
            {
                Set(ref _registerBeginning, value, (oldVal, neVal) =>
                {
                    UpdateRegisterBitAddresses();
                });
            }
        }

        public ObservableCollection<J1939IOPoint> Points
        {
            get { return _points; }
            set { Set(ref _points, value); }
        }

        public Registers FreeRegisters(J1939IOPoint existingPoint = null)
        {
            SortedSet<int> allBits = null;

            // In register mode only register-start bits are candidates. Otherwise every bit of the
            // table is a candidate.
            if(RegistersOnly)
            {
                // RegisterSize must be at least 8 here, or registerBytes is zero and the next line
                // divides by zero.
                int registerBytes = RegisterSize / 8;
                // Rounds up so a partial last register still counts. Example: TableSize 5 with
                // 16-bit registers gives 2 bytes each, so (5 + 2 - 1) / 2 = 3 registers, starting
                // at bits 0, 16 and 32.
                int registerCount = (TableSize + registerBytes - 1) / registerBytes;
                var allRegisterBits = Enumerable.Range(0, registerCount)
                                                .Select(n => n * RegisterSize);

                allBits = new SortedSet<int>(allRegisterBits);
            }
            else
            {
                allBits = new SortedSet<int>(Enumerable.Range(0, TableSize * 8));
            }

            // The edited point's own start bit is put back into the candidate set, so it can
            // appear as free even when it is not on a register boundary.
            if(existingPoint != null)
            {
                // Add this bit in and then we can find the register
                allBits.Add(existingPoint.TableOffset);
            }

            // Points are compared by reference, so the point being edited does not reserve its own
            // bits. Every bit a point covers is removed, so a register is offered only if its
            // first bit is unused.
            var usedBits = Points.Where(point => point != existingPoint)
                                 .SelectMany(point => Enumerable.Range(point.TableOffset, point.BitLength));
            var freeBits = allBits.Except(usedBits);
            var result = new Registers();

            foreach (int bit in freeBits)
            {
                result.Add(new Register { TableOffset = bit });
            }

            result.UpdateAll(BeginningRegister, RegisterSize);

            return result;
        }

        /// <summary>
        /// Add a new point to the set. A SPN does not need to be unique to a PGN.
        /// </summary>
        /// <param name="newPoint">A new input point</param>
        public void Add(J1939IOPoint newPoint)
        {
            Points.Add(newPoint);

            // Reserved points are not counted, so they never use up a PGN slot.
            if (!newPoint.IsReserved)
            {
                PgnAddressPair pgnTargetAddressPair = new PgnAddressPair { pgn = newPoint.Pgn, targetAddress = newPoint.TargetAddress };

                if (_pgnTargetAddressPairs.ContainsKey(pgnTargetAddressPair))
                {
                    _pgnTargetAddressPairs[pgnTargetAddressPair] += 1;
                }
                else
                {
                    _pgnTargetAddressPairs.Add(pgnTargetAddressPair, 1);
                }
            }
        }

        /// <summary>
        /// Remove a point from the set
        /// </summary>
        /// <param name="doomedPoint">The point to remove</param>
        public void Remove(J1939IOPoint doomedPoint)
        {
            // The key is built from the point's current Pgn and TargetAddress. If these change
            // after Add, the lookup misses and Remove throws.
            var pgnTargetAddressPair = new PgnAddressPair { pgn = doomedPoint.Pgn, targetAddress = doomedPoint.TargetAddress };

            Points.Remove(doomedPoint);

            if (!doomedPoint.IsReserved)
            {
                int pairCount = 0;

                if (_pgnTargetAddressPairs.TryGetValue(pgnTargetAddressPair, out pairCount))
                {
                    if (pairCount > 1)
                    {
                        _pgnTargetAddressPairs[pgnTargetAddressPair] -= 1;
                    }
                    else
                    {
                        _pgnTargetAddressPairs.Remove(pgnTargetAddressPair);
                    }
                }
                else
                {
                    // A non-reserved point whose pair was never counted means the counts are out
                    // of step with Points.
                    throw new Exception(String.Format(@"{0}.Remove", GetType().Name));
                }
            }
        }

        /// <summary>
        /// Counts the PGN and target address pairs again from the points, after a point was edited
        /// in place, so the PGN count and Remove follow its new values.
        /// </summary>
        public void RecountPgnTargetAddressPairs()
        {
            _pgnTargetAddressPairs = Points.Where(p => !p.IsReserved)
                .GroupBy(p => new PgnAddressPair { pgn = p.Pgn, targetAddress = p.TargetAddress })
                .ToDictionary(g => g.Key, g => g.Count());
        }

        public void Clear()
        {
            Points.Clear();
            _pgnTargetAddressPairs.Clear();
        }

        public void Clone(J1939IOPoints newValues)
        {
            // TableSize is set before the points are copied. Its change handler checks status
            // against whatever points are present at that moment, and the check is run again at
            // the end.
            TableSize = newValues.TableSize;
            Clear();
            foreach (J1939IOPoint point in newValues.Points)
            {
                // Each point is copied, so this set never shares point objects with the source.
                Add(new J1939IOPoint(point));
            }
            UpdateRegisterBitAddresses();
            TestPointStatus();
        }

        public void UpdateRegisterBitAddresses()
        {
            foreach(var point in Points)
            {
                point.UpdateRegisterBitAddress(BeginningRegister, RegisterSize);
            }
        }

        /// <summary>
        /// Tests all points in the set to see which are out of bounds and which might overlap each other.
        /// </summary>
        /// <returns>True if any tests fail</returns>
        public bool TestPointStatus()
        {
            bool result = false;
            int tableBits = 8 * TableSize;

            // All flags are reset first. The loop below marks both points of a conflicting pair,
            // so a point can be flagged by a later point's check.
            foreach (var point in Points)
            {
                point.StatusText = point.DefaultStatusText;
                point.WarningStatus = false;
                point.Oooob = false;
            }

            foreach (var tPoint in Points)
            {
                //------------------------------------------------------
                //  check the warning condition where a DTC could get updated from more than one 
                //  source even though they have the same PGN.
                //
                //  Also a fix for a mixed target address configuration.
                //
                if ((tPoint.IoType == J1939IOPoint.J1939IO_Type.Input) ||
                    (tPoint.IoType == J1939IOPoint.J1939IO_Type.InputDM1) ||
                    (tPoint.IoType == J1939IOPoint.J1939IO_Type.InputDM2))
                {
                    // With target address 255, a point with one of these two PGNs gets the DTC
                    // warning instead of the mixed-target check.
                    if (((tPoint.Pgn == Constants.Pgn_DM1) || (tPoint.Pgn == Constants.Pgn_DM2)) && (tPoint.TargetAddress == 255))
                    {
                        tPoint.StatusText = dtcWarningText;
                        tPoint.WarningStatus = true;
                    }
                    else if (tPoint.TargetAddress == 255)
                    {
                        foreach (var oPoint in Points)
                        {
                            // Only a point at address 255 starts this check. It warns both itself
                            // and every other point that has the same PGN and a specific address.
                            var sameP = (tPoint != oPoint) && (oPoint.Pgn == tPoint.Pgn) && (oPoint.TargetAddress != 255);

                            if (sameP)
                            {
                                tPoint.StatusText = mixedTargetWarning_spec;
                                tPoint.WarningStatus = true;
                                oPoint.StatusText = mixedTargetWarning_255;
                                oPoint.WarningStatus = true;
                            }
                        }
                    }
                }
                //------------------------------------------------------

                if (!tPoint.Oooob)
                {
                    // The last bit used is offset + length - 1. Example: a 2-byte table has 16
                    // bits, so offset 10 with length 8 ends at bit 17 and is out of bounds.
                    if (tPoint.TableOffset + tPoint.BitLength - 1 >= tableBits)
                    {
                        tPoint.StatusText = string.Format(outOfBoundsTextFormat, TableSize, tableBits);
                        tPoint.Oooob = true;
                        result = true;
                    }
                    else
                    {
                        foreach (var oPoint in Points)
                        {
                            // The loop stops at the first overlap, so only one conflicting point
                            // is named in the message.
                            if ((tPoint != oPoint) && tPoint.Overlaps(oPoint))
                            {
                                tPoint.StatusText = string.Format(overlapsTextFormat, oPoint.RegisterBitOffset);
                                tPoint.Oooob = true;
                                oPoint.StatusText = string.Format(overlapsTextFormat, tPoint.RegisterBitOffset);
                                oPoint.Oooob = true;
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Tests if newPoint starts or ends out-of-bounds or if it overlaps any other exiting point.
        /// The point's status text and out-of-bounds flag are updated accordingly.
        /// </summary>
        /// <param name="newPoint">A new or existing point to test</param>
        /// <param name="ignoreThisPoint">A point to ignore while testing. This point is always the existing point on edit.</param>
        /// <returns>True if newpoint overlaps or is out-of-bounds otherwise false.</returns>
        public bool IsOverlappedOrOutOfBounds(J1939IOPoint newPoint, J1939IOPoint ignoreThisPoint)
        {
            int tableBits = 8 * TableSize;

            if (newPoint.TableOffset + newPoint.BitLength - 1 >= tableBits)
            {
                newPoint.StatusText = string.Format(outOfBoundsTextFormat, TableSize, tableBits);
                newPoint.Oooob = false;			// so we can force a property change event and fire a constraint test in the UI
                newPoint.Oooob = true;
                return true;
            }

            foreach (var oPoint in Points)
            {
                if ((oPoint != ignoreThisPoint) && newPoint.Overlaps(oPoint))
                {
                    newPoint.StatusText = string.Format(overlapsTextFormat, oPoint.RegisterBitOffset);
                    newPoint.Oooob = false;			// so we can force a property change event and fire a constraint test in the UI
                    newPoint.Oooob = true;
                    return true;
                }
            }

            newPoint.StatusText = newPoint.DefaultStatusText;
            newPoint.Oooob = false;

            return false;
        }

        /// <summary>
        /// Sets PgnTargetAddressOverflow when adding or editing this point would need one more
        /// distinct pair than maxPgnCount allows.
        /// </summary>
        public void TestPgnCount(int maxPgnCount, J1939IOPoint newPoint, J1939IOPoint originalPoint)
        {
            bool overflow = true;
            PgnAddressPair pgnTargetAddressPair = new PgnAddressPair { pgn = newPoint.Pgn, targetAddress = newPoint.TargetAddress };

            if (PgnTargetAddressCount < maxPgnCount)
            {
                // There are enough PGNs to add one more
                overflow = false;
            }
            else if (_pgnTargetAddressPairs.ContainsKey(pgnTargetAddressPair))
            {
                // The PGN is already in the collection
                overflow = false;
            }
            else if (originalPoint != null)
            {
                PgnAddressPair originalPgnTargetAddressPair = new PgnAddressPair { pgn = originalPoint.Pgn, targetAddress = originalPoint.TargetAddress };

                // It's an edit
                if (_pgnTargetAddressPairs.ContainsKey(originalPgnTargetAddressPair) && _pgnTargetAddressPairs[originalPgnTargetAddressPair] == 1)
                {
                    // The N pgn is in the last spot and the original point's PGN is alone in it's bucket
                    overflow = false;
                }
            }

            newPoint.PgnTargetAddressOverflow = overflow;
        }
    }
}
