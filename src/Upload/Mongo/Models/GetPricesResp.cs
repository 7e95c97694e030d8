/*
 * A price response type that declares no members, so it holds no data of its own.
 */
namespace AUpload.Upload.Mongo.Models
{
    public class GetPricesResp
    {
    }
}
