/*
 * Writes assortment items to MongoDB, keyed by the pair of pharm_pack_id and pharm_id. Single-item
 * methods look for documents with that pair and either hand the item to Ass_upsert for update or
 * insert it. The FD variants do the same against the second configured collection with the AssFD
 * shape. Batch methods convert the whole list through a JSON round trip, try one bulk insert, and
 * fall back to the single-item path when matching documents exist or the bulk insert throws.
 * Errors come back as Exception values with null meaning success, and the Async wrappers run the
 * synchronous methods on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AUpload.Global.Models;
using AUpload.Upload.Mongo.Consts;
using AUpload.Upload.Mongo.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json;

namespace AUpload.Upload.Mongo.Methods;

public static class Ass_Insert
{
    /// <summary>
    /// The filter needs both keys to match, so a document with the same pharm_id but another
    /// pharm_pack_id counts as absent and the item is inserted.
    /// </summary>
    public static Exception InSert(AssortmentItemData ass)
    {
        try
        {
            var collection = ExternalServices.DBForD.GetCollection<AssItemData>(Config.Collection[0]);
            var filter1 = new BsonDocument(
                "$and",
                new BsonArray
                {
                        new BsonDocument("pharm_pack_id", ass.PharmPackId),
                        new BsonDocument("pharm_id", ass.PharmId)
                }
            );
            var qw = collection.Find(filter1).ToList();
            if (collection.Find(filter1).CountDocuments() > 0)
            {
                // UpdateAss runs once per matching document, each time with a fresh copy of ass,
                // so two matches mean two identical update calls.
                foreach (var i in qw)
                {
                    // Serializing and deserializing maps AssortmentItemData onto AssItemData by
                    // JSON property names; properties with no counterpart are ignored by
                    // Newtonsoft's default settings.
                    var Ass2 = JsonConvert.DeserializeObject<AssItemData>(JsonConvert.SerializeObject(ass));
                    Ass_upsert.UpdateAss(Ass2);
                }
            }
            else
            {
                var Ass = JsonConvert.DeserializeObject<AssItemData>(JsonConvert.SerializeObject(ass));
                collection.InsertOne(Ass);
            }
            return null;
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    /// <summary>
    /// Same lookup, update and insert flow as InSert, on the same first collection of DBForD.
    /// </summary>
    public static Exception InSertToAss(AssortmentItemData ass)
    {
        try
        {
            var collection = ExternalServices.DBForD.GetCollection<AssItemData>(Config.Collection[0]);
            var filter1 = new BsonDocument(
                "$and",
                new BsonArray
                {
                        new BsonDocument("pharm_pack_id", ass.PharmPackId),
                        new BsonDocument("pharm_id", ass.PharmId)
                }
            );
            var qw = collection.Find(filter1).ToList();
            if (collection.Find(filter1).CountDocuments() > 0)
            {
                foreach (var i in qw)
                {
                    var Ass2 = JsonConvert.DeserializeObject<AssItemData>(JsonConvert.SerializeObject(ass));
                    Ass_upsert.UpdateAss(Ass2);
                }
            }
            else
            {
                var Ass = JsonConvert.DeserializeObject<AssItemData>(JsonConvert.SerializeObject(ass));
                collection.InsertOne(Ass);

            }
            return null;
        }
        catch (Exception ex)
        {
            return ex;
        }
    }
    /// <summary>
    /// The AssFD object needs no conversion, so the caller's instance goes straight to UpdateAssFD
    /// or InsertOne in the second collection.
    /// </summary>
    public static Exception InSertToAssFD(AssFD ass)
    {
        try
        {
            var collection = ExternalServices.DBForD.GetCollection<AssFD>(Config.Collection[1]);
            var filter1 = new BsonDocument(
                "$and",
                new BsonArray
                {
                        new BsonDocument("pharm_pack_id", ass.PharmPackId),
                        new BsonDocument("pharm_id", ass.PharmId)
                }
            );
            var qw = collection.Find(filter1).ToList();
            if (collection.Find(filter1).CountDocuments() > 0)
            {
                foreach (var i in qw)
                {
                    Ass_upsert.UpdateAssFD(ass);
                }
            }
            else
            {
                collection.InsertOne(ass);
            }
            return null;
        }
        catch (Exception ex)
        {
            return ex;
        }
    }
    /// <summary>
    /// Failures inside InSert already come back as its return value; an exception escaping the task
    /// is turned into null here, the same value that means success.
    /// </summary>
    public static async Task<Exception> InSertAsync(AssortmentItemData ass)
    {
        try
        {
            return await Task.Run(() => InSert(ass));
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static async Task<Exception> InSertToAssAsync(AssortmentItemData ass)
    {
        try
        {
            return await Task.Run(() => InSertToAss(ass));
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static async Task<Exception> InSertToAssAsyncFD(AssFD ass)
    {
        try
        {
            return await Task.Run(() => InSertToAssFD(ass));
        }
        catch (Exception)
        {
            return null;
        }
    }
    /// <summary>
    /// Unlike the other methods this one queries ExternalServices.DB. Lass[0] is read before the
    /// try, so an empty list throws to the caller instead of being returned.
    /// </summary>
    public static Exception ButchInSert(List<AssortmentItemData> Lass)
    {
        var Lass1 = JsonConvert.DeserializeObject<List<AssItemData>>(JsonConvert.SerializeObject(Lass));
        // The first item is the only sample: if its price changed in the JSON round trip, for
        // example 12.50 becoming 0, every price is copied across by index, which relies on both
        // lists having the same order and count.
        if (Lass[0].SellingPrice != Lass1[0].SellingPrice)
        {
            for (int i = 0; i < Lass.Count; i++)
            {
                Lass1[i].SellingPrice = Lass[i].SellingPrice;
            }
        }
        try
        {
            var collection = ExternalServices.DB.GetCollection<AssItemData>(Config.Collection[0]);

            // One $or of per-item $and pairs answers whether any item already exists; items (P1,A)
            // and (P2,B) give $or [{$and [P1,A]}, {$and [P2,B]}].
            var filter1 = new BsonDocument("$or", new BsonArray(Lass1.Select(x => new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_pack_id", x.PharmPackId) ,
            new BsonDocument("pharm_id", x.PharmId) }))));
            if (collection.Find(filter1).CountDocuments() > 0)
            {
                // If even one item exists, every item, new ones included, goes through
                // InSertAsync; the returned tasks are not awaited, so null is returned before they
                // finish.
                foreach (var i in Lass)
                {
                    InSertAsync(i);
                }
                return null;
            }
            else
            {
                // All-new batch: a single InsertMany with the converted list.
                collection.InsertMany(Lass1);
            }
            return null;
        }
        catch (Exception ex)
        {
            return ex;
        }
    }
    public static async Task<Exception> ButchInSertAsync(List<AssortmentItemData> ass)
    {
        try
        {
            return await Task.Run(() => ButchInSert(ass));
        }
        catch (Exception)
        {
            return null;
        }
    }
    /// <summary>
    /// Bulk path for both collections: insert into the first collection, then mirror into the AssFD
    /// collection, whose returned exception is not checked.
    /// </summary>
    public static Exception ButchInSertToAss(List<AssortmentItemData> Lass)
    {
        var Lass1 = JsonConvert.DeserializeObject<List<AssItemData>>(JsonConvert.SerializeObject(Lass));
        var collection = ExternalServices.DBForD.GetCollection<AssItemData>(Config.Collection[0]);
        if (Lass[0].SellingPrice != Lass1[0].SellingPrice)
        {
            for (int i = 0; i < Lass.Count; i++)
            {
                Lass1[i].SellingPrice = Lass[i].SellingPrice;
            }
        }
        try
        {
            // If InsertMany throws, ButchInSertToAssFD is skipped and the catch below reprocesses
            // the batch item by item.
            collection.InsertMany(Lass1);
            ButchInSertToAssFD(Lass);

            return null;
        }
        catch (Exception)
        {
            try
            {
                // Only items whose key pair is found in the first collection go on; each is
                // converted to AssortmentItemData and to AssFD and sent through both single-item
                // paths without waiting for them.
                foreach (var i in Lass1)
                {
                    var filter11 = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_pack_id", i.PharmPackId) ,
                    new BsonDocument("pharm_id", i.PharmId) });

                    if (collection.Find(filter11).CountDocuments() > 0)
                    {

                        var Ass2q = JsonConvert.DeserializeObject<AssortmentItemData>(JsonConvert.SerializeObject(i));
                        InSertToAssAsync(Ass2q);
                        var Ass3q = JsonConvert.DeserializeObject<AssFD>(JsonConvert.SerializeObject(i));
                        InSertToAssAsyncFD(Ass3q);
                    }
                }
                return null;
            }
            catch (Exception ex1) { return ex1; }

        }
    }
    /// <summary>
    /// Same bulk-then-fallback scheme for the AssFD collection alone, with the same SellingPrice
    /// carry-over and the same need for a non-empty list.
    /// </summary>
    public static Exception ButchInSertToAssFD(List<AssortmentItemData> Lass)
    {
        var Lass1 = JsonConvert.DeserializeObject<List<AssFD>>(JsonConvert.SerializeObject(Lass));
        var collection = ExternalServices.DBForD.GetCollection<AssFD>(Config.Collection[1]);
        if (Lass[0].SellingPrice != Lass1[0].SellingPrice)
        {
            for (int i = 0; i < Lass.Count; i++)
            {
                Lass1[i].SellingPrice = Lass[i].SellingPrice;

            }
        }
        try
        {
            collection.InsertMany(Lass1);

            return null;
        }
        catch (Exception)
        {
            try
            {
                foreach (var i in Lass1)
                {
                    var filter11 = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_pack_id", i.PharmPackId) ,
                    new BsonDocument("pharm_id", i.PharmId) });

                    if (collection.Find(filter11).CountDocuments() > 0)
                    {
                        // Found items are updated through InSertToAssFD on the thread pool; items
                        // not found are left out.
                        InSertToAssAsyncFD(i);
                    }
                }
                return null;
            }
            catch (Exception ex1) { return ex1; }

        }
    }
    /// <summary>
    /// An exception thrown inside ButchInSertToAss, such as an empty list failing at Lass[0], comes
    /// back as null.
    /// </summary>
    public static async Task<Exception> ButchInSertToAssAsync(List<AssortmentItemData> ass)
    {
        try
        {
            return await Task.Run(() => ButchInSertToAss(ass));
        }
        catch (Exception)
        {
            return null;
        }
    }
    /// <summary>
    /// Same wrapping for the AssFD batch, with the same null result on a thrown exception.
    /// </summary>
    public static async Task<Exception> ButchInSertToAssAsyncFD(List<AssortmentItemData> ass)
    {
        try
        {
            return await Task.Run(() => ButchInSertToAssFD(ass));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
