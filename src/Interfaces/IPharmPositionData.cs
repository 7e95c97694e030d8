/*
 * Declares the descriptive drug fields of an item: names, composition, dosage, form, pack and
 * manufacturer, plus a required-data check. IsRequiredDataExists is also declared by IItemData, so
 * a class implementing both satisfies them with one public method. pack_ecp uses the ECPLib Pack
 * type, while Pack is a plain string.
 */
using ECPLib.Common.Drugs.Models;
using Newtonsoft.Json;
using AUpload.Global.Models;

namespace AUpload.Interfaces
{
    public interface IPharmPositionData
    {
        string Barcode { get; set; }
        string Composition { get; set; }
        string Country { get; set; }
        string Dosage { get; set; }
        FDosageCustom dosage_custom { get; set; }
        uint? dosage_id { get; set; }
        uint? dosage_value { get; set; }
        string form { get; set; }
        string FormDosage { get; set; }
        string Manufacturer { get; set; }
        string ManufacturerCountry { get; set; }
        string method { get; set; }
        string MNN { get; set; }
        string Name { get; set; }
        string Pack { get; set; }
        Pack pack_ecp { get; set; }
        string TradeName { get; set; }

        bool IsRequiredDataExists();
    }
}
