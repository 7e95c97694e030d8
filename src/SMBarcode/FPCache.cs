/*
 * Builds process-wide static lookup tables of drug products keyed by a uint id, loaded through a
 * MySQL connection string. FillFPCache replaces the main table, then derives barcode and name
 * indexes, manufacturer and country sets, and dosage maps from it; the derived tables are only
 * added to, never cleared.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using UMKBUtils;

namespace SMBarcode
{
    public static class FPCache
    {
        public static Dictionary<uint, SimpleFP> FpCache = new Dictionary<uint, SimpleFP>();
        public static Dictionary<string, uint> BarcodeCache = new Dictionary<string, uint>();
        public static Dictionary<string, uint> NameCache = new Dictionary<string, uint>();
        public static HashSet<string> ManufNameCache = new HashSet<string>();
        public static HashSet<string> ManufCountryCache = new HashSet<string>();
        public static Dictionary<uint, uint> DosageIds = new Dictionary<uint, uint>();
        public static Dictionary<uint, double> DosageValues = new Dictionary<uint, double>();

        public static async void FillFPCache()
        {

            FpCache = Drug.GetFpGtin(Configuration.UMKB_MYSQL_CONNECTION_STRING);
            foreach (var i in FpCache)
            {
                // When several products share a barcode or name, the first one met while
                // enumerating keeps the index entry.
                if (!BarcodeCache.ContainsKey(i.Value.Barcode)) BarcodeCache.Add(i.Value.Barcode, i.Key);
                if ( !NameCache.ContainsKey(i.Value.name)) NameCache.Add(i.Value.name, i.Key);
                if (!string.IsNullOrEmpty(i.Value.manufacturer)) ManufNameCache.Add(i.Value.manufacturer);
                if (!string.IsNullOrEmpty(i.Value.country)) ManufCountryCache.Add(i.Value.country);
                // Products with no dosage id or value get no entry, so callers must check the key
                // before reading.
                if (i.Value.dosage_id.HasValue) DosageIds[i.Key] = i.Value.dosage_id.Value;
                if (i.Value.dosage_value.HasValue) DosageValues[i.Key] = i.Value.dosage_value.Value;
            }
        }
    }
}
