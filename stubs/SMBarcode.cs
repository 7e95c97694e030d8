// Stand-in for the maker's SMBarcode library (not served by any registry).
// Drug and UMKBGetInfo work on the pack catalogue (table lib_67) of the MariaDB server that stubs/mariadb.sh starts;
// SemanticS answers the knowledge-base queries from knowledge.json, which ships in stubs/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using Newtonsoft.Json;
using UMKBRequests.Models.API.Semantic;

namespace SMBarcode
{
    public static class Configuration
    {
        public static string UMKB_MYSQL_CONNECTION_STRING { get; set; }
    }

    public class SimpleFP
    {
        public string Barcode { get; set; }
        public string name { get; set; }
        public string manufacturer { get; set; }
        public string country { get; set; }
        public uint? dosage_id { get; set; }
        public double? dosage_value { get; set; }
    }

    public class ModFP : SimpleFP
    {
        public string Manuf { get; set; }
        public string Dosage { get; set; }
        public string Quantity { get; set; }
    }

    public static class Drug
    {
        // The catalogue's packs that have a GTIN, by pack id (the id of lib 67 less 670000000); packs that createDrug
        // added without a barcode are left out, as the name says.
        public static Dictionary<uint, SimpleFP> GetFpGtin(string connectionString)
        {
            return Read(connectionString).Where(x => !string.IsNullOrEmpty(x.fp.Barcode)).ToDictionary(x => x.id, x => x.fp);
        }

        // The pack id of a drug, by its barcode, else by its name; 0 when none.
        public static uint GetMasterIdLib67(ModFP fp)
        {
            var rows = Read(Configuration.UMKB_MYSQL_CONNECTION_STRING);
            var row = rows.FirstOrDefault(x => !string.IsNullOrEmpty(fp.Barcode) && x.fp.Barcode == fp.Barcode);
            if (row.fp == null)
                row = rows.FirstOrDefault(x => string.Equals(x.fp.name, fp.name, StringComparison.OrdinalIgnoreCase));
            return row.fp == null ? 0 : row.id;
        }

        // Candidate packs whose trade name stands in the text, with a probability in percent:
        // 40 for the name, 20 each for the maker, the dosage and the pack quantity that agree; best first.
        public static Dictionary<uint?, int> GetMasterIdLib67WithProbab(ModFP fp)
        {
            var text = (fp.name ?? "").ToLowerInvariant();
            var ret = new Dictionary<uint?, int>();
            var scored = new List<(uint id, int p)>();
            foreach (var row in Read(Configuration.UMKB_MYSQL_CONNECTION_STRING))
            {
                var tradeName = row.fp.name.Split(' ')[0].ToLowerInvariant();
                if (!text.Contains(tradeName)) continue;
                int p = 40;
                if (!string.IsNullOrEmpty(row.fp.manufacturer) && (fp.Manuf ?? "").Contains(row.fp.manufacturer, StringComparison.OrdinalIgnoreCase)) p += 20;
                if (Number(fp.Dosage) is double d && d == row.fp.dosage_value) p += 20;
                if (Number(fp.Quantity) is double q && q == row.qty) p += 20;
                scored.Add((row.id, p));
            }
            foreach (var s in scored.OrderByDescending(x => x.p).ThenBy(x => x.id))
                ret.Add(s.id, s.p);
            return ret;
        }

        private static double? Number(string s)
        {
            var m = Regex.Match(s ?? "", @"\d+([.,]\d+)?");
            return m.Success ? double.Parse(m.Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture) : null;
        }

        internal static List<(uint id, SimpleFP fp, uint? qty)> Read(string connectionString)
        {
            var ret = new List<(uint, SimpleFP, uint?)>();
            using var conn = new MySqlConnection(connectionString);
            conn.Open();
            using var cmd = new MySqlCommand("SELECT id, name, gtin, manufacturer, country, dosage_id, dosage_value, pack_qty FROM lib_67 ORDER BY id", conn);
            using var r = cmd.ExecuteReader();
            while (r.Read())
                ret.Add((r.GetUInt32(0), new SimpleFP
                {
                    name = r.GetString(1),
                    Barcode = r.IsDBNull(2) ? null : r.GetString(2),
                    manufacturer = r.IsDBNull(3) ? null : r.GetString(3),
                    country = r.IsDBNull(4) ? null : r.GetString(4),
                    dosage_id = r.IsDBNull(5) ? null : r.GetUInt32(5),
                    dosage_value = r.IsDBNull(6) ? null : r.GetDouble(6),
                }, r.IsDBNull(7) ? null : r.GetUInt32(7)));
            return ret;
        }
    }

