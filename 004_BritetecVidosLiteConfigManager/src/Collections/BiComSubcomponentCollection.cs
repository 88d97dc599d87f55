/*
 * The BiCom subcomponents of a
 * device (system controller, FPGA, VCA, ...), filled from the RCP+ value
 * CONF_BICOM_SUBCOMPONENTS_LIST (0x0AA50C30) or from the "gen4comp" lines of the device's config.js.
 *
 * Binary list (big-endian): records of 8 bytes, {u16 ID, u16 FamilyID, u32 Version}; a trailing
 * short record is ignored. ID is the subcomponent number (BiComSubComponentEn), Version packs
 * four bytes major.minor.build.patch (BiComDeviceProperties.GetVersionString).
 * config.js line: gen4comp... = "ID,FamilyID,Version,Name"; (numbers decimal or 0x-hex; quotes,
 * spaces and the trailing ';' are optional).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;

namespace Britetec.VidosLite.ConfigManager.Collections
{
    public class BiComSubcomponent
    {
        public int ID { get; }
        public int FamilyID { get; }
        public int Version { get; }
        public string IdString { get; }

        public BiComSubcomponent(int id, int familyID, int version, string idString)
        {
            ID = id;
            FamilyID = familyID;
            Version = version;
            IdString = string.IsNullOrEmpty(idString) ? ((BiComSubComponentEn)id).ToString() : idString;
        }
    }

    public class BiComSubcomponentCollection
    {
        private readonly List<BiComSubcomponent> m_subcomponents = new List<BiComSubcomponent>();

        public IEnumerable<BiComSubcomponent> Subcomponents => m_subcomponents;

        public BiComSubcomponentCollection() { }

        public BiComSubcomponentCollection(byte[] data)
        {
            if (data == null) return;
            for (int i = 0; i + 8 <= data.Length; i += 8)
            {
                int id = (data[i] << 8) | data[i + 1];
                int family = (data[i + 2] << 8) | data[i + 3];
                int version = (data[i + 4] << 24) | (data[i + 5] << 16) | (data[i + 6] << 8) | data[i + 7];
                m_subcomponents.Add(new BiComSubcomponent(id, family, version, null));
            }
        }

        /// <summary>Adds the subcomponent of one config.js "gen4comp" line; a line that does not parse is skipped.</summary>
        public void AddBiComSubcomponent(string line)
        {
            int eq = line?.IndexOf('=') ?? -1;
            if (eq < 0) return;
            string[] parts = line.Substring(eq + 1).Trim().TrimEnd(';').Trim().Trim('"', '\'').Split(',');
            if (parts.Length < 3) return;
            if (!TryParse(parts[0], out int id) || !TryParse(parts[1], out int family) || !TryParse(parts[2], out int version))
                return;
            m_subcomponents.Add(new BiComSubcomponent(id, family, version, parts.Length > 3 ? parts[3].Trim() : null));
        }

        private static bool TryParse(string s, out int value)
        {
            s = s.Trim();
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                bool ok = uint.TryParse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint u);
                value = (int)u;
                return ok;
            }
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public bool ContainsFamilyID(int familyID)
        {
            return GetComponent(familyID) != null;
        }

        /// <summary>true when one of the families is among the subcomponents</summary>
        public bool ContainsFamilyID_OR(int[] familyIDs)
        {
            return familyIDs.Any(ContainsFamilyID);
        }

        /// <summary>true when all the families are among the subcomponents</summary>
        public bool ContainsFamilyID_AND(int[] familyIDs)
        {
            return familyIDs.All(ContainsFamilyID);
        }

        public BiComSubcomponent GetComponent(int familyID)
        {
            return m_subcomponents.Find(c => c.FamilyID == familyID);
        }

        /// <summary>The VCA subcomponent (ID = BiComSubComponentEn.VCA), or null.</summary>
        public BiComSubcomponent GetVcaComponent()
        {
            return m_subcomponents.Find(c => c.ID == (int)BiComSubComponentEn.VCA);
        }
    }
}
