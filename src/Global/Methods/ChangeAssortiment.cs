/*
 * Fills in missing catalogue identifiers for assortment items and pushes changes and write-offs to
 * MongoDB through Ass_upsert. Change runs each item through PrepareData one after another, writing
 * every prepared item back into the input list, and only then stores the list. When
 * Config.MongoBase is "PHTForSLF", changes and write-offs are also sent through the Alverix
 * variants. Every Mongo helper turns each AssortmentItemData into the storage model by a JSON
 * round trip, so fields carry over only where the property names match. Every public entry point
 * checks rights first and otherwise answers code "400" with "You have no rights!".
 */
using AUpload.Global.Consts;
using AUpload.Global.Models;
using AUpload.Upload.Mongo.Methods;
using AUpload.Upload.Mongo.Models;
using Newtonsoft.Json;
using SMBarcode;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UMKBRequests.Models.API.Semantic;
using SMBarcode.Methods;

namespace AUpload.Global.Methods
{
    public static class ChangeAssortiment

    {
        /// <summary>
        /// Prepares the items first and stores them afterwards, so MongoChange sees the TnId,
        /// PackId, DVId, method and form values that PrepareData filled in.
        /// </summary>
        public static async Task<Response> Change(Input inp)
        {
            List<string> invalidTns = new List<string>();
            if (CheckRights.Methods.CheckRights.Check(inp))
            {
                // Items are prepared one at a time. Each Task.Run is awaited before the next item
                // starts, so only one PrepareData call adds to invalidTns at any moment.
                for (int j = 0; j < inp.Lass.Count; j++)
                {
                    var ass = inp.Lass[j];
                    await Task.Run(() => PrepareData(ref ass, ref invalidTns));
                    // Writes the local back, so the list holds whatever reference PrepareData left
                    // in ass.
                    inp.Lass[j] = ass;
                }
                // This task is not awaited. Its Response is dropped, and it may still be running
                // when the method returns the result of MongoChange.
                if (Config.MongoBase == "PHTForSLF") Task.Run(() => MongoChangeForAlverix(inp.Lass));
                
                return await Task<Response>.Factory.StartNew(() => MongoChange(inp.Lass));
                
            }
            else return new Response()
            {
                code = "400",
                message = "You have no rights!",
                title = "error",
                level = "error"
            };
        }

        /// <summary>
        /// Both write-offs can run at the same time. The main one is waited on with .Result, and
        /// then the Alverix one. SmallAss starts as an already completed task holding null, so
        /// .Result is null when the Alverix branch is not taken.
        /// </summary>
        public static async Task<Response> WriteOff(Input inp)
        {
            Task<Response> SmallAss = Task.FromResult<Response>(null);
            if (CheckRights.Methods.CheckRights.Check(inp))
            {

                var rsp = new Response();
                if (Config.MongoBase == "PHTForSLF") SmallAss = Task.Run(() => MongoWriteOffForAlverix(inp.Lass));
                Response RspAssLarge = Task<Response>.Factory.StartNew(() => MongoWriteOff(inp.Lass)).Result;
                Response RspAssSmall = SmallAss.Result;

                // The code is "200" only if every write-off that ran answered "200". When the
                // Alverix one did not run, the main result is checked twice. String.Join turns the
                // null message into an empty string. For example, a main message "x" with no
                // Alverix run gives "; x".
                return new Response()
                {
                    code = (RspAssLarge.code == "200" && (RspAssSmall ?? RspAssLarge).code == "200") ? "200" : "303",
                    level = "succes",
                    title = "success",
                    message = string.Join("; ", new string[] { RspAssSmall?.message, RspAssLarge.message })
                };
            }
            else return new Response()
            {
                code = "400",
                message = "You have no rights!",
                title = "error",
                level = "error"
            };
        }

