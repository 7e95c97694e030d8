/*
 * Extends IAssForECP, relisting its bases, and adds PharmId and non-nullable double date fields,
 * which none of the base contracts in this namespace declares.
 */
namespace AUpload.Interfaces
{
    public interface IAssForIXDETRO : IAssortmentItemData, IPharmPositionData, IItemData, IAssForECP
    {
        double BestBefore { get; set; }
        double DeliveryDate { get; set; }
        uint? PharmId { get; set; }
        double RegistrationCancellationDate { get; set; }
        double RegistrationDate { get; set; }
        double RegistrationEndDate { get; set; }
    }
}
