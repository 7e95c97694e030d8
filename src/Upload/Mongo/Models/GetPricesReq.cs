/*
 * Price request fields: pharmacy id, price id and trade name, all strings.
 */
namespace AUpload.Upload.Mongo.Models
{
    public class GetPricesReq
    {
        public string PharmId { get; set; }
        public string price_id { get; set; }
        public string TradeName { get; set; }
    }
}
