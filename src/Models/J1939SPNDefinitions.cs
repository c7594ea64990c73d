using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace SelraNia.Models
{
    /// <summary>
    /// One SPN of the J1939 catalogue: where it sits in its PGN, in bits.
    /// </summary>
    public class J1939SPNDefinition
    {
        public int PGN { get; set; }
        public string PGNLabel { get; set; }
        public string PGNAcronym { get; set; }
        public int SPN { get; set; }
        public string SPNName { get; set; }
        public int PgnOffset { get; set; }
        public int SPNBitLength { get; set; }
        public int DefaultPriority { get; set; }
    }

    /// <summary>
    /// The PGN/SPN catalogue listed by the add/edit point dialogs, loaded once from the CSV
    /// shipped in Resources (a header line, then PGN,PGNLabel,PGNAcronym,SPN,SPNName,PgnOffset,
    /// SPNBitLength,DefaultPriority).
    /// </summary>
    public class J1939SPNDefinitions
    {
        private static readonly Lazy<J1939SPNDefinitions> _instance = new Lazy<J1939SPNDefinitions>(() =>
            new J1939SPNDefinitions(AppDomain.CurrentDomain.BaseDirectory + "/Resources/J1939SPNDefinitions.csv"));

        public static J1939SPNDefinitions Instance { get { return _instance.Value; } }

        public ObservableCollection<J1939SPNDefinition> Definitions { get; }

        public J1939SPNDefinitions(string path)
        {
            Definitions = new ObservableCollection<J1939SPNDefinition>(File.ReadLines(path).Skip(1)
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(','))
                .Select(f => new J1939SPNDefinition
                {
                    PGN = int.Parse(f[0]),
                    PGNLabel = f[1],
                    PGNAcronym = f[2],
                    SPN = int.Parse(f[3]),
                    SPNName = f[4],
                    PgnOffset = int.Parse(f[5]),
                    SPNBitLength = int.Parse(f[6]),
                    DefaultPriority = int.Parse(f[7])
                }));
        }
    }
}
