// Stand-in for the maker's UMKBRequests library (not served by any registry):
// the answer type Alert, the permit of a request and the result shapes of the knowledge-base queries.
using System.Collections.Generic;

namespace UMKBRequests
{
    public class Alert
    {
        public string code { get; set; }
        public string message { get; set; }
        public string title { get; set; }
        public string level { get; set; }
        public bool sticky { get; set; }
    }
}

namespace UMKBRequests.Models.API.Codes
{
    public class Permit
    {
        public string key { get; set; }
        public string authkey { get; set; }
    }
}

namespace UMKBRequests.Models.API.Semantic
{
    public class Concept
    {
        public uint id { get; set; }
        public string name { get; set; }
    }

    public class ResultConcept
    {
        public List<Concept> Concepts { get; set; } = new List<Concept>();
        public Alert alerts { get; set; } = new Alert();
    }

    public class ResultConceptList
    {
        public List<List<Concept>> Concepts { get; set; } = new List<List<Concept>>();
        public Alert alerts { get; set; } = new Alert();
    }

    public class Edge
    {
        public uint ida { get; set; }
        public uint idb { get; set; }
        public ushort level { get; set; }
        public ushort levelb { get; set; }
    }

    public class ResultSemantic
    {
        public List<Edge> graph { get; set; } = new List<Edge>();
        public Dictionary<uint, string> names { get; set; } = new Dictionary<uint, string>();
        public Alert alerts { get; set; } = new Alert();
    }

    public class FieldValue
    {
        public uint? id_1 { get; set; }
        public uint? id_2 { get; set; }
        public string type { get; set; }
        public double? value_1 { get; set; }
        public double? value_2 { get; set; }
    }

    public class ResultTD
    {
        public List<List<FieldValue>> fieldsValues { get; set; } = new List<List<FieldValue>>();
        public Alert alerts { get; set; } = new Alert();
    }
}
