/*
 * Data holder for form, method, pack, numeric values and a dosage object that starts non-null.
 */
using System.Collections.Generic;

namespace AUpload.Global.Models
{
    public class FDosageCustom
    {
        public string form { get; set; }
        public string method { get; set; }
        public ECPLib.Common.Drugs.Models.Pack pack { get; set; }
        public List<double> value { get; set; }
        public ECPLib.Common.General.Models.Dosage dosage { get; set; } = new ECPLib.Common.General.Models.Dosage();
    }
}
