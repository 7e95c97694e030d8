// Stand-in for the maker's UMAScriptParse library (not served by any registry): the table-parse service, which
// classifies each column of a table by its header into the codes that FenrevexParser reads, and WebUtils.Post.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using UMAScriptParse.Models.Data.Table;
using UMAScriptParse.Models.Request;
using UMAScriptParse.Models.Response;
using UMKBRequests.Models.API.Codes;

namespace UMAScriptParse.Models.Data.Table
{
    public class Table
    {
        public List<string> Headers { get; set; } = new List<string>();
        public List<List<string>> Rows { get; set; } = new List<List<string>>();

        // The table's headers and cells as text, numbers written with '.'.
        public static Table FromDataTable(DataTable tbl)
        {
            var t = new Table();
            foreach (DataColumn c in tbl.Columns)
                t.Headers.Add(c.ColumnName);
            foreach (DataRow r in tbl.Rows)
                t.Rows.Add(r.ItemArray.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture)).ToList());
            return t;
        }
    }
}

namespace UMAScriptParse.Models.Request
{
    public class RequestParseTable
    {
        public List<Table> Tables { get; set; } = new List<Table>();
        public Permit Permit { get; set; }
        public int Id { get; set; }
    }
}

namespace UMAScriptParse.Models.Response
{
    public class OriginValue
    {
        public string Value { get; set; }
    }

    public class FieldParseResult
    {
        public List<OriginValue> OriginData { get; set; } = new List<OriginValue>();
    }

    public class ColumnData
    {
        public string Code { get; set; }
        public FieldParseResult FieldParseResult { get; set; } = new FieldParseResult();
    }

    public class TableParseResult
    {
        public Dictionary<int, List<ColumnData>> ColumnResults { get; set; } = new Dictionary<int, List<ColumnData>>();
    }

    public class ResultData
    {
        public List<TableParseResult> TablesParseResults { get; set; } = new List<TableParseResult>();
    }

    public class ParseResult
    {
        public ResultData ResultData { get; set; } = new ResultData();
    }

    public class ParseResultExtended : ParseResult
    {
    }

    public class ResponseTablesExtended
    {
        public List<Table> Tables { get; set; } = new List<Table>();
    }
}

namespace UMAScriptParse.Methods
{
    public static class ServiceRequest
    {
        // Each code, with the name of the item property that FenrevexParser fills from it.
        private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>
        {
            ["drug_internal_id"] = "PharmPackId", ["drugstore_login"] = "PharmId", ["barcode"] = "Barcode",
            ["name"] = "Name", ["trade_name"] = "TradeName", ["composition"] = "Composition",
            ["form_dosage"] = "FormDosage", ["form"] = "form", ["pack"] = "Pack",
            ["manufacturer_country"] = "ManufacturerCountry", ["manufacturer"] = "Manufacturer", ["quantity"] = "Quantity",
            ["country"] = "Country", ["type_product"] = "PharmacoTherapeuticGroup", ["comment"] = "PackId",
            ["selling_price_type"] = "SellingPriceType", ["discount"] = "Discount", ["selling_price"] = "SellingPrice",
        };

        public static List<Table> Uploaded { get; } = new List<Table>();

        public static ParseResultExtended Get(RequestParseTable request, bool extended)
        {
            var ret = new ParseResultExtended();
            foreach (var t in request.Tables)
            {
                var res = new TableParseResult();
                for (int c = 0; c < t.Headers.Count; c++)
                {
                    var code = Codes.FirstOrDefault(x => x.Key == t.Headers[c] || x.Value == t.Headers[c]).Key;
                    if (code == null) continue;
                    var col = new ColumnData { Code = code };
                    foreach (var row in t.Rows)
                        col.FieldParseResult.OriginData.Add(new OriginValue { Value = row[c] });
                    res.ColumnResults.Add(c, new List<ColumnData> { col });
                }
                ret.ResultData.TablesParseResults.Add(res);
            }
            return ret;
        }

        public static ResponseTablesExtended UploadTable(RequestParseTable request, bool extended)
        {
            lock (Uploaded) Uploaded.AddRange(request.Tables);
            return new ResponseTablesExtended { Tables = request.Tables };
        }
    }

    public class WebUtils
    {
        public string Answer { get; set; }

        // An HTTP POST of the body; Answer holds the reply's text.
        public static WebUtils Post(string url, string body, string contentType, int timeout)
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout) };
            var resp = client.PostAsync(url, new StringContent(body, Encoding.UTF8, contentType)).Result;
            return new WebUtils { Answer = resp.Content.ReadAsStringAsync().Result };
        }
    }
}
