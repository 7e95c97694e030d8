/*
 * Declares the stock, pricing and registration fields of an assortment item on top of the position
 * and id contracts in this namespace.
 */
namespace AUpload.Interfaces
{
    public interface IAssortmentItemData : IPharmPositionData, IItemData
    {
        /// <summary>
        /// Unlike the Global.Models version, this contract has no PharmId, Location or date fields;
        /// those appear in IAssForECP and IAssForIXDETRO.
        /// </summary>
        string ActiveSubstance { get; set; }
        bool? Authinticity { get; set; }
        string Comment { get; set; }
        string ConsignmentNumber { get; set; }
        float? Discount { get; set; }
        long? FullQuantity { get; set; }
        string GTIN { get; set; }
        uint? IdBuyer { get; set; }
        /// <summary>
        /// Typed uint? here but string in the Global.Models contract with the same name.
        /// </summary>
        uint? LocationHistory { get; set; }
        string PharmacoTherapeuticGroup { get; set; }
        bool? Probability_aquire { get; set; }
        bool? Probability_seller { get; set; }
        string ProductionStages { get; set; }
        decimal? PurchasePrice { get; set; }
        long? Quantity { get; set; }
        long? QuantityFree { get; set; }
        string RegistrationCertificate { get; set; }
        string RegistrationOwner { get; set; }
        int? RelocationStatus { get; set; }
        int? ScansCount { get; set; }
        float? SellingPrice { get; set; }
        string SellingPriceType { get; set; }
        string Serial { get; set; }
        string Type { get; set; }
        bool? Validated { get; set; }
    }
}
