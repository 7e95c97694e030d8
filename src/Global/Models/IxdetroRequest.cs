/*
 * Request shape with two key strings and a list of ulong identifiers, all initially null.
 */
using System.Collections.Generic;
using UMKBRequests;
using UMKBRequests.Models;
using UMKBRequests.Models.API.Codes;

namespace AUpload.Global.Models
{
    public class IxdetroRequest
    {
        public string authkey { get; set; }
        public string key { get; set; }
        public List<ulong> tn { get; set; }
    }
}
