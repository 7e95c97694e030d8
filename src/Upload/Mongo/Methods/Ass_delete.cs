/*
 * Deletes an assortment item's documents from Mongo and reports any failure as a returned
 * exception; null means success. Delete works on a collection named after the pharmacy id in
 * ExternalServices.DB. DeleteD works on two fixed collections in DBForD. Both pair pharm_id with
 * one key, chosen in this order: fp_id if PackId is non-empty, otherwise pharm_pack_id, otherwise
 * trade_name.
 */
using AUpload.Upload.Mongo.Consts;
using AUpload.Upload.Mongo.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Collections.Generic;

namespace AUpload.Upload.Mongo.Methods
{
    public static class Ass_delete
    {
        public static Exception Delete(AssItemData ass)
        {
            try
            {
                // The collection name is the text form of PharmId, so PharmId 42 targets
                // collection "42".
                var dbC = ExternalServices.DB.GetCollection<AssItemData>(ass.PharmId.ToString());

                var filter = new BsonDocument();
                // The three branches cover every case, so the empty starting filter is always
                // replaced. For example, PackId "" with PharmPackId null falls to the trade_name
                // branch.
                if (ass.PackId != null && ass.PackId!="")
                {
                    filter = new BsonDocument
                   {
                       {"$and",
                           new BsonArray{
                               new BsonDocument {{ "pharm_id", (long?)ass.PharmId } },
                               new BsonDocument("fp_id",ass.PackId)
                           }
                       }
                   };
                }
                else if (ass.PharmPackId != null && (ass.PackId == null|| ass.PackId == ""))
                {
                    filter = new BsonDocument{
                       {"$and",
                           new BsonArray{
                               new BsonDocument {{ "pharm_id", (long?)ass.PharmId } },
                               new BsonDocument("pharm_pack_id",ass.PharmPackId)
                           }
                       }
                   };
                }
                else if (ass.PharmPackId == null && (ass.PackId == null || ass.PackId == ""))
                {
                    filter = new BsonDocument{
                       {"$and",
                           new BsonArray{
                               new BsonDocument {{ "pharm_id", (long?)ass.PharmId } },
                               new BsonDocument("trade_name",ass.TradeName)
                           }
                       }
                   };
                }
                
                // DeleteMany runs only when the count finds at least one match. When nothing
                // matches, the method still returns null.
                if (dbC.Find(filter).CountDocuments() > 0)
                {
                    dbC.DeleteMany(filter);

                }
                return null;

            }
            catch (Exception e)
            {
                // Errors are returned, not rethrown, so the caller must check the result to notice
                // a failure.
                return e;
            }
        }

        // Removes the item from the PHTForSLF base's "assortiment" and "assortiment_small", matched as Delete matches.
        public static Exception DeleteD(AssItemData ass)
        {
            try
            {
                // An empty PackId counts as missing here, just as it does in Delete.
                var by = !string.IsNullOrEmpty(ass.PackId) ? new BsonDocument("fp_id", ass.PackId)
                    : ass.PharmPackId != null ? new BsonDocument("pharm_pack_id", ass.PharmPackId)
                    : new BsonDocument("trade_name", ass.TradeName);
                var filter = new BsonDocument("$and", new BsonArray { new BsonDocument("pharm_id", (long?)ass.PharmId), by });
                // The same filter is applied to both collections in turn. If the first delete
                // throws, the second collection is left untouched.
                foreach (var name in new[] { "assortiment", "assortiment_small" })
                    ExternalServices.DBForD.GetCollection<BsonDocument>(name).DeleteMany(filter);
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
