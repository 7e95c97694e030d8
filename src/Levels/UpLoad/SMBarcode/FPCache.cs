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

        public static async void FillFPCache()
        {

            FpCache = Drug.GetFpGtin(Configuration.UMKB_MYSQL_CONNECTION_STRING);
            foreach (var i in FpCache)
            {
                if (!BarcodeCache.ContainsKey(i.Value.Barcode)) BarcodeCache.Add(i.Value.Barcode, i.Key);
                if ( !NameCache.ContainsKey(i.Value.name)) NameCache.Add(i.Value.name, i.Key);
            }
        }
    }
}
