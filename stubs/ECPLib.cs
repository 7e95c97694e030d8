// Stand-in for the maker's ECPLib models (not served by any registry): the pack and dosage shapes AUpload stores.
namespace ECPLib.Common.Drugs.Models
{
    public class Pack
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}

namespace ECPLib.Common.General.Models
{
    public class Dosage
    {
        public string id { get; set; }
        public string id_1 { get; set; }
        public string id_2 { get; set; }
        public string type { get; set; }
        public double? value_1 { get; set; }
        public double? value_2 { get; set; }
    }
}
