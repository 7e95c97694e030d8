using System;
using ECPLib.Common.Drugs.Models;
using ECPLib.Common.General.Models;

namespace AUpload.Global.Models
{
    /// <summary>
    /// Flat transfer shape with no Bson attributes. Dates are doubles here, while
    /// AssortmentItemData holds DateTime?, so moving values between the two needs explicit
    /// conversion for those fields.
    /// </summary>
    public class AssForIXDETRO : IAssortmentItemData
    {
        #region IAssorment implication
        /// <summary>
        /// 1 Аптека
        /// </summary>
        public Nullable<uint> PharmId { get; set; }
        /// <summary>
        /// 2 Вывод из ассортиментного поля - порядковый номер
        /// </summary>
        public string PharmLogin { get; set; }
        /// <summary>
        /// 3 ID позиции в ЕСП: полученный тем или иным способом
        /// </summary>
        public string PackId { get; set; }
        /// <summary>
        /// 4 ID торгового наименования в ЕСП
        /// </summary>
        public string TnId { get; set; }
        /// <summary>
        /// 5 ID дозировки в ЕСП
        /// </summary>
        public string DVId { get; set; }
        /// <summary>
        /// 6 ID позиции в файле аптеки: если был передан во входных параметрах, 
        /// или вывод заполнителем файла аптеки(нумерация строк), или вывод из ассортиментного поля
        /// </summary>
        public string PharmPackId { get; set; }
        /// <summary>
        /// 17 Id склада - взять в ассортиментном поле или по настройкам файла, или результаты перемещения на склад
        /// </summary>
        public string LocationId { get; set; }
        /// <summary>
        /// 18 Название склада - взять в ассортиментном поле, или подставить из списка складов из End-2-End
        /// </summary>
        public string LocationName { get; set; }
        /// <summary>
        /// История перемещения
        /// </summary>
        public string LocationHistory { get; set; }
        /// <summary>
        /// 19 Принадлежность к упаковке
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// 20 Действующее вещество
        /// </summary>
        public string ActiveSubstance { get; set; }
        /// <summary>
        /// Spelled as in AssortmentItemData, where it is stored as "authenticity"; renaming it
        /// breaks name-based matching between the two.
        /// </summary>
        public Nullable<bool> Authinticity { get; set; }
        /// <summary>
        /// Double, not DateTime?, as are DeliveryDate and the Registration dates below.
        /// </summary>
        public Nullable<double> BestBefore { get; set; }
        /// <summary>
        /// 22 Комментарий
        /// </summary>
        public string Comment { get; set; }
        /// <summary>
        /// 23 Номер партии (серия) лекарственного препарата
        /// </summary>
        public string ConsignmentNumber { get; set; }
        /// <summary>
        /// 24 Дата поступления товара в аптечное учреждение
        /// </summary>
        public Nullable<double> DeliveryDate { get; set; }
        /// <summary>
        /// 25 Скидка на товар предоставляемая держателем, владельцем регистрационного удостоверения(%)
        /// </summary>
        public Nullable<float> Discount { get; set; }
        /// <summary>
        /// 26 Количество упаковок на придомовой территории.Значение должно быть числом, все значение должно быть >= 0. Допускается наличие только целой и дробной части, между которыми разделитель ',' или ' '. Например,"1,0"
        /// </summary>
        public Nullable<Int64> FullQuantity { get; set; }
        /// <summary>
        /// GTIN, Serial and Validated keep the same names and types as AssortmentItemData.
        /// </summary>
        public string GTIN { get; set; }
        /// <summary>
        /// uint?, matching IdBuyer in AssortmentItemData.
        /// </summary>
        public Nullable<uint> IdBuyer { get; set; }
        public string PharmacoTherapeuticGroup { get; set; }
        /// <summary>
        /// Property spelling matches AssortmentItemData exactly, including Probability_aquire.
        /// </summary>
        public Nullable<bool> Probability_aquire { get; set; }
        public Nullable<bool> Probability_seller { get; set; }
        public string ProductionStages { get; set; }
        /// <summary>
        /// 35 Цена приобретения, без НДС
        /// </summary>
        public Nullable<decimal> PurchasePrice { get; set; }
        /// <summary>
        /// 36 Количество позиций препарата в ассортиментном поле
        /// </summary>
        public Nullable<Int64> Quantity { get; set; }
        /// <summary>
        /// 37, QuantityFree - дубликат для случая если будет ассортиментное поле
        /// </summary>
        public Nullable<Int64> QuantityFree { get; set; }
        /// <summary>
        /// Double here against DateTime? in AssortmentItemData.
        /// </summary>
        public Nullable<double> RegistrationCancellationDate { get; set; }
        public string RegistrationCertificate { get; set; }
        public Nullable<double> RegistrationDate { get; set; }
        public Nullable<double> RegistrationEndDate { get; set; }
        public string RegistrationOwner { get; set; }
        /// <summary>
        /// int?, same as the stored relocation_status.
        /// </summary>
        public Nullable<int> RelocationStatus { get; set; }
        public Nullable<int> ScansCount { get; set; }
        /// <summary>
        /// Фактическая цена реализации
        /// </summary>
        public Nullable<float> SellingPrice { get; set; }
        /// <summary>
        /// No default here, unlike AssortmentItemData where it starts as "1", so a new instance
        /// leaves it null.
        /// </summary>
        public string SellingPriceType { get; set; }
        public string Serial { get; set; }
        /// <summary>
        /// Plain settable string here; in AssFD the same name is excluded from storage.
        /// </summary>
        public string Type { get; set; }
        public Nullable<bool> Validated { get; set; }
        /// <summary>
        /// Штрихкод
        /// </summary>
        public string Barcode { get; set; }
        /// <summary>
        /// Наименование
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Торговое наименование
        /// </summary>
        public string TradeName { get; set; }
        /// <summary>
        /// Мнн
        /// </summary>
        public string MNN { get; set; }
        /// <summary>
        /// Состав
        /// </summary>
        public string Composition { get; set; }
        /// <summary>
        /// Лекарственная форма
        /// </summary>
        public string FormDosage { get; set; }
        /// <summary>
        /// 13 Значение дозировки
        /// </summary>
        public string Dosage { get; set; }
        /// <summary>
        /// Kept alongside the string Dosage; neither is derived from the other in this class.
        /// </summary>
        public Nullable<UInt32> dosage_value { get; set; }
        public Nullable<UInt32> dosage_id { get; set; }
        /// <summary>
        /// Null until assigned; FDosageCustom fills only its dosage member on construction.
        /// </summary>
        public FDosageCustom dosage_custom { get; set; }
        /// <summary>
        /// Форма
        /// </summary>
        public string form { get; set; }
        /// <summary>
        /// Метод
        /// </summary>
        public string method { get; set; }
        /// <summary>
        /// 14 ЕСП рекомендация
        /// </summary>
        public ECPLib.Common.Drugs.Models.Pack pack_ecp { get; set; }
        /// <summary>
        /// 10 Упаковка
        /// </summary>
        public string Pack { get; set; }
        /// <summary>
        /// 11 Страна производителя
        /// </summary>
        public string ManufacturerCountry { get; set; }
        /// <summary>
        /// Производитель
        /// </summary>
        public string Manufacturer { get; set; }
        /// <summary>
        /// Страна производителя
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// Alias of LocationId: both names read and write one value, so reflection lists two
        /// properties for one field.
        /// </summary>
        public string Location { get => LocationId; set => LocationId = value; }
        
        #endregion
    }
}
