using MongoDB.Bson.Serialization.Attributes;
using System;


namespace AUpload.Global.Models
{
    /// <summary>
    /// Stored assortment row. Dates are DateTime? here, and the element names are snake_case and
    /// must match existing documents.
    /// </summary>
    public class AssortmentItemData: PharmPositionData
    {
        /// <summary>
        /// Registration Certificate
        /// </summary>
        [BsonElement("registration_certificate")]
        public string RegistrationCertificate { get; set; }
        /// <summary>
        /// Registration Date
        /// </summary>
        [BsonElement("registration_date")]
        public Nullable<DateTime> RegistrationDate { get; set; }
        /// <summary>
        /// Registration end date
        /// </summary>
        [BsonElement("registration_end_date")]
        public Nullable<DateTime> RegistrationEndDate { get; set; }
        /// <summary>
        /// Registration cancellation date
        /// </summary>
        [BsonElement("registration_cancellation_date")]
        public Nullable<DateTime> RegistrationCancellationDate { get; set; }
        /// <summary>
        /// Registration Owner
        /// </summary>
        [BsonElement("registration_owner")]
        public string RegistrationOwner { get; set; }
        /// <summary>
        /// ActiveSubstance
        /// </summary>
        [BsonElement("active_substance")]
        public string ActiveSubstance { get; set; }
        /// <summary>
        /// ProductionStages
        /// </summary>
        [BsonElement("production_stages")]
        public string ProductionStages { get; set; }
        /// <summary>
        /// PharmacoTherapeuticGroup
        /// </summary>
        [BsonElement("pharmaco_therapeutic_group")]
        public string PharmacoTherapeuticGroup { get; set; }
        /// <summary>
        /// Consignment Number
        /// </summary>
        [BsonElement("consignment_number")]
        public string ConsignmentNumber { get; set; }
        /// <summary>
        /// Best Before
        /// </summary>
        [BsonElement("best_before")]
        public Nullable<DateTime> BestBefore { get; set; }
        /// <summary>
        /// Delivery Date
        /// </summary>
        [BsonElement("delivery_date")]
        public Nullable<DateTime> DeliveryDate { get; set; }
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
        /// Purchase_price
        /// </summary>
        [BsonElement("purchase_price")]
        public Nullable<decimal> PurchasePrice { get; set; }
        /// <summary>
        /// Цена препарата
        /// </summary>
        [BsonElement("price")]
        public Nullable<float> SellingPrice { get; set; }
        /// <summary>
        /// Скидка
        /// </summary>
        [BsonElement("discount")]
        public Nullable<float> Discount { get; set; }
        /// <summary>
        /// Комментарий
        /// </summary>
        [BsonElement("comment")]
        public string Comment { get; set; }
        /// <summary>
        /// Location ID
        /// </summary>
        [BsonElement("location")]
        public Nullable<uint> Location { get; set; }
        /// <summary>
        /// Locations hystory
        /// </summary>
        [BsonElement("location_history")]
        public Nullable<uint> LocationHistory { get; set; }
        /// <summary>
        /// Product type
        /// </summary>
        [BsonElement("type")]
        public string Type { get; set; }
        [BsonElement("serial")]
        public string Serial { get; set; }
        [BsonElement("gtin")]
        public string GTIN { get; set; }
        /// <summary>
        /// Specifies barcode check vality.
        /// </summary>
        [BsonElement("validated")]
        public Nullable<bool> Validated { get; set; }
        /// <summary>
        /// The element is spelled "authenticity" while the property is Authinticity; the stored
        /// name is what existing documents match.
        /// </summary>
        [BsonElement("authenticity")]
        public Nullable<bool> Authinticity { get; set; }
        [BsonElement("probability_seller")]
        public Nullable<bool> Probability_seller { get; set; }
        [BsonElement("probability_aquire")]
        public Nullable<bool> Probability_aquire { get; set; }
        [BsonElement("scans_count")]
        public Nullable<int> ScansCount { get; set; }
        [BsonElement("id_buyer")]
        public Nullable<uint> IdBuyer { get; set; }
        /// <summary>
        /// Int64, like Quantity and QuantityFree.
        /// </summary>
        [BsonElement("full_quantity")]
        public Nullable<Int64> FullQuantity { get; set; }
        [BsonElement("relocation_status")]
        public Nullable<int> RelocationStatus { get; set; }
        /// <summary>
        /// У SKOLа валюта бывает разная
        /// </summary>
        [BsonElement("selling_price_type")]
        public string SellingPriceType { get; set; } = "1";
    }
}
