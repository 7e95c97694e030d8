/*
 * Holds the identity fields shared by stored items. BsonElement names map each property to its
 * MongoDB field name.
 */
using System.Dynamic;
using System.IO;
using System.Xml.Serialization;

using MongoDB.Bson.Serialization.Attributes;


namespace AUpload.Global.Models
{
    public class ItemData : BaseReflection
    {
        [BsonElement("pharm_id")]
        public uint? PharmId { get; set; }

        [BsonElement("pharm_login")]
        public string PharmLogin { get; set; }

        [BsonElement("fp_id")]
        public string PackId { get; set; }

        [BsonElement("tn_id")]
        public string TnId { get; set; }

        [BsonElement("dv_id")]
        public string DVId { get; set; }

        [BsonElement("pharm_pack_id")]
        public string PharmPackId { get; set; }

        /// <summary>
        /// Virtual, so PharmPositionData can add its own rules on top.
        /// </summary>
        public virtual bool IsRequiredDataExists()
        {
            // Only a null PackId counts as missing. An empty PackId string passes.
            if (PharmId == null && string.IsNullOrEmpty(PharmLogin)) return false;
            else if (PackId == null && string.IsNullOrEmpty(PharmPackId)) return false;
            return true;
        }

        /// <summary>
        /// Uses the runtime type, so subclass fields are included. The output is cut at maxLength
        /// characters.
        /// </summary>
        public virtual string ToXml(int maxLength)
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
