/*
 * An assortment item query carrying skip and limit counts, both defaulting to zero.
 */
using AUpload.Global.Models;

namespace AUpload.Upload.Mongo.Models
{
    public class GetAss : AssortmentItemData
    {
        public int SetSkip { get; set; } = 0;
        public int SetLimit { get; set; } = 0;
    }
}