        /// <summary>
        /// Checks rights against both the items and AvalIds, then writes only through the Alverix
        /// path.
        /// </summary>
        public static async Task<Response> Change(List<AssortmentItemData> Lass, List<uint> AvalIds)
        {
            if (CheckRights.Methods.CheckRights.Check(Lass, AvalIds))
            {
                return await Task.Run(() => MongoChangeForAlverix(Lass));
            }
            else return new Response()
            {
                code = "400",
                message = "You have no rights!",
                title = "error",
                level = "error"
            };
        }
        /// <summary>
        /// Stops at the first exception and answers "400" with its message. Items upserted before
        /// that point stay stored.
        /// </summary>
        private static Response MongoChange(List<AssortmentItemData> Lass)
        {
            try
            {
                foreach (var x in Lass)
                {
                   Ass_upsert.UpSert(JsonConvert.DeserializeObject<AssItemData>(JsonConvert.SerializeObject(x)));
                }
                return new Response() { code = "200", title = "success", level = "success" };
            }
            catch(Exception e)
            {
                return new Response() { code = "400", message = e.Message, title = "error", level = "error" };
            }
                
        }
        /// <summary>
        /// Ass_upsert.WriteOff returns an Exception per item instead of throwing, so one failed
        /// item does not stop the rest. For three items where only the second returns "x", the
        /// result is code "303" with message "x". Only an exception that is actually thrown gives
        /// "400".
        /// </summary>
        private static Response MongoWriteOff(List<AssortmentItemData> Lass)
        {
            try
            {
                var l = Lass.Count;
                var ex = new Exception[l];
                for (int i = 0; i < l; i++)   
                    ex[i] = Ass_upsert.WriteOff(JsonConvert.DeserializeObject<AssItemData>(JsonConvert.SerializeObject(Lass[i])));
                return new Response()
                {
                    code = ex.Where<Exception>(x => x != null).Count() > 0 ? "303" : "200",
                    title = "success",
                    level = "success",
                    message = string.Join("; ", ex.Where<Exception>(x => x != null).Select(x => x.Message)),
                    sticky = false
                };
            }
            catch(Exception e)
            {
                return new Response() { code = "400", message = e.Message, title = "error", level = "error" };
            }

        }
        private static Response MongoChangeForAlverix(List<AssortmentItemData> Lass)
        {
            try
            {
                foreach (var x in Lass)
                {
                    Ass_upsert.UpdateAssToAss(JsonConvert.DeserializeObject<AssItemData>(JsonConvert.SerializeObject(x)));
                }
                return new Response() { code = "200", title = "success", level = "success" };
            }
            catch (Exception e)
            {
                return new Response() { code = "400", message = e.Message, title = "error", level = "error" };
            }

        }
        /// <summary>
        /// Works like MongoWriteOff, except that each item is turned into AssFD instead of
        /// AssItemData.
        /// </summary>
        private static Response MongoWriteOffForAlverix(List<AssortmentItemData> Lass)
        {
            try
            {
                var l = Lass.Count;
                var ex = new Exception[l];
                for (int i = 0; i < l; i++)
                    ex[i] = Ass_upsert.WriteOffAssToAss(JsonConvert.DeserializeObject<AssFD>(JsonConvert.SerializeObject(Lass[i])));
                return new Response()
                {
                    code = ex.Where<Exception>(x => x != null).Count() > 0 ? "303" : "200",
                    title = "success",
                    level = "success",
                    message = string.Join("; ", ex.Where<Exception>(x => x != null).Select(x => x.Message)),
                    sticky = false
                };
            }
            catch (Exception e)
            {
                return new Response() { code = "400", message = e.Message, title = "error", level = "error" };
            }

        }

