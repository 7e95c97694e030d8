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
                var dbC = ExternalServices.DB.GetCollection<AssItemData>(ass.PharmId.ToString());

                var filter = new BsonDocument();
                if (ass.PackId != null && ass.PackId!="")
                {
                    filter = new BsonDocument
                   {
                       {"$and",
                           new BsonArray{
                               new BsonDocument {{ "PharmId", (long?)ass.PharmId } },
                               new BsonDocument("PackId",ass.PackId)
                           }
                       }
                   };
                }
                else if (ass.PharmPackId != null && (ass.PackId == null|| ass.PackId == ""))
                {
                    filter = new BsonDocument{
                       {"$and",
                           new BsonArray{
                               new BsonDocument {{ "PharmId", (long?)ass.PharmId } },
                               new BsonDocument("PharmPackId",ass.PharmPackId)
                           }
                       }
                   };
                }
                else if (ass.PharmPackId == null && (ass.PackId == null || ass.PackId == ""))
                {
                    filter = new BsonDocument{
                       {"$and",
                           new BsonArray{
                               new BsonDocument {{ "PharmId", (long?)ass.PharmId } },
                               new BsonDocument("TradeName",ass.TradeName)
                           }
                       }
                   };
                }
                
                List<AssItemData> f = dbC.Find(filter).ToList();
                if (dbC.Find(filter).CountDocuments() > 0)
                {
                    dbC.DeleteMany(filter);

                }
                return null;

            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
