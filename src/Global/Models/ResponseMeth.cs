/*
 * Maps nullable uint ids to int values per name. FP_id_probab is a public field, already
 * initialized.
 */
using System;
using System.Collections.Generic;
using UMKBRequests;


namespace AUpload.Global.Models
{
    public class ResponseMeth
    {
        public String fp_name { get; set; }
        public Dictionary<uint?, int> FP_id_probab = new Dictionary<uint?, int>();
    }
    public class ResponseMethL
    {
        public List<ResponseMeth> responses { get; set; } = new List<ResponseMeth>();
    }
}
