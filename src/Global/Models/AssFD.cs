using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.Serialization.IdGenerators;
using System;

namespace AUpload.Global.Models
{
    /// <summary>
    /// Stored document: the element names below fix the field names in existing data, so changing
    /// one orphans already stored values.
    /// </summary>
    public class AssFD
    {
        /// <summary>
        /// StringObjectIdGenerator fills an empty _id with a new ObjectId string on insert.
        /// </summary>
        [BsonId(IdGenerator = typeof(StringObjectIdGenerator))]
        public string _id { get; set; }
        /// <summary>
        /// id аптеки
        /// </summary>
        [BsonElement("pharm_id")]
        public Nullable<UInt32> PharmId { get; set; }
        /// <summary>
        /// Pack ID
        /// </summary>
        [BsonIgnore]
        public string FPId { get => PackId; set => PackId = value; }
        /// <summary>
        /// Pack Id
        /// </summary>
        [BsonElement("fp_id")]
        public string PackId { get; set; }
        /// <summary>
        /// Torg Name Id
        /// </summary>
        [BsonElement("tn_id")]
        public string TnId { get; set; }
        /// <summary>
        /// Dosage Value Id
        /// </summary>
        [BsonElement("dv_id")]
        public string DVId { get; set; }
        /// <summary>
        /// ID препарата в файле аптеки
        /// </summary>
        [BsonElement("pharm_pack_id")]
        public string PharmPackId { get; set; }
        /// <summary>
        /// With no BsonElement, default mapping stores this under its own name, dosage_value, as it
        /// does dosage_id.
        /// </summary>
        public Nullable<UInt32> dosage_value { get; set;}
        
        public Nullable<UInt32> dosage_id { get; set; }
        /// <summary>
        /// form and method are stored as form_id and method_id, not under their property names.
        /// </summary>
        [BsonElement("form_id")]
        public string form { get; set; }
        [BsonElement("method_id")]
        public string method { get; set; }
        /// <summary>
        /// Цена препарата
        /// </summary>
        [BsonElement("price")]
        public Nullable<float> SellingPrice { get; set; }
        /// <summary>
        /// Количество препарата
        /// </summary>
        [BsonElement("qty")]
        public Nullable<Int64> Quantity { get; set; }
        /// <summary>
        /// Свободное количество препарата
        /// </summary>
        [BsonElement("qty_free")]
        public Nullable<Int64> QuantityFree { get; set; }
        /// <summary>
        /// Not persisted: Type, like FPId, is lost on a round trip through the database.
        /// </summary>
        [BsonIgnore]
        public string Type {
            get;
            set;
        }
    }
}
