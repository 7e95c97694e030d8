/*
 * Looks up assortment data in MongoDB for lists of assortment items, after an optional rights
 * check, and passes pharmacy orders on to a reservation check. Each public Get variant checks
 * rights, then runs one of three private query loops (MongoGet, MongoGet2 or MongoGet2_ECP) on a
 * thread-pool task. Each loop queries Ass_get once per item and merges all results into one
 * success Response. Errors come back as Response objects with an error level rather than as thrown
 * exceptions.
 */
using AUpload.CheckRights.Methods;
using AUpload.Global.Models;
using AUpload.Upload.Mongo.Methods;
using AUpload.Upload.Mongo.Models;
using MongoDB.Driver;
using Newtonsoft.Json;
using SMReceipt.Global.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AUpload.Global.Methods
{
    public static class GetAssortiment
    {
        public static async Task<Response> Get(Input inp)
        {
            try
            {
                // If the rights check throws, the outer catch turns it into a "403" response
                // carrying the stack trace; a plain refusal is "400".
                if (CheckRights.Methods.CheckRights.Check(inp))
                    return await Task.Factory.StartNew(() => MongoGet(inp.Lass));
                else return new Response { code = "400", message = "You have no rights!", title = "error", level = "error" };
            }

            catch (Exception e)
            {
                return new Response { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }
        public static async Task<Response> Get(List<AssortmentItemData> Lass, List<uint> AvalIds)
        {
            try
            {
                // A null AvalIds skips the rights check entirely, so any list is queried.
                if (AvalIds == null || CheckRights.Methods.CheckRights.Check(Lass, AvalIds))
                    return await Task.Factory.StartNew(() => MongoGet(Lass));
                else return new Response { code = "400", message = "You have no rights!", title = "error", level = "error" };
            }

            catch (Exception e)
            {
                return new Response { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }

        /// <summary>
        /// Converts ECP items to AssortmentItemData, splitting the combined pharmacy and location
        /// codes, then queries them through MongoGet2_ECP without any rights check.
        /// </summary>
        public static async Task<Response> Get(List<AssForECP> Lass)
        {
            try
            {
                List<AssortmentItemData> Lass_Search = new();

                for (int i = 0; i < Lass.Count; i++)
                {
                    ulong tmpCl = Lass[i].PharmId;
                    string tmpDep = Lass[i].Location;
                    // The caller's items are left with PharmId 0 and Location null, so the JSON
                    // copy below does not carry them; the decoded values are assigned afterwards.
                    Lass[i].PharmId = 0;
                    Lass[i].Location = null;
                    Lass_Search.Add(JsonConvert.DeserializeObject<AssortmentItemData>(JsonConvert.SerializeObject(Lass[i])));
                    // Drops the last four digits to get the pharmacy id: 12345678 gives 1234,
                    // while 1000 leaves an empty string, fails to parse and gives 0. The full
                    // number is kept as PharmLogin. Indexing by i works because exactly one item
                    // is added per pass.
                    Lass_Search[i].PharmId = tmpCl >= 1000 && uint.TryParse(tmpCl.ToString().Substring(0, tmpCl.ToString().Length - 4), out uint res) ? res : 0;
                    Lass_Search[i].PharmLogin = tmpCl.ToString();
                    // Same trimming for the location text: "56780001" gives 5678; null, shorter
                    // than four characters or exactly four characters gives 0.
                    uint resl = tmpDep?.Length >= 4 && uint.TryParse(tmpDep.Substring(0, tmpDep.Length - 4), out uint resl1) ? resl1 : 0;
                    Lass_Search[i].Location = resl;
                }
                return await Task.Factory.StartNew(() => MongoGet2_ECP(Lass_Search));
            }

            catch (Exception e)
            {
                return new Response { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }
        /// <summary>
        /// Unlike the other Get overloads this has no try/catch, so an exception from the rights
        /// check reaches the caller.
        /// </summary>
        public static async Task<Response> Get2(List<AssortmentItemData> Lass, List<uint> AvalIds) =>
            AvalIds == null || CheckRights.Methods.CheckRights.Check(Lass, AvalIds) ? await Task.Factory.StartNew(() => MongoGet2(Lass))
                : new Response { code = "400", message = "You have no rights!", title = "error", level = "error" };

        public static async Task<Response> Reserve(SaveOrder so)
        {
            try
            {
                foreach (var i in so.order)
                {
                    foreach (var ii in i.orderToSave.drugs)
                    {
                        GetAss ass = new() { PharmId = i.orderToSave.pharm_id };
                        // Ids that start with "67" and are longer than seven characters are used
                        // as they are; any other id is offset, so "12345" becomes 670012345. A
                        // non-numeric id makes uint.Parse throw, which ends the whole loop with a
                        // "403".
                        if (!string.IsNullOrEmpty(ii.id))
                            ass.PackId = Config.Crypto.Encrypt((ii.id.StartsWith("67") && ii.id.Length > 7) ? ii.id : (uint.Parse(ii.id) + 670000000).ToString());
                        if (!string.IsNullOrEmpty(ii.drugstore_drug_id))
                            ass.PharmPackId = ii.drugstore_drug_id;
                        // Quantity is set from packs only when packs_string is empty.
                        if (string.IsNullOrEmpty(ii.packs_string))
                            ass.Quantity = ii.packs;

                        // Each drug is checked in turn; the next one starts only after the
                        // previous task completes.
                        await Task.Factory.StartNew(() => Ass_get.CheckFD(ass));
                    }
                }
                // Success returns null, not a Response.
                return null;
            }
            catch (Exception e)
            {
                return new Response { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }
        /// <summary>
        /// Config.Collection is shared static state: it is replaced with the requested pharmacy ids
        /// (null becomes "0") while the lookups run. The finally block always restores the previous
        /// value, even when a lookup throws.
        /// </summary>
        static Response MongoGet(List<AssortmentItemData> Lass)
        {
            var collections = Config.Collection;
            try
            {
                Response resp = new() { code = "200", title = "success", level = "success" };
                Config.Collection = new List<string>();
                foreach (var i in Lass)
                    Config.Collection.Add((i.PharmId??0).ToString());

                foreach (var i in Lass)
                {
                    Ass_get.Check(new GetAss { PharmId = i.PharmId, TradeName = i.TradeName }).ForEach(x =>
                    {
                        resp.data.Add(x);
                    });
                }
                return resp;
            }
            catch (Exception e)
            {
                // Inner failures come back as "400" with only the message, so the "403" catch in
                // the public callers does not see them.
                return new Response { code = "400", message = e.Message, title = "error", level = "error" };
            }
            finally
            {
                Config.Collection = collections;
            }
        }

        static Response MongoGet2(List<AssortmentItemData> Lass)
        {
            try
            {
                Response resp = new() { code = "200", title = "success", level = "success" };

                foreach (var i in Lass)
                {
                    var by = new GetAss { PharmId = i.PharmId, PackId = i.PackId, PharmPackId = i.PharmPackId };
                    // Every match for one item is appended; matches are not deduplicated across
                    // items.
                    Ass_get.CheckFD_big(by).ForEach(x =>
                    {
                        resp.data.Add(x);
                    });

                }
                return resp;
            }
            catch (Exception e)
            {
                return new Response { code = "400", message = e.Message, title = "error", level = "error" };
            }
        }

        static Response MongoGet2_ECP(List<AssortmentItemData> Lass)
        {
            try
            {
                Response resp = new() { code = "200", title = "success", level = "success" };

                foreach (var i in Lass)
                {
                    // Passes the decoded PharmId, PharmLogin and Location together with the pack
                    // and name identifiers to the ECP lookup.
                    var by = new GetAss { PharmId = i.PharmId, PharmLogin = i.PharmLogin,
                        PackId = i.PackId, PharmPackId = i.PharmPackId, TnId = i.TnId, DVId = i.DVId, Location = i.Location };
                    Ass_get.CheckECP_big(by).ForEach(x =>
                    {
                        resp.data.Add(x);
                    });

                }
                return resp;
            }
            catch (Exception e)
            {
                return new Response { code = "400", message = e.Message, title = "error", level = "error" };
            }
        }
    }
}
