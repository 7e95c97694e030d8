/*
 * Reads a pharmacy's assortment records from MongoDB and, in one method, lowers stock. Each method
 * builds a BSON filter from fields of a GetAss request, optionally applies skip and limit paging,
 * and returns the matching documents; any exception becomes null, or 0 for the count. Check and
 * Check_ECP_Mod query a per-pharmacy collection in ExternalServices.DB and decrypt three id fields
 * before returning, while the other queries use ExternalServices.DBForD. CheckFD writes instead of
 * reading: it subtracts the requested quantity from qty_free on one matching document and returns
 * null either way.
 */
using AUpload.Global.Models;
using AUpload.Upload.Mongo.Consts;
using AUpload.Upload.Mongo.Models;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace AUpload.Upload.Mongo.Methods
{
    public static class Ass_get
    {
        /// <summary>
        /// Returns null both when nothing matches and on any error, so callers cannot tell them
        /// apart; an empty list comes back only when documents match but the page skips past all of
        /// them.
        /// </summary>
        public static List<AssItemData> Check(GetAss getP)
        {
            try
            {
                IMongoDatabase DB = ExternalServices.DB;
                // The collection is named by the pharm id's string form, so pharm id 15 reads the
                // collection "15".
                var assortimentDb = DB.GetCollection<AssItemData>(getP.PharmId.ToString());
                var filter = new BsonDocument();
                // With no trade name, every document of the pharmacy matches. With one, trade_name
                // only has to contain it, in any case, so "aspirin" matches "Aspirin Cardio";
                // Regex.Escape makes characters such as "+" or "(" literal.
                if (getP.TradeName == null)
                    filter = new BsonDocument("pharm_id", getP.PharmId);
                else
                    filter = new BsonDocument("$and",
                        new BsonArray
                        {
                    new BsonDocument("pharm_id", getP.PharmId),
                    new BsonDocument("trade_name", new BsonRegularExpression(new Regex(Regex.Escape(getP.TradeName), RegexOptions.IgnoreCase)))
                        }
                    );
                var assortiment = new List<AssItemData>();
                // A SetLimit of 0 means no paging: the whole result is loaded and SetSkip is
                // ignored. SetSkip 20 with SetLimit 10 returns results 21 to 30 in server order,
                // since no sort is given.
                if (getP.SetLimit != 0)
                    assortiment = assortimentDb.Find(filter).Skip(getP.SetSkip).Limit(getP.SetLimit).ToList(CancellationToken.None);
                else
                    assortiment = assortimentDb.Find(filter).ToList(CancellationToken.None);
                // Counts every match of the filter regardless of paging, in a second round trip;
                // only this count chooses between the list and null.
                if (assortimentDb.Find(filter).CountDocuments(CancellationToken.None) > 0)
                {
                    foreach (var item in assortiment)
                    {
                        // The three ids are replaced in place by their decrypted values turned
                        // into strings; an exception on any item makes the whole call return null.
                        item.PackId = Config.Crypto.Decrypt(item.PackId).ToString();
                        item.DVId = Config.Crypto.Decrypt(item.DVId).ToString();
                        item.TnId = Config.Crypto.Decrypt(item.TnId).ToString();
                    }
                    return assortiment;
                }
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Runs the same steps as Check, with the same collection, filter, paging and decryption.
        /// </summary>
        public static List<AssItemData> Check_ECP_Mod(GetAss getP)
        {
            try
            {
                IMongoDatabase DB = ExternalServices.DB;
                var assortimentDb = DB.GetCollection<AssItemData>(getP.PharmId.ToString());
                var filter = new BsonDocument();
                if (getP.TradeName == null)
                    filter = new BsonDocument("pharm_id", getP.PharmId);
                else
                    filter = new BsonDocument("$and",
                        new BsonArray
                        {
                    new BsonDocument("pharm_id", getP.PharmId),
                    new BsonDocument("trade_name", new BsonRegularExpression(new Regex(Regex.Escape(getP.TradeName), RegexOptions.IgnoreCase)))
                        }
                    );
                var assortiment = new List<AssItemData>();
                if (getP.SetLimit != 0)
                    assortiment = assortimentDb.Find(filter).Skip(getP.SetSkip).Limit(getP.SetLimit).ToList(CancellationToken.None);
                else
                    assortiment = assortimentDb.Find(filter).ToList(CancellationToken.None);
                if (assortimentDb.Find(filter).CountDocuments(CancellationToken.None) > 0)
                {
                    foreach (var item in assortiment)
                    {
                        item.PackId = Config.Crypto.Decrypt(item.PackId).ToString();
                        item.DVId = Config.Crypto.Decrypt(item.DVId).ToString();
                        item.TnId = Config.Crypto.Decrypt(item.TnId).ToString();
                    }
                    return assortiment;
                }
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static List<AssItemData> CheckFD(GetAss getP)
        {
            try
            {
                // Uses the collection at Config.Collection[1] in DBForD, read as AssFD rather than
                // AssItemData.
                var assortimentDb = ExternalServices.DBForD.GetCollection<AssFD>(Config.Collection[1]);
                var filter = new BsonDocument();
                // Matches the pharm id together with fp_id taken from PackId, unless PharmPackId
                // is set, in which case pharm_pack_id replaces fp_id.
                if (getP.PharmPackId == null)
                    filter = new BsonDocument("$and",
                        new BsonArray
                        {
                    new BsonDocument("pharm_id", getP.PharmId),
                    new BsonDocument("fp_id", getP.PackId)
                        }
                    );
                else
                    filter = new BsonDocument("$and",
                                            new BsonArray
                                            {
                    new BsonDocument("pharm_id", getP.PharmId),
                    new BsonDocument("pharm_pack_id", getP.PharmPackId)
                                            }
                                            );
                var assortiment = new List<AssFD>();
                // The loaded page is not used afterwards; only the count below decides whether the
                // update runs.
                if (getP.SetLimit != 0)
                    assortiment = assortimentDb.Find(filter).Skip(getP.SetSkip).Limit(getP.SetLimit).ToList(CancellationToken.None);
                else
                    assortiment = assortimentDb.Find(filter).ToList(CancellationToken.None);
                if (assortimentDb.Find(filter).CountDocuments(CancellationToken.None) > 0)
                {
                    // UpdateOne changes just the first matching document, lowering qty_free by
                    // Quantity, so 5 with a Quantity of 2 becomes 3. Both branches return null, so
                    // the caller learns nothing about whether stock changed.
                    var update = Builders<AssFD>.Update.Inc("qty_free", -getP.Quantity);
                    assortimentDb.UpdateOne(filter, update);
                    return null;
                }
                else
                    return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static List<AssItemData> CheckFD_big(GetAss getP)
        {
            try
            {
                // Reads the collection at Config.Collection[0] in DBForD.
                var assortimentDb = ExternalServices.DBForD.GetCollection<AssItemData>(Config.Collection[0]);
                var filter = new BsonDocument();
                // Picks one of three filters: PackId without PharmPackId matches pharm_id and
                // fp_id; a set PharmPackId matches pharm_id and pharm_pack_id whatever PackId
                // holds; otherwise only pharm_id is matched.
                if (getP.PharmPackId == null && !string.IsNullOrEmpty(getP.PackId))
                    filter = new BsonDocument("$and",
                        new BsonArray
                        {
                    new BsonDocument("pharm_id", getP.PharmId),
                    new BsonDocument("fp_id", getP.PackId)
                        }
                    );
                else if (getP.PharmPackId != null)
                {
                    filter = new BsonDocument("$and",
                                            new BsonArray
                                            {
                    new BsonDocument("pharm_id", getP.PharmId),
                    new BsonDocument("pharm_pack_id", getP.PharmPackId)
                                            }
                                            );
                }
                else
                    filter = new BsonDocument("pharm_id", int.Parse(getP.PharmId.Value.ToString()));
                var assortiment = new List<AssItemData>();
                if (getP.SetLimit != 0)
                    assortiment = assortimentDb.Find(filter).Skip(getP.SetSkip).Limit(getP.SetLimit).ToList(CancellationToken.None);
                else
                    assortiment = assortimentDb.Find(filter).ToList(CancellationToken.None);
                // Unlike Check, this returns an empty list when nothing matches, and the ids are
                // left as stored.
                return assortiment;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static List<AssItemData> CheckECP_big(GetAss getP)
        {
            try
            {
                // Names the collection "assortiment" directly instead of taking it from
                // Config.Collection.
                var assortimentDb = ExternalServices.DBForD.GetCollection<AssItemData>("assortiment");
                // All six fields must match exactly; in MongoDB a null request field matches only
                // documents where that field is null or missing. Location is cast to long? so the
                // filter holds a 64-bit number.
                var filter = new BsonDocument("$and",
                                        new BsonArray
                                        {
                    new BsonDocument("pharm_id", int.Parse(getP.PharmId.Value.ToString())),
                    new BsonDocument("fp_id", getP.PackId),
                    new BsonDocument("pharm_login", getP.PharmLogin),
                    new BsonDocument("tn_id", getP.TnId),
                    new BsonDocument("dv_id", getP.DVId),
                    new BsonDocument("location", (long?)getP.Location)
                                        }
                                        );
                var assortiment = new List<AssItemData>();
                if (getP.SetLimit != 0)
                    assortiment = assortimentDb.Find(filter).Skip(getP.SetSkip).Limit(getP.SetLimit).ToList(CancellationToken.None);
                else
                    assortiment = assortimentDb.Find(filter).ToList(CancellationToken.None);
                return assortiment;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static List<AssItemData> CheckTn(GetAss getP)
        {
            try
            {
                // Applies no paging and no pharmacy filter, so it returns every document in the
                // collection with that tn_id.
                var assortimentDb = ExternalServices.DBForD.GetCollection<AssItemData>(Config.Collection[0]);
                return assortimentDb.Find(new BsonDocument("tn_id", getP.TnId)).ToList(CancellationToken.None);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Counts the documents in the pharmacy's own collection whose pharm_id equals the
        /// request's; an error returns 0, the same as an empty collection.
        /// </summary>
        public static long getCount(AssortmentItemData getP)
        {
            try
            {
                IMongoDatabase DB = ExternalServices.DB;
                var assortimentDb = DB.GetCollection<AssItemData>(getP.PharmId.ToString());
                var filter = new BsonDocument("pharm_id", (long?)getP.PharmId);
                return assortimentDb.Find(filter).CountDocuments(CancellationToken.None);
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
