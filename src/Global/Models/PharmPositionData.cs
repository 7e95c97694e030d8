/*
 * Adds descriptive drug and manufacturer fields to ItemData and tightens the required-data check
 * for items that have no PackId.
 */
using System.Dynamic;
using System.Xml.Serialization;

using ECPLib.Common.Drugs.Models;

using MongoDB.Bson.Serialization.Attributes;


namespace AUpload.Global.Models
{
    public class PharmPositionData : ItemData
    {
        [BsonElement("barcode")]
        public string Barcode { get; set; }

        [BsonElement("name")]
        public string Name { get; set; }

        [BsonElement("trade_name")]
        public string TradeName { get; set; }

        [BsonElement("mnn")]
        public string MNN { get; set; }

        [BsonElement("composition")]
        public string Composition { get; set; }

        [BsonElement("form_dosage")]
        public string FormDosage { get; set; }

        [BsonElement("dosage")]
        public string Dosage { get; set; }

        /// <summary>
        /// These three have no BsonElement attribute, so they are stored under their property
        /// names.
        /// </summary>
        public uint? dosage_value { get; set; }
        public uint? dosage_id { get; set; }
        public FDosageCustom dosage_custom { get; set; }

        [BsonElement("form_id")]
        public string form { get; set; }

        [BsonElement("method_id")]
        public string method { get; set; }

        [BsonElement("pack")]
        public Pack pack_ecp { get; set; }

        [BsonElement("pack_s")]
        public string Pack { get; set; }

        [BsonElement("manufacturer_country")]
        public string ManufacturerCountry { get; set; }

        [BsonElement("manufacturer")]
        public string Manufacturer { get; set; }

        [BsonElement("country")]
        public string Country { get; set; }

        public override bool IsRequiredDataExists()
        {
            if (!base.IsRequiredDataExists())
                return false;
            // These extra checks apply only when PackId is null. An empty string does not trigger
            // them.
            if (PackId == null)
            {
                // Passes if Name is set. Otherwise TradeName must be set along with one of these:
                // Composition; FormDosage and Pack; or form, Dosage and Pack.
                if ((string.IsNullOrEmpty(TradeName) ||
                    (string.IsNullOrEmpty(Composition) && (string.IsNullOrEmpty(FormDosage) || string.IsNullOrEmpty(Pack)) &&
                    (string.IsNullOrEmpty(form) || string.IsNullOrEmpty(Dosage) || string.IsNullOrEmpty(Pack)))) &&
                    string.IsNullOrEmpty(Name)) return false;
                // The maker needs either ManufacturerCountry, or both Manufacturer and Country.
                if (string.IsNullOrEmpty(ManufacturerCountry) && (string.IsNullOrEmpty(Manufacturer) || string.IsNullOrEmpty(Country))) return false;
            }
            return true;
        }
    }
}
