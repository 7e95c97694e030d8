/*
 * The Mongo form of an assortment item: it adds an ObjectId _id held as a string and exposes
 * PackId again under the BSON name pack_id2, both reading and writing the same value.
 */
using AUpload.Global.Models;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace AUpload.Upload.Mongo.Models
{
    public class AssItemData : AssortmentItemData
    {
        [BsonRepresentation(MongoDB.Bson.BsonType.ObjectId)]
        public string _id { get; set; }
        [BsonElement("pack_id2")]
        public string PackID2
        {
            get
            {
                return PackId;
            }
            set
            {
                PackId = value;
            }
        }
    }
}
