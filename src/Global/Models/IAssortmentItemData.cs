/*
 * Declares, in the Global.Models namespace, a flat contract listing every field an assortment item
 * carries (pharmacy link, catalog ids, stock, prices, registration data and drug description),
 * plus a smaller internal position contract. Both share their simple names with interfaces in
 * AUpload.Interfaces, and inside this namespace these declarations take precedence over that
 * using.
 */
using System.Runtime.Serialization;
using AUpload.Global.Models;
using MongoDB.Bson.Serialization.Attributes;
using Newtonsoft.Json;
using AUpload.Interfaces;

namespace AUpload.Global.Models
{
    public interface IAssortmentItemData
    {
        /// <summary>
        /// CheckRights compares this with the caller's allowed ids, and MongoRemove uses its text
        /// as a collection name.
        /// </summary>
        uint? PharmId { get; set; }
        string PharmLogin { get; set; }
        /// <summary>
        /// PackId, TnId and DVId receive values that PrepareData first passes through
        /// Config.Crypto.Encrypt.
        /// </summary>
        string PackId { get; set; }
        string TnId { get; set; }
        string DVId { get; set; }
        string PharmPackId { get; set; }
        string Location { get; set; }
        /// <summary>
        /// A string here, while the AUpload.Interfaces contract of the same name types
        /// LocationHistory as uint?.
        /// </summary>
        string LocationHistory { get; set; }
        string ActiveSubstance { get; set; }
        bool? Authinticity { get; set; }
        /// <summary>
        /// Date fields in this contract are nullable doubles rather than DateTime.
        /// </summary>
        double? BestBefore { get; set; }
        string Comment { get; set; }
        string ConsignmentNumber { get; set; }
        double? DeliveryDate { get; set; }
        float? Discount { get; set; }
        long? FullQuantity { get; set; }
        string GTIN { get; set; }
        uint? IdBuyer { get; set; }
        string PharmacoTherapeuticGroup { get; set; }
        bool? Probability_aquire { get; set; }
        bool? Probability_seller { get; set; }
        string ProductionStages { get; set; }
        decimal? PurchasePrice { get; set; }
        long? Quantity { get; set; }
        long? QuantityFree { get; set; }
        double? RegistrationCancellationDate { get; set; }
        string RegistrationCertificate { get; set; }
        double? RegistrationDate { get; set; }
        double? RegistrationEndDate { get; set; }
        string RegistrationOwner { get; set; }
        int? RelocationStatus { get; set; }
        int? ScansCount { get; set; }
        float? SellingPrice { get; set; }
        string SellingPriceType { get; set; }
        string Serial { get; set; }
        string Type { get; set; }
        bool? Validated { get; set; }
        string Barcode { get; set; }
        string Name { get; set; }
        string TradeName { get; set; }
        string MNN { get; set; }
        string Composition { get; set; }
        string FormDosage { get; set; }
        string Dosage { get; set; }
        uint? dosage_value { get; set; }
        uint? dosage_id { get; set; }
        FDosageCustom dosage_custom { get; set; }
        string form { get; set; }
        string method { get; set; }
        /// <summary>
        /// Fully qualified because this file has no using for ECPLib.Common.Drugs.Models.
        /// </summary>
        ECPLib.Common.Drugs.Models.Pack pack_ecp { get; set; }
        string Pack { get; set; }
        string ManufacturerCountry { get; set; }
        string Manufacturer { get; set; }
        string Country { get; set; }
    }
    /// <summary>
    /// Internal, so only this assembly can use it. MNN carries no attribute, Name is marked
    /// BsonElement rather than DataMember, and the form property is spelled Form here, not form.
    /// </summary>
    internal interface IPharmPositionData
    {
        [DataMember]
        string Barcode { get; set; }
        [BsonElement]
        string Name { get; set; }
        [DataMember]
        string TradeName { get; set; }
        string MNN { get; set; }
        [DataMember]
        string Composition { get; set; }
        [DataMember]
        string FormDosage { get; set; }
        [DataMember]
        string Form { get; set; }
        [DataMember]
        string Pack { get; set; }
        [DataMember]
        string Dosage { get; set; }
        [DataMember]
        string ManufacturerCountry { get; set; }
        [DataMember]
        string Manufacturer { get; set; }
        [DataMember]
        string Country { get; set; }
    }
}
