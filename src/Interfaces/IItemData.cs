/*
 * Declares the id fields shared by the item contracts here, plus a required-data check and an XML
 * rendering that takes a maximum length.
 */
namespace AUpload.Interfaces
{
    public interface IItemData
    {
        string DVId { get; set; }
        string PackId { get; set; }
        string PharmLogin { get; set; }
        string PharmPackId { get; set; }
        string TnId { get; set; }

        bool IsRequiredDataExists();
        string ToXml(int maxLength);
    }
}
