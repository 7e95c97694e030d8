/*
 * Keeps pharmacy assortment records in MongoDB in step with incoming items. Each method builds an
 * $and filter of pharm_id plus one key field, chosen from whichever identifiers the item carries,
 * reads the matches, and then inserts, updates qty, price or fp_id, or writes stock off. UpSert,
 * UpdateAss and UpdatePharmID work on the ExternalServices.DB collection named after the item's
 * PharmId, while the other methods work on the DBForD collections named by Config.Collection[0]
 * and Config.Collection[1]. UpdateAssToAss mirrors its changes into Collection[1] directly, and
 * WriteOff does so by calling WriteOffAssToAss on its single-record path. Every method catches its
 * own errors and returns null on success or an Exception otherwise, so callers must check the
 * return value.
 */
using AUpload.Global.Models;
using AUpload.Upload.Mongo.Consts;
using AUpload.Upload.Mongo.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Linq;

namespace AUpload.Upload.Mongo.Methods
{
    /// <summary>
    /// The helpers share no state between calls; each call resolves its collection and filter
    /// afresh from the item passed in.
    /// </summary>
    public static class Ass_upsert
    {
        /// <summary>
        /// Looks the item up in its pharmacy's collection and, if found, lowers the stored qty by
        /// the item's Quantity; otherwise the whole item is inserted as a new document. Example:
        /// stored qty 10 and incoming Quantity 3 give qty 7.
        /// </summary>
        public static Exception UpSert(AssItemData ass)
        {
            try
            {
                // The collection name is the PharmId value itself, so each pharm id has its own
                // collection; a null PharmId makes the .Value call below throw, and the catch
                // returns that exception.
                var collectionbranch = ExternalServices.DB.GetCollection<AssItemData>(ass.PharmId.ToString());// baza sotuv
                BsonDocument filterpharmid = new BsonDocument();
                // Key priority is fp_id when PackId is non-empty, then pharm_pack_id, then
                // trade_name; the three conditions together cover every combination, so the filter
                // is never left empty.
                if (ass.PackId != null && ass.PackId != "")
                {
                    // pharm_id is matched as an int parsed from PharmId; if the value does not fit
                    // in an int, int.Parse throws and the catch returns the exception.
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("fp_id", ass.PackId) });

                }
                else if (ass.PharmPackId != null && (ass.PackId == null || ass.PackId == ""))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("pharm_pack_id", ass.PharmPackId) });
                }
                else if (ass.PharmPackId == null && (ass.PackId == null || ass.PackId == ""))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("trade_name", ass.TradeName) });
                }
                // The list supplies the stored quantity; the count that follows is a second query
                // with the same filter.
                var result = collectionbranch.Find(filterpharmid).ToList();
                if (collectionbranch.Find(filterpharmid).CountDocuments() > 0)
                {
                    // Only result[0]'s qty is used, and UpdateOne changes a single document even
                    // when several match.
                    collectionbranch.UpdateOne(filterpharmid, Builders<AssItemData>.Update.Set("qty", result[0].Quantity - ass.Quantity));
                }
                else
                {
                    // The item is inserted as-is, so the new document starts with the incoming
                    // Quantity rather than a deduction from anything.
                    collectionbranch.InsertOne(ass);
                }
                return null;
            }
            catch (Exception ex)
            {
                // Errors are handed back instead of thrown, so a null return is the only sign of
                // success.
                return ex;
            }
        }
        /// <summary>
        /// Overwrites qty and/or price on matched records with the item's values, writing only the
        /// fields that differ, and inserts the item when nothing matches. Matching is by
        /// pharm_pack_id, or by trade_name when PharmPackId is null.
        /// </summary>
        public static Exception UpdateAss(AssItemData ass)
        {
            try
            {
                var collectionbranch = ExternalServices.DB.GetCollection<AssItemData>(ass.PharmId.ToString());// baza sotuv
                BsonDocument filterpharmid = new BsonDocument();
                // Unlike UpSert, PackId plays no part in matching here.
                if (ass.PharmPackId == null)
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("trade_name", ass.TradeName) });
                }
                else
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("pharm_pack_id", ass.PharmPackId) });
                }
                var result = collectionbranch.Find(filterpharmid).ToList();
                if (collectionbranch.Find(filterpharmid).CountDocuments() > 0)
                {
                    var update = Builders<AssItemData>.Update.Set("qty", ass.Quantity);
                    // Each matched record is compared against the incoming values, but every
                    // UpdateOne below reuses the pharm_id filter rather than that record's _id.
                    foreach (var item in result)
                    {
                        // Example: stored qty 5 and price 10.0, incoming qty 7 and price 10.0, so
                        // only qty is set to 7; if quantity and price are both already equal,
                        // nothing is written.
                        if (item.Quantity != ass.Quantity && item.SellingPrice == ass.SellingPrice)
                        {

                            update = Builders<AssItemData>.Update.Set("qty", ass.Quantity);

                            collectionbranch.UpdateOne(filterpharmid, update);
                        }
                        else if (item.SellingPrice != ass.SellingPrice && item.Quantity == ass.Quantity)
                        {

                            update = Builders<AssItemData>.Update.Set("price", ass.SellingPrice);

                            collectionbranch.UpdateOne(filterpharmid, update);
                        }
                        else if (item.Quantity != ass.Quantity && item.SellingPrice != ass.SellingPrice)
                        {
                            // When both fields differ they go out as two separate UpdateOne calls,
                            // so a failure after the first leaves qty changed and price unchanged.
                            var update1 = Builders<AssItemData>.Update.Set("qty", ass.Quantity);
                            var update2 = Builders<AssItemData>.Update.Set("price", ass.SellingPrice);

                            collectionbranch.UpdateOne(filterpharmid, update1);
                            collectionbranch.UpdateOne(filterpharmid, update2);
                        }

                    }
                }
                else
                {
                    // No match: the item is inserted as a new document.
                    collectionbranch.InsertOne(ass);
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Applies the same compare-and-overwrite logic as UpdateAss to AssFD records in the DBForD
        /// collection named by Config.Collection[1]. When PharmPackId is null, the fallback key is
        /// fp_id taken from FPId instead of trade_name.
        /// </summary>
        public static Exception UpdateAssFD(AssFD ass)
        {
            try
            {
                var collectionbranch = ExternalServices.DBForD.GetCollection<AssFD>(Config.Collection[1]);// baza sotuv
                BsonDocument filterpharmid = new BsonDocument();
                if (ass.PharmPackId == null)
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("fp_id", ass.FPId) });
                }
                else
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("pharm_pack_id", ass.PharmPackId) });
                }
                var result = collectionbranch.Find(filterpharmid).ToList();
                if (collectionbranch.Find(filterpharmid).CountDocuments() > 0)
                {
                    var update = Builders<AssFD>.Update.Set("qty", ass.Quantity);
                    foreach (var item in result)
                    {
                        if (item.Quantity != ass.Quantity && item.SellingPrice == ass.SellingPrice)
                        {

                            update = Builders<AssFD>.Update.Set("qty", ass.Quantity);

                            collectionbranch.UpdateOne(filterpharmid, update);
                        }
                        else if (item.SellingPrice != ass.SellingPrice && item.Quantity == ass.Quantity)
                        {

                            update = Builders<AssFD>.Update.Set("price", ass.SellingPrice);

                            collectionbranch.UpdateOne(filterpharmid, update);
                        }
                        else if (item.Quantity != ass.Quantity && item.SellingPrice != ass.SellingPrice)
                        {
                            var update1 = Builders<AssFD>.Update.Set("qty", ass.Quantity);
                            var update2 = Builders<AssFD>.Update.Set("price", ass.SellingPrice);

                            collectionbranch.UpdateOne(filterpharmid, update1);
                            collectionbranch.UpdateOne(filterpharmid, update2);
                        }

                    }
                }
                else
                {
                    collectionbranch.InsertOne(ass);
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }
        /// <summary>
        /// Brings qty and price of matching records in Config.Collection[0] in line with the item,
        /// then applies the same new values to each matched record's counterpart in
        /// Config.Collection[1]. If nothing matches in Collection[0], the item is inserted there
        /// and Collection[1] is not touched.
        /// </summary>
        public static Exception UpdateAssToAss(AssItemData ass)
        {
            try
            {
                // Collection[0] holds the AssItemData records; Collection[1], opened per record
                // below, holds the AssFD counterparts.
                var collectionbranch = ExternalServices.DBForD.GetCollection<AssItemData>(Config.Collection[0]);// baza sotuv
                BsonDocument filterpharmid = new BsonDocument();
                // Priority is trade_name when PharmPackId is null and TradeName is set, then
                // pharm_pack_id when PharmPackId is non-empty, otherwise fp_id from PackId; an
                // empty but non-null PharmPackId with a TradeName therefore falls through to
                // fp_id.
                if (ass.PharmPackId == null && !string.IsNullOrEmpty(ass.TradeName))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("trade_name", ass.TradeName) });
                }
                else if (!string.IsNullOrEmpty(ass.PharmPackId))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("pharm_pack_id", ass.PharmPackId) });
                }
                else
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("fp_id", ass.PackId) });
                }
                var result = collectionbranch.Find(filterpharmid).ToList();
                if (collectionbranch.Find(filterpharmid).CountDocuments() > 0)
                {
                    var update = Builders<AssItemData>.Update.Set("qty", ass.Quantity);
                    // result holds the documents as read before the updates below, so item.PackId,
                    // item.QuantityFree and item.SellingPrice used in the Collection[1] lookups
                    // are the old values.
                    foreach (var item in result)
                    {
                        var collectiondepo = ExternalServices.DBForD.GetCollection<AssFD>(Config.Collection[1]);// baza sotuv
                        // The order differs from UpdateAss: the case where both fields differ is
                        // tested first, so each later branch needs to check only one field.
                        // Example: stored qty 4 and price 2.5, incoming qty 4 and price 3.0, so
                        // only price is set to 3.0.
                        if (item.Quantity != ass.Quantity && item.SellingPrice != ass.SellingPrice)
                        {
                            var update1 = Builders<AssItemData>.Update.Set("qty", ass.Quantity);
                            var update2 = Builders<AssItemData>.Update.Set("price", ass.SellingPrice);

                            collectionbranch.UpdateOne(filterpharmid, update1);
                            collectionbranch.UpdateOne(filterpharmid, update2);
                        }
                        else if (item.SellingPrice != ass.SellingPrice)
                        {

                            update = Builders<AssItemData>.Update.Set("price", ass.SellingPrice);

                            collectionbranch.UpdateOne(filterpharmid, update);
                        }
                        else if (item.Quantity != ass.Quantity)
                        {

                            update = Builders<AssItemData>.Update.Set("qty", ass.Quantity);

                            collectionbranch.UpdateOne(filterpharmid, update);
                        }

                        //delta plus fd


                        BsonDocument filterD = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("fp_id", item.PackId), new BsonDocument("qty_free", item.QuantityFree) });
                        // The counterpart in Collection[1] is matched by pharm id, the record's
                        // fp_id and its qty_free value; the list is built first so that the count
                        // query below runs only when the list is empty.
                        var result1 = collectiondepo.Find(filterD).ToList();
                        // With a non-empty list the || short-circuits and CountDocuments is
                        // skipped.
                        if (result1.Count > 0 || (collectiondepo.Find(filterD).CountDocuments() > 0))
                        {
                            var updateD = Builders<AssFD>.Update.Set("qty", ass.Quantity);
                            // Each counterpart is compared with the incoming item, not with the
                            // Collection[0] record, using the same three-way choice between qty
                            // and price.
                            foreach (var resultD in result1)
                            {

                                if (resultD.Quantity != ass.Quantity && resultD.SellingPrice != ass.SellingPrice)
                                {
                                    var update1 = Builders<AssFD>.Update.Set("qty", ass.Quantity);
                                    var update2 = Builders<AssFD>.Update.Set("price", ass.SellingPrice);

                                    collectiondepo.UpdateOne(filterD, update1);
                                    collectiondepo.UpdateOne(filterD, update2);
                                }
                                else if (resultD.SellingPrice != ass.SellingPrice)
                                {

                                    updateD = Builders<AssFD>.Update.Set("price", ass.SellingPrice);

                                    collectiondepo.UpdateOne(filterD, updateD);
                                }
                                else if (resultD.Quantity != ass.Quantity)
                                {

                                    updateD = Builders<AssFD>.Update.Set("qty", ass.Quantity);

                                    collectiondepo.UpdateOne(filterD, updateD);
                                }


                            }
                        }
                        else
                        {
                            // Fallback when no counterpart has the same qty_free: match on fp_id
                            // and the record's pre-update price instead, cast to double? so that
                            // it is compared as a BSON double.
                            BsonDocument filterDnew = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("fp_id", item.PackId), new BsonDocument("price", (double?)item.SellingPrice) });
                            var result1new = collectiondepo.Find(filterDnew).ToList();
                            // If this fallback also finds nothing, no counterpart is created and
                            // Collection[1] stays unchanged for this record.
                            if (result1new.Count > 0 || (collectiondepo.Find(filterDnew).CountDocuments() > 0))
                            {
                                var updateD = Builders<AssFD>.Update.Set("qty", ass.Quantity);


                                foreach (var resultD in result1new)
                                {

                                    if (resultD.Quantity != ass.Quantity && resultD.SellingPrice != ass.SellingPrice)
                                    {
                                        var update1 = Builders<AssFD>.Update.Set("qty", ass.Quantity);
                                        var update2 = Builders<AssFD>.Update.Set("price", ass.SellingPrice);

                                        collectiondepo.UpdateOne(filterDnew, update1);
                                        collectiondepo.UpdateOne(filterDnew, update2);
                                    }
                                    else if (resultD.SellingPrice != ass.SellingPrice)
                                    {

                                        updateD = Builders<AssFD>.Update.Set("price", ass.SellingPrice);

                                        collectiondepo.UpdateOne(filterDnew, updateD);
                                    }
                                    else if (resultD.Quantity != ass.Quantity)
                                    {

                                        updateD = Builders<AssFD>.Update.Set("qty", ass.Quantity);

                                        collectiondepo.UpdateOne(filterDnew, updateD);
                                    }
                                }
                            }
                        }

                    }

                }
                else
                {
                    // The item is inserted only into Collection[0]; mirroring into Collection[1]
                    // happens only for records that already existed.
                    collectionbranch.InsertOne(ass);
                }

                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Deducts the item's Quantity from stock in Config.Collection[1]: from one record when
        /// that record has enough non-free stock, otherwise spread over the qty_free of all
        /// matches. Returns a "NotEnough of" exception when no record matches or the combined
        /// qty_free falls short.
        /// </summary>
        public static Exception WriteOffAssToAss(AssFD ass)
        {
            try
            {
                IMongoCollection<AssFD> collectionbranch;
                // A failed GetCollection is tried once more with the same arguments; a second
                // failure goes to the outer catch.
                try
                {
                    collectionbranch = ExternalServices.DBForD.GetCollection<AssFD>(Config.Collection[1]);
                }
                catch
                {
                    collectionbranch = ExternalServices.DBForD.GetCollection<AssFD>(Config.Collection[1]);
                }
                BsonDocument filterpharmid = new BsonDocument();
                // Priority is pharm_pack_id, then fp_id, tn_id and dv_id. The last three also
                // require price to equal SellingPrice when it is set; otherwise an empty document
                // goes into the $and, which adds no condition. With none of the four identifiers
                // set, the filter stays empty.
                if (!string.IsNullOrEmpty(ass.PharmPackId))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("pharm_pack_id", ass.PharmPackId) });
                }
                else if (!string.IsNullOrEmpty(ass.PackId))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("fp_id", ass.PackId), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                }
                else if (!string.IsNullOrEmpty(ass.TnId))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("tn_id", ass.TnId), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                }
                else if (!string.IsNullOrEmpty(ass.DVId))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("dv_id", ass.DVId), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                }


                // True only when the first branch chose pharm_pack_id, found by searching the
                // filter's text for the field name.
                var containpharmpack = filterpharmid.ToString().Contains("pharm_pack_id");
                // When matching by pharm_pack_id finds nothing, the filter is rebuilt from the
                // next available identifier (fp_id, tn_id or dv_id, with the optional price); if
                // none is set, the pharm_pack_id filter is kept and the check below fails.
                if (collectionbranch.Find(filterpharmid).CountDocuments() == 0 && containpharmpack)
                { //create
                    if (!string.IsNullOrEmpty(ass.PackId))
                    {
                        filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("fp_id", ass.PackId), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                    }
                    else if (!string.IsNullOrEmpty(ass.TnId))
                    {
                        filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("tn_id", ass.TnId), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                    }
                    else if (!string.IsNullOrEmpty(ass.DVId))
                    {
                        filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("dv_id", ass.DVId), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                    }

                }
                bool flag = false;
                // ElementCount is zero only for the empty filter left when the item has no
                // identifier, so such an item is reported as NotEnough.
                if (collectionbranch.Find(filterpharmid).CountDocuments() > 0 && filterpharmid.ElementCount > 0)
                {
                    var result = collectionbranch.Find(filterpharmid).ToList();
                    foreach (var item in result)
                    {
                        // A record qualifies when its non-free stock (qty minus qty_free) covers
                        // the request; if either quantity is null, the difference is null and the
                        // comparison is false. Example: qty 10, qty_free 3 and a request of 5 give
                        // 7 ≥ 5, so qty becomes 5.
                        if (item.Quantity - item.QuantityFree >= ass.Quantity &&
                            (item.Quantity - item.QuantityFree) is not null)

                        {
                            
                             var update = Builders<AssFD>.Update.Set("qty_free", item.QuantityFree - ass.QuantityFree);
                            var update2 = Builders<AssFD>.Update.Set("qty", item.Quantity - ass.Quantity);
                            // The write is narrowed to this record's _id, so the deduction reaches
                            // the qualifying document and not whichever document the broader
                            // filter matches first.
                            filterpharmid = new BsonDocument("_id", item._id);
                            collectionbranch.UpdateOne(filterpharmid, update2);
                            flag = true;
                            // Only the first qualifying record is charged.
                            break;
                        }
                    }

                    if (!flag)
                    {
                        // Fallback: the request is spread over the matches' qty_free, with a null
                        // qty_free counted as 0.
                        long sumquantityfree = result.Sum(x => x.QuantityFree ?? 0);
                        // A null Quantity makes this comparison false and leads to NotEnough.
                        if (sumquantityfree >= ass.Quantity && ass.Quantity is not null)
                        {
                            flag = true;
                            foreach (var item in result)
                            {

                                // Example: a request of 6 against matches with qty_free 4 and 5
                                // takes 4 from the first (2 still owed), then 2 from the second,
                                // and 0 from any later record; each take lowers both qty and
                                // qty_free of its record.
                                var take = Math.Min(ass.Quantity.Value, item.QuantityFree ?? 0);
                                var update = Builders<AssFD>.Update.Set("qty", item.Quantity - take);
                                var update2 = Builders<AssFD>.Update.Set("qty_free", item.QuantityFree - take);
                                // Quantity on the passed object is reduced in place, so the
                                // caller's item ends up holding the amount not yet distributed.
                                ass.Quantity = ass.Quantity - take;
                                filterpharmid = new BsonDocument("_id", item._id);


                                // qty and qty_free are written by two separate updates on the same
                                // _id.
                                collectionbranch.UpdateOne(filterpharmid, update);
                                collectionbranch.UpdateOne(filterpharmid, update2);

                            }
                        }
                        else
                        {
                            // The message uses the first non-null of PharmPackId, PackId and TnId;
                            // DVId is never included.
                            return new Exception("NotEnough of " + (ass.PharmPackId ?? ass.PackId ?? ass.TnId));
                        }
                    }
                }
                else
                {
                    return new Exception("NotEnough of " + (ass.PharmPackId ?? ass.PackId ?? ass.TnId));
                }
                return null;
            }
            catch (Exception ex) { return ex; }
        }

        /// <summary>
        /// Applies the write-off rules of WriteOffAssToAss to AssItemData records in
        /// Config.Collection[0], with trade_name as an extra key between tn_id and dv_id. After a
        /// single-record deduction, it also calls WriteOffAssToAss for the matching Collection[1]
        /// record.
        /// </summary>
        public static Exception WriteOff(AssItemData ass)
        {
            try
            {
                var collectionbranch = ExternalServices.DBForD.GetCollection<AssItemData>(Config.Collection[0]);
                BsonDocument filterpharmid = new BsonDocument();
                // Priority is pharm_pack_id, fp_id, tn_id, trade_name, then dv_id; every key
                // except pharm_pack_id also matches price when SellingPrice is set, and there is
                // no second pass when the pharm_pack_id lookup finds nothing.
                if (!string.IsNullOrEmpty(ass.PharmPackId))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("pharm_pack_id", ass.PharmPackId) });
                }
                else if (!string.IsNullOrEmpty(ass.PackId))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("fp_id", ass.PackId), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                }
                else if (!string.IsNullOrEmpty(ass.TnId))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("tn_id", ass.TnId), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                }
                else if (!string.IsNullOrEmpty(ass.TradeName))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("trade_name", ass.TradeName), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                }
                else if (!string.IsNullOrEmpty(ass.DVId))
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("dv_id", ass.DVId), ass.SellingPrice != null ? new BsonDocument("price", (double?)ass.SellingPrice) : new BsonDocument() });
                }
                var result = collectionbranch.Find(filterpharmid).ToList();
                bool flag = false;
                if (collectionbranch.Find(filterpharmid).CountDocuments() > 0)
                {

                    foreach (var item in result)
                    {
                        // Same single-record test as in WriteOffAssToAss: the non-free stock must
                        // cover the request.
                        if (item.Quantity - item.QuantityFree >= ass.Quantity &&
                            (item.Quantity - item.QuantityFree) is not null)
                        {
                            var update = Builders<AssItemData>.Update.Set("qty_free", item.QuantityFree - ass.QuantityFree);
                            var update2 = Builders<AssItemData>.Update.Set("qty", item.Quantity - ass.Quantity);
                            // _id on AssItemData is a string, so it is parsed into an ObjectId; a
                            // malformed value throws, and the catch returns the exception.
                            filterpharmid = new BsonDocument("_id", ObjectId.Parse(item._id));

                            collectionbranch.UpdateOne(filterpharmid, update2);
                            // Mirrors the deduction onto Collection[1] using the record's
                            // identifiers and price; no quantity is set on the new AssFD, and the
                            // returned Exception is discarded, so WriteOff's result does not
                            // reflect it.
                            WriteOffAssToAss(new AssFD
                            {
                                PharmPackId = item.PharmPackId,
                                PharmId = item.PharmId,
                                FPId = item.PackId,
                                TnId = item.TnId,
                                DVId = item.DVId,
                                SellingPrice = item.SellingPrice
                            });
                            flag = true;
                            break;
                        }
                    }

                    // When no single record suffices, the qty_free pool is used as in
                    // WriteOffAssToAss; this path makes no call into Collection[1].
                    if (!flag)
                    {
                        long sumquantityfree = result.Sum(x => x.QuantityFree ?? 0);
                        if (sumquantityfree >= ass.Quantity && ass.Quantity is not null)
                        {
                            flag = true;
                            foreach (var item in result)
                            {
                                // Each match gives up at most its own qty_free from what is still
                                // owed, and the amount owed on the passed item shrinks as the loop
                                // goes.
                                var take = Math.Min(ass.Quantity.Value, item.QuantityFree ?? 0);
                                var update = Builders<AssItemData>.Update.Set("qty", item.Quantity - take);
                                var update2 = Builders<AssItemData>.Update.Set("qty_free", item.QuantityFree - take);
                                ass.Quantity = ass.Quantity - take;
                                filterpharmid = new BsonDocument("_id", ObjectId.Parse(item._id));

                                collectionbranch.UpdateOne(filterpharmid, update);
                                collectionbranch.UpdateOne(filterpharmid, update2);

                            }
                        }
                        else
                        {
                            return new Exception("NotEnough of " + (ass.PharmPackId ?? ass.PackId ?? ass.TnId));

                        }
                    }
                }
                else
                {
                    return new Exception("NotEnough of " + (ass.PharmPackId ?? ass.PackId ?? ass.TnId));

                }
                return null;
            }
            catch (Exception ex) { return ex; }

        }

        /// <summary>
        /// Sets fp_id on matched records to the item's PackId when it differs, or inserts the item
        /// when no record matches. Matching is by pharm_pack_id, or by trade_name when PharmPackId
        /// is null, in the collection named after PharmId.
        /// </summary>
        public static Exception UpdatePharmID(AssItemData ass)
        {
            try
            {
                var collectionbranch = ExternalServices.DB.GetCollection<AssItemData>(ass.PharmId.ToString());// baza sotuv
                BsonDocument filterpharmid = new BsonDocument();
                if (ass.PharmPackId == null)
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("trade_name", ass.TradeName) });
                }
                else
                {
                    filterpharmid = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", int.Parse(ass.PharmId.Value.ToString())), new BsonDocument("pharm_pack_id", ass.PharmPackId) });
                }
                var result = collectionbranch.Find(filterpharmid).ToList();
                if (collectionbranch.Find(filterpharmid).CountDocuments() > 0)
                {
                    // The same fp_id update is sent for every match whose PackId differs.
                    var update = Builders<AssItemData>.Update.Set("fp_id", ass.PackId);
                    foreach (var item in result)
                    {
                        // A record with no PackId but with a PackID2 is compared using PackID2;
                        // this substitution happens in memory only and is not written back.
                        if (item.PackId == null && item.PackID2 != null) item.PackId = item.PackID2;
                        if (item.PackId != ass.PackId)
                        {

                            // UpdateOne uses the shared filter, so each call changes one matching
                            // document, which need not be this item.
                            collectionbranch.UpdateOne(filterpharmid, update);
                        }
                    }
                }
                else
                {
                    // No match: the item is inserted as-is.
                    collectionbranch.InsertOne(ass);
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }
    }
}