        /// <summary>
        /// Acts only on an item without TnId. Existing TnId values are left alone, so DVId, method
        /// and form are also never looked up again for such items.
        /// </summary>
        private static void PrepareData(ref AssortmentItemData ass, ref List<string> invalidTns)
        {
            try
            {
                if (ass.TnId == null || ass.TnId == "")
                {
                    // The search uses TradeName, or Name when TradeName is null. An item with no
                    // hit is recorded as "PharmPackId TradeName" and left unchanged.
                    ResultConcept rs = SemanticS.TNSearch(ass.TradeName ?? ass.Name);
                    if (rs.Concepts.Count == 0)
                        invalidTns.Add($"{ass.PharmPackId} {ass.TradeName}");
                    else
                    {
                        // Takes the first concept. Its id is offset by 620000000 and encrypted, so
                        // id 45 gives 620000045.
                        ass.TnId = Config.Crypto.Encrypt((620000000 + rs.Concepts[0].id));
                        if (ass.PackId == null || ass.PackId == "")
                        {
                            if (ass.Name == "" && ass.TradeName != "") ass.Name = ass.TradeName;
                            SMBarcode.ModFP fp = new SMBarcode.ModFP();
                            SMBarcode.SimpleFP simpleFp = fp;
                            simpleFp.Barcode = ass.Barcode ?? ass.GTIN;
                            fp.Manuf = ass.Manufacturer;
                            simpleFp.name = ass.Name ?? ass.TradeName;
                            fp.Dosage = ass.Dosage;
                            fp.Quantity = ass.Quantity.ToString();
                            // The master id is offset by 670000000. A master id of 0 gives
                            // "670000000", which triggers the createDrug fallback below.
                            ass.PackId = (670000000u + SMBarcode.Drug.GetMasterIdLib67(fp)).ToString();
                            if ((ass.PackId == "" || ass.PackId == null || ass.PackId == "670000000") && !string.IsNullOrEmpty(ass.TnId)) // GetMasterIdLib67 answers 0 for no pack
                            {
                                // If createDrug's answer does not parse as uint, 0 is used, and
                                // PackId stays "670000000".
                                ass.PackId = (670000000 + (UInt32.TryParse(SMBarcode.UMKBGetInfo.createDrug(ass.TradeName, ass.Barcode), out uint v) ? v : 00000000)).ToString();
                            }
                            // PackId is stored encrypted. The lookups below decrypt it again
                            // before they query.
                            ass.PackId = Config.Crypto.Encrypt(ass.PackId);
                        }
                        if (ass.DVId == null || ass.DVId == "")
                        {
                            // The relation needs at least two graph entries. DVId is taken from
                            // graph[1], checking ida first and idb second, and only if that id's
                            // decimal form starts with "52".
                            ResultSemantic rs1 = SemanticS.SemReq(52, 1600, Config.Crypto.Decrypt(ass.TnId), 1, 241);
                            string name = "";
                            if (rs1.graph.Count > 1)
                            {
                                if (rs1.graph[1].ida.ToString().StartsWith("52"))
                                {
                                    name = rs1.names[rs1.graph[1].ida];
                                    ass.DVId = Config.Crypto.Encrypt(rs1.graph[1].ida);
                                }
                                else if (rs1.graph[1].idb.ToString().StartsWith("52"))
                                {
                                    name = rs1.names[rs1.graph[1].idb];
                                    ass.DVId = Config.Crypto.Encrypt(rs1.graph[1].idb);
                                }
                            }
                            // method, form and Type are filled only when the pack query returns a
                            // relation. When a filled name list has several matches, the last one
                            // wins. With no match, method becomes encrypted "0" and form becomes
                            // encrypted "".
                            ResultSemantic rs2 = SemanticS.SemReq(67, 1616, Config.Crypto.Decrypt(ass.PackId));
                            if (rs2.graph.Count > 0)
                            {
                                ResultSemantic rs3 = SemanticS.SemReq(34, 1627, rs2.graph[0].idb.ToString());
                                int method_id = 0;
                                string form_n = "";
                                string type = "";
                                foreach (KeyValuePair<uint, string> s in rs3.names)
                                {
                                    // Keys starting with "69" count as a form unless they end in
                                    // "947".
                                    if (s.Key.ToString().StartsWith("69") && !s.Key.ToString().EndsWith("947")) form_n = s.Key.ToString();
                                    if (s.Key.ToString().StartsWith("26"))
                                    {
                                        method_id = (int)s.Key;
                                        type = s.Value;
                                    }
                                }
                                ass.method = Config.Crypto.Encrypt(method_id.ToString());
                                ass.form = Config.Crypto.Encrypt(form_n);
                                ass.Type = type;
                            }
                        }
                        // The item itself is the key, and 0 is only a placeholder value. The
                        // ContainsKey check keeps Add from throwing on an item that is already
                        // present.
                        if (!FPCache.SmallAssCache.ContainsKey(ass)) FPCache.SmallAssCache.Add(ass, 0);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

    }


}
