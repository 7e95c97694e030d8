/*
 * Holds an alert, a two-level map of ulong keys to ulong counts, and ulong-keyed names.
 */
using System.Collections.Generic;
using UMKBRequests;
using UMKBRequests.Models;
using UMKBRequests.Models.API.Codes;

namespace AUpload.Global.Models
{
    public class IxdetroAnswer
    {
        public Alert alert { get; set; }
        public Dictionary<ulong, Dictionary<ulong, ulong>> counts {get; set;}
        public Dictionary<ulong, string> names { get; set; }
    }
}
