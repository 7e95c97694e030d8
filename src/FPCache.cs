/*
 * Process-wide static caches of assortment items, requests and SimpleFP entries keyed by uint ids.
 * FillFPCache replaces FpCache completely with Drug.GetFpGtin's result, so Config.Setup must set
 * SQLConnStr first.
 */
using Microsoft.Extensions.Caching.Memory;
using SMBarcode;
using System.Collections.Generic;
using AUpload.Global.Models;

namespace AUpload
{
    public static class FPCache
    {
        public static Dictionary<AssortmentItemData, uint> SmallAssCache = new Dictionary<AssortmentItemData, uint>();
        public static Dictionary<uint, List<AssortmentItemData>> AssCache = new Dictionary<uint, List<AssortmentItemData>>();
        public static List<IxdetroRequest> ReqCache = new List<IxdetroRequest>();
        public static Dictionary<uint, SimpleFP> FpCache = new Dictionary<uint, SimpleFP>();
        public static void FillFPCache()
        {
            FpCache = Drug.GetFpGtin(Config.SQLConnStr);

        }
    }
}
