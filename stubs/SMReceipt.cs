// Stand-in for the maker's SMReceipt models (not served by any registry): the order that GetAssortiment.Reserve reads.
using System.Collections.Generic;

namespace SMReceipt.Global.Models
{
    public class SaveOrder
    {
        public List<OrderItem> order { get; set; } = new List<OrderItem>();
    }

    public class OrderItem
    {
        public OrderToSave orderToSave { get; set; } = new OrderToSave();
    }

    public class OrderToSave
    {
        public uint? pharm_id { get; set; }
        public List<OrderDrug> drugs { get; set; } = new List<OrderDrug>();
    }

    public class OrderDrug
    {
        public string id { get; set; }
        public string drugstore_drug_id { get; set; }
        public string packs_string { get; set; }
        public long? packs { get; set; }
    }
}
