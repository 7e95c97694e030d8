using AUpload.Global.Models;
using AUpload.Global.Methods;
using SMReceipt.Classes;
using System.Collections.Generic;
using UsefullStuff.Text;
using UMKBRequests.Models.API.Semantic;
using static SMBarcode.Methods;
using UsefullStuff;
using ECPLib.Common.Drugs.Models.Fp;
using ECPLib.Common.Core.Consts;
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
            IxdetroAnswer ixdetro = new IxdetroAnswer();
            FPCache.ReqCache.Add(data);
            List<AssortmentItemData> lid = new List<AssortmentItemData>();
            foreach(ulong j in data.tn)
            {
                AssortmentItemData S = new AssortmentItemData();
                S.TnId = j.ToString();
                lid.Add(S);
                var ass = Ass_get.Check(S);
            }
            return ixdetro;
        }
    }
}
