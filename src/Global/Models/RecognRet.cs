using System.Collections.Generic;
using UMKBRequests;
using UMKBRequests.Models;
using UMKBRequests.Models.API.Codes;

namespace AUpload.Global.Models
{
    public class IxdetroAnswer
    {
        Alert alert { get; set; }
        Dictionary<ulong, Dictionary<ulong, ulong>> counts {get; set;}
        Dictionary<ulong, string> names { get; set; }
    }
}
