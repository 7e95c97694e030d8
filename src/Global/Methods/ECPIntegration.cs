/*
 * Counts stock for the requested trade-name ids. For each id it looks up items by encrypted TnId
 * and sums Quantity per PharmId, keeping the last TradeName seen. Every request is also added to
 * FPCache.ReqCache before any lookup.
 */
using AUpload.Global.Models;
using AUpload.Global.Methods;
using System.Collections.Generic;
using UMKBRequests.Models.API.Semantic;
using SMBarcode.Methods;
using UsefullStuff;
using ECPLib.Common.Drugs.Models;
using AUpload.Upload.Mongo.Methods;
using AUpload.Upload.Mongo.Models;
using AUpload.Global.Consts;
using SMBarcode;

namespace AUpload.Global.Methods
{
    public static class ECPIntegration
    {
        public static IxdetroAnswer Get(IxdetroRequest data)
        {
            IxdetroAnswer ixdetro = new IxdetroAnswer { alert = new UMKBRequests.Alert { code = "200", title = "success", level = "success" },
                counts = new Dictionary<ulong, Dictionary<ulong, ulong>>(), names = new Dictionary<ulong, string>() };
            FPCache.ReqCache.Add(data);
            foreach(ulong j in data.tn)
            {
                GetAss S = new GetAss();
                S.TnId = Config.Crypto.Encrypt(j.ToString());
                var ass = Ass_get.CheckTn(S);
                // A null lookup result is treated as empty, so that tn gets no counts or names
                // entry.
                foreach (var a in ass ?? new List<AssItemData>())
                {
                    if (!ixdetro.counts.ContainsKey(j)) ixdetro.counts[j] = new Dictionary<ulong, ulong>();
                    // A null PharmId is counted under 0 and a null Quantity adds 0. For example,
                    // two items with PharmId 5 and quantities 3 and 4 give counts[j][5] = 7.
                    ixdetro.counts[j][a.PharmId ?? 0] = (ixdetro.counts[j].TryGetValue(a.PharmId ?? 0, out var q) ? q : 0) + (ulong)(a.Quantity ?? 0);
                    ixdetro.names[j] = a.TradeName;
                }
            }
            return ixdetro;
        }
    }
}
