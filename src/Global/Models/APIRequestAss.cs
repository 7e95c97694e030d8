/*
 * Carries an item list together with key and authkey strings.
 */
using System.Collections.Generic;

namespace AUpload.Global.Models
{
    public class APIRequestAss
    {
        public List<AssortmentItemData> Lass { get; set; }

        public string key { get; set; }

        public string authkey { get; set; }

    }
}