    public static class UMKBGetInfo
    {
        // Adds the drug to the catalogue and answers its new pack id.
        public static string createDrug(string tradeName, string barcode)
        {
            using var conn = new MySqlConnection(Configuration.UMKB_MYSQL_CONNECTION_STRING);
            conn.Open();
            using var cmd = new MySqlCommand("INSERT INTO lib_67 (name, gtin) VALUES (@name, @gtin); SELECT LAST_INSERT_ID();", conn);
            cmd.Parameters.AddWithValue("@name", tradeName ?? "");
            cmd.Parameters.AddWithValue("@gtin", barcode);
            return Convert.ToString(cmd.ExecuteScalar());
        }
    }
}

namespace SMBarcode.Methods
{
    // The knowledge-base queries, answered from knowledge.json: nodes (id → name; an id's first two digits name its
    // library: 62 trade names, 67 packs, 52 dosages, 69 forms, 26 methods), edges between them, and each pack's dosage row.
    public static class SemanticS
    {
        private class Knowledge
        {
            public Dictionary<uint, string> nodes { get; set; }
            public List<Edge> edges { get; set; }
            public Dictionary<uint, FieldValue> td { get; set; }
        }

        private static readonly Knowledge KB = Load();

        private static Knowledge Load()
        {
            using var s = typeof(SemanticS).Assembly.GetManifestResourceStream("knowledge.json");
            return JsonConvert.DeserializeObject<Knowledge>(new StreamReader(s).ReadToEnd());
        }

        private static List<Concept> Find(string name, IEnumerable<ushort> libs) =>
            KB.nodes.Where(x => libs.Contains((ushort)(x.Key / 10000000)) && string.Equals(x.Value, name?.Trim(), StringComparison.OrdinalIgnoreCase))
                .Select(x => new Concept { id = x.Key % 10000000, name = x.Value }).ToList();

        public static ResultConceptList ConcReqList(List<string> names, List<ushort> libs)
        {
            var ret = new ResultConceptList();
            foreach (var name in names)
                ret.Concepts.Add(Find(name, libs));
            return ret;
        }

        public static ResultConcept TNSearch(string name) => new ResultConcept { Concepts = Find(name, new ushort[] { 62 }) };

        // The trade names' edges to their packs.
        public static ResultSemantic SemReqListTNFP(List<string> ids) =>
            Answer(KB.edges.Where(x => ids.Contains(x.ida.ToString()) && x.idb / 10000000 == 67));

        public static ResultSemantic SemReqList(ushort lib, ushort level, List<string> ids, int depth = 1, List<ushort> levelb = null) =>
            Answer(KB.edges.Where(x => x.level == level && ids.Contains(x.ida.ToString()) && (levelb == null || levelb.Contains(x.levelb))));

        public static ResultSemantic SemReq(ushort lib, ushort level, string id, int depth = 1, ushort levelb = 0) =>
            SemReqList(lib, level, new List<string> { id }, depth, levelb == 0 ? null : new List<ushort> { levelb });

        // Each pack's dosage row, in the order of the ids asked for (an empty row for an id it does not know).
        public static ResultTD GetTD_actual(List<string> ids)
        {
            var ret = new ResultTD();
            foreach (var id in ids)
                ret.fieldsValues.Add(uint.TryParse(id, out var i) && KB.td.TryGetValue(i, out var fv) ? new List<FieldValue> { fv } : new List<FieldValue>());
            return ret;
        }

        private static ResultSemantic Answer(IEnumerable<Edge> edges)
        {
            var ret = new ResultSemantic { graph = edges.ToList() };
            foreach (var e in ret.graph)
                foreach (var id in new[] { e.ida, e.idb })
                    if (KB.nodes.TryGetValue(id, out var n)) ret.names[id] = n;
            return ret;
        }
    }
}
