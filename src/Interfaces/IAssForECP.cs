/*
 * Joins the three item contracts in this namespace and adds Location, which none of them declares.
 */
namespace AUpload.Interfaces
{
    public interface IAssForECP : IAssortmentItemData, IPharmPositionData, IItemData
    {
        string Location { get; set; }
    }
}
