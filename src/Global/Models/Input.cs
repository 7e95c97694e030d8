/*
 * Carries items and the AvalIds list that is passed to rights checks.
 */
using System.Collections.Generic;

namespace AUpload.Global.Models
{
    public class Input
    {
        public List<AssortmentItemData> Lass { get; set; }

        public List<uint> AvalIds { get; set; }
    }
}
