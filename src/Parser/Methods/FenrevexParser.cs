/*
 * Turns an uploaded DataTable into data by calling two remote services. Parse sends the first cell
 * of every row to a recognition service and labels each returned result with its source row by
 * position. FenrevexToAss sends the whole table to a table-parsing service and collects the origin
 * values of each recognised column into one string list per field code. It then builds one
 * AssortmentItemData per drugstore_login value, reading every non-empty list at the same row
 * index. Keys, script ids and URLs come from Config.
 */
using System;
using System.Collections.Generic;
using AUpload.Global.Models;
using UMAScriptParse.Models.Data.Table;
using Newtonsoft.Json;
using UMKBRequests.Models.API.Codes;
using UMAScriptParse.Methods;
using UMAScriptParse.Models.Response;
using Microsoft.Extensions.Options;
using UMKBRequests;
using UMAScriptParse.Models.Request;
using System.Linq;

namespace AUpload.Parser.Methods
{
    public class FenrevexParser
    {
        public static RecognRet Parse(System.Data.DataTable tbl, string defaultLogin = null)
        {
            RecognRet ret = new RecognRet();
            RecognizeReq req = new RecognizeReq();
            
            req.permit = new Permit() { key = Config.RecognizeKey };
            req.method = Config.ScriptId_Rec;

            List<String> Originals = new List<String>();
            // Only the first cell of each row is sent; Originals keeps those strings so the
            // results can be labelled with them later.
            for (int i = 0; i < tbl.Rows.Count; i++)
                Originals.Add(tbl.Rows[i].ItemArray[0].ToString());
            req.texts = Originals;
            var ans = WebUtils
                .Post(Config.RecognizeURL, JsonConvert.SerializeObject(req), "application/json", 1200000);
            // The answer becomes the value of a "ps" field, so it deserializes into
            // RecognizeResp.ps, which the loop below iterates.
            ans.Answer = "{ \"ps\":" + ans.Answer + "}";
            // C# identifiers cannot start with a digit, so the exact text {"1":{ is rewritten to
            // use "_1", matching p._1; text with other spacing is left as is.
            ans.Answer = ans.Answer.Replace("{\"1\":{", "{\"_1\":{"); //Возможет работает однако
            RecognizeResp resp = JsonConvert.DeserializeObject<RecognizeResp>(ans.Answer);
            int num = 0;
            // Results are matched to Originals by position: the n-th element of ps is labelled
            // with the n-th row's text.
            foreach (UberPS p in resp.ps)
            {
                RetShit orig = new RetShit();
                orig.name = Originals[num];
                // Only meaning objects under "_1" are copied; when that entry is missing or empty,
                // mo stays unset but the row is still added.
                if (p._1 != null && p._1.meaningObject.Count > 0)
                {
                    List<MeaningObject> mOL = new List<MeaningObject>();
                    foreach (var item in p._1.meaningObject)
                        mOL.Add(item);
                    orig.mo = mOL;
                }
                ret.rs.Add(orig);
                num++;
            }
            return ret;
        }
        public static IEnumerable<AssortmentItemData> FenrevexToAss(System.Data.DataTable tbl, string defaultLogin = null)
        {
            RequestParseTable requestParse = new RequestParseTable();
            // The DataTable becomes the service's table model; only this one table is sent, so the
            // result is read at index 0 below.
            requestParse.Tables.Add(Table.FromDataTable(tbl));
            requestParse.Permit = new Permit()
            {
                authkey = Config.AbdParseKey,
            };
            // The same Config.AbdParseKey is sent as both authkey and key.
            requestParse.Permit.key = requestParse.Permit.authkey;
            requestParse.Id = Config.ScriptId;

            // The parse result is fetched first; any exception from the upload that follows is
            // swallowed, so a failed upload never stops the parsing.
            ParseResultExtended TP = ServiceRequest.Get(requestParse, false);

            try
            {
                ServiceRequest.UploadTable(requestParse, true);
            }catch(Exception) { }
            // ColumnResults holds one list of ColumnData per source column; the values are copied
            // into an array so the loop below can inspect each list.
            var parse = ((ParseResult)TP).ResultData.TablesParseResults[0].ColumnResults;
            List<String> drugcode = new List<string>(), drugstoreLogin = new List<string>(),
                barcode = new List<string>(), cm = new List<string>(),
                dosageValue = new List<string>(), dosageId = new List<string>(),
                sellingPrice = new List<string>(),
                form = new List<string>(), pack = new List<string>(),
                manufacturerCountry = new List<string>(), manufacturer = new List<string>(),
                quantity = new List<string>(), country = new List<string>(),
                typeProduct = new List<string>(), comment = new List<string>(),
                name = new List<string>(), tradeName = new List<string>(),
                composition = new List<string>(),
                formDosage = new List<string>(), dosage = new List<string>(),
                sellingPriceType = new List<string>(), discount = new List<string>();
            List<ColumnData>[] obj = new List<ColumnData>[parse.Count];
            int j = 0;
            foreach (var key in parse)
            {
                obj[j] = key.Value;
                j++;
            }
            foreach (var i in obj)
            {
                // Empty lists are skipped. drug_internal_id, country and type_product are matched
                // on the list's last entry and every other code on its first, so one column can
                // feed two lists when those entries differ. Matching columns append in order, so
                // two columns with the same code concatenate into one longer list.
                if (i.Count > 0)
                {
                    if (i.LastOrDefault().Code == "drug_internal_id")
                        foreach (var s in i.LastOrDefault().FieldParseResult.OriginData)
                            drugcode.Add(s.Value);
                    if (i[0].Code == "drugstore_login")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            drugstoreLogin.Add(s.Value);
                    if (i[0].Code == "barcode")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            barcode.Add(s.Value);
                    if (i[0].Code == "name")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            name.Add(s.Value);
                    if (i[0].Code == "trade_name")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            tradeName.Add(s.Value);
                    if (i[0].Code == "composition")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            composition.Add(s.Value);
                    if (i[0].Code == "form_dosage")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            formDosage.Add(s.Value);
                    if (i[0].Code == "form")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            form.Add(s.Value);
                    if (i[0].Code == "pack")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            pack.Add(s.Value);
                    if (i[0].Code == "manufacturer_country")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            manufacturerCountry.Add(s.Value);
                    if (i[0].Code == "manufacturer")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            manufacturer.Add(s.Value);
                    if (i[0].Code == "quantity")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            quantity.Add(s.Value);
                    if (i.LastOrDefault().Code == "country")
                        foreach (var s in i.LastOrDefault().FieldParseResult.OriginData)
                            country.Add(s.Value);
                    if (i.LastOrDefault().Code == "type_product")
                        foreach (var s in i.LastOrDefault().FieldParseResult.OriginData)
                            typeProduct.Add(s.Value);
                    if (i[0].Code == "comment")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            cm.Add(s.Value);
                    if (i[0].Code == "selling_price_type")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            sellingPriceType.Add(s.Value);
                    if (i[0].Code == "discount")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            discount.Add(s.Value);
                    if (i[0].Code == "selling_price")
                        foreach (var s in i[0].FieldParseResult.OriginData)
                            sellingPrice.Add(s.Value.Replace('.', ',')); //Нужная штука, у парсера почему-то меняется , и .
                }
            }
            List<AssortmentItemData> ass = new List<AssortmentItemData>();
            // One record is built per drugstore_login value, so a table with no such column
            // returns an empty list. Each other list is read only when non-empty, at the same
            // index p.
            for (int p = 0; p < drugstoreLogin.Count; p++)
            {
                // Any exception while filling a record drops only that row and the loop moves on;
                // causes include a list shorter than drugstoreLogin or an unparsable dosage.
                try
                {
                    AssortmentItemData a = new AssortmentItemData();
                    if (drugcode.Count > 0)
                        a.PharmPackId = drugcode[p];
                    // An unparsable login gives PharmId 0; without defaultLogin, PharmLogin is
                    // then the text "0", and otherwise it is the parsed number as text.
                    a.PharmId = uint.TryParse(drugstoreLogin[p], out uint s) ? s : 0;
                    a.PharmLogin = defaultLogin ?? a.PharmId.ToString();
                    if (barcode.Count > 0)
                        a.Barcode = barcode[p];
                    if (manufacturer.Count > 0)
                        a.Manufacturer = manufacturer[p];
                    if (name.Count > 0)
                        a.Name = name[p];
                    if (tradeName.Count > 0)
                        a.TradeName = tradeName[p];
                    // Values above 560000000 have that amount subtracted, e.g. 560000123 becomes
                    // 123; smaller values are cast unchanged.
                    if (dosageId.Count > 0)
                        if (decimal.Parse(dosageId[p]) > 560000000)
                            a.dosage_id = (uint?)(decimal.Parse(dosageId[p]) - 560000000);
                        else
                            a.dosage_id = (uint?)decimal.Parse(dosageId[p]);
                    // The column coded comment fills PackId here, not Comment.
                    if (cm.Count > 0)
                        a.PackId = cm[p];
                    if (composition.Count > 0)
                        a.Composition = composition[p];
                    if (formDosage.Count > 0)
                        a.FormDosage = formDosage[p];
                    if (form.Count > 0)
                        a.form = form[p];
                    if (dosage.Count > 0)
                        a.Dosage = dosage[p];
                    if (dosageValue.Count > 0)
                        a.dosage_value = (uint?)decimal.Parse(dosageValue[p]);
                    if (pack.Count > 0)
                        a.Pack = pack[p];
                    if (country.Count > 0)
                        a.Country = country[p];
                    if (typeProduct.Count > 0)
                        a.PharmacoTherapeuticGroup = typeProduct[p];
                    if (comment.Count > 0)
                        a.Comment = comment[p];
                    if (manufacturerCountry.Count > 0)
                        a.ManufacturerCountry = manufacturerCountry[p];
                    // Quantity and QuantityFree both take the same quantity cell; text that is not
                    // a whole number becomes 0 in each.
                    if (quantity.Count > 0)
                        a.Quantity = (long.TryParse(quantity[p], out long qua) ? qua : 0);
                    if (quantity.Count > 0)
                        a.QuantityFree = (long.TryParse(quantity[p], out long qu) ? qu : 0);
                    if (sellingPrice.Count > 0)
                        a.SellingPrice = (float.TryParse(sellingPrice[p], out float sp) ? sp : 0);
                    if (sellingPriceType.Count > 0)
                        a.SellingPriceType = sellingPriceType[p];
                    if (discount.Count > 0)
                        a.Discount = (float.TryParse(discount[p], out float disc) ? disc : 0);
                    ass.Add(a);
                }
                catch { }
            }
            return ass;
        }
    }
}
