/*
 * Extends Alert with a data list of AssItemData that starts empty.
 */
using System.Collections.Generic;
using UMKBRequests;
using AUpload.Upload.Mongo.Models;
using Newtonsoft.Json;

namespace AUpload.Global.Models
{
    public class Response : Alert

    {
        public List<AssItemData> data { get; set; } = new List<AssItemData>();
    }
}
