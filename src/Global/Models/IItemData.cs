/*
 * Declares the pack identity members with DataMember, plus default-implemented checks any
 * implementer can use.
 */
using System.Dynamic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace AUpload.Global.Models
{
    public interface IItemData
    {
        [DataMember]
        uint? PharmId { get; set; }

        [DataMember]
        string PharmLogin { get; set; }

        [DataMember]
        uint? PackId { get; set; }

        [DataMember]
        string PharmPackId { get; set; }

        /// <summary>
        /// Valid only when the pharmacy is known by PharmId or PharmLogin, and the pack by PackId
        /// or PharmPackId.
        /// </summary>
        public bool IsRequiredDataExists()
        {
            if (PharmId == null && string.IsNullOrEmpty(PharmLogin)) return false;
            else if (PackId == null && string.IsNullOrEmpty(PharmPackId)) return false;
            return true;
        }
        /// <summary>
        /// Serializes by runtime type, not by the interface. The result is cut at maxLength
        /// characters, so a long result can end partway through the XML.
        /// </summary>
        public string ToXml(int maxLength)
        {
            string ret = null;
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, this);
                ret = writer.ToString();
                if (ret.Length > maxLength)
                    ret = ret.Substring(0, maxLength);
            }
            return ret;
        }
    }
}
