/*
 * Lazily connects to MongoDB and hands out two databases: one named by configuration and one
 * always named "PHTForSLF". Both properties share a single MongoClient through Get, so whichever
 * property is read first opens the connection. On its first read, each property registers
 * automatic BSON class maps and takes a snapshot of the existing collection names. It then creates
 * any configured collection that is missing, giving it non-unique ascending indexes on Barcode,
 * PharmId, PharmPackId and TradeName. The fixed database also gets "assortiment" and an
 * "assortiment_small" collection of AssFD documents indexed on eleven fields.
 */
using AUpload.Global.Models;
using MongoDB.Driver;
using System.Linq;
using System.Collections.Generic;
using MongoDB.Bson.Serialization;

namespace AUpload.Upload.Mongo.Consts
{
    public static class ExternalServices
    {
        /// <summary>
        /// Shared by DB and DBForD; created once by Get and reused afterwards.
        /// </summary>
        private static MongoClient _client;
        /// <summary>
        /// Null until DB is first read; setting it is what stops the collection setup from running
        /// again.
        /// </summary>
        private static IMongoDatabase _db;
        /// <summary>
        /// Null until DBForD is first read; it plays the same role as _db for the fixed database.
        /// </summary>
        private static IMongoDatabase _dbForD;

        /// <summary>
        /// Returns the cached client, or builds one from the Config.MongoDb connection string on
        /// the first call. A later change to Config.MongoDb has no effect once the client exists.
        /// </summary>
        private static MongoClient Get()
        {
            if (null != _client)
                return _client;

            _client = new MongoClient(Config.MongoDb);
            return _client;
        }


        /// <summary>
        /// First read selects the database named by Config.MongoBase and prepares its collections.
        /// Later reads just return the cached database.
        /// </summary>
        public static IMongoDatabase DB
        {
            get
            {
                if (null == _db)
                {
                    _db = Get().GetDatabase(Config.MongoBase);

                    // RegisterClassMap throws if the type is already registered, and DBForD may
                    // have registered AssortmentItemData first, so the guard lets either property
                    // run first.
                    if (!BsonClassMap.IsClassMapRegistered(typeof(AssortmentItemData)))
                        BsonClassMap.RegisterClassMap<AssortmentItemData>(cm => { cm.AutoMap(); });

                    // The snapshot is taken before any creation below, so collections added in
                    // this block are not reflected in the set.
                    var currentCollections = new HashSet<string>(_db.ListCollections().ToList().Select(x => x.GetElement("name").Value.ToString()));

                    // Only names absent from the snapshot are created and indexed; collections
                    // that already exist keep whatever indexes they have.
                    foreach (var collectionName in Config.Collection)
                    {
                        if (!currentCollections.Contains(collectionName))
                        {
                            _db.CreateCollection(collectionName);

                            // Four single-field ascending indexes; Unique = false allows many
                            // documents to share a barcode, id or trade name.
                            var indexes = new List<CreateIndexModel<AssortmentItemData>>
                            {
                                new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.Barcode), new CreateIndexOptions { Unique = false }),
                                new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.PharmId), new CreateIndexOptions { Unique = false }),
                                new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.PharmPackId), new CreateIndexOptions { Unique = false }),
                                new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.TradeName), new CreateIndexOptions { Unique = false }),
                            };

                            _db.GetCollection<AssortmentItemData>(collectionName).Indexes.CreateMany(indexes);
                        }
                    }
                    // "assortiment" is created only when the configured database name is exactly
                    // "PHTForSLF" (case-sensitive), the same name DBForD opens. For example,
                    // MongoBase "Other" skips this block.
                    if (!currentCollections.Contains("assortiment") && Config.MongoBase=="PHTForSLF")
                    {
                        _db.CreateCollection("assortiment");

                        var indexes = new List<CreateIndexModel<AssortmentItemData>>
                        {
                            new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.Barcode), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.PharmId), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.PharmPackId), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.TradeName), new CreateIndexOptions { Unique = false }),
                        };

                        _db.GetCollection<AssortmentItemData>("assortiment").Indexes.CreateMany(indexes);
                    }
                }
                      
                // Reached directly on every read after the first, without re-checking collections.
                return _db;
            }
        }

        /// <summary>
        /// Always opens "PHTForSLF" whatever Config.MongoBase says, through the same client as DB,
        /// and runs the same per-collection setup plus two extra fixed collections.
        /// </summary>
        public static IMongoDatabase DBForD
        {
            get
            {
                if (null == _dbForD)
                {
                    _dbForD = Get().GetDatabase("PHTForSLF");

                    // Same guard as in DB, so the read order of the two properties does not
                    // matter.
                    if (!BsonClassMap.IsClassMapRegistered(typeof(AssortmentItemData)))
                        BsonClassMap.RegisterClassMap<AssortmentItemData>(cm => { cm.AutoMap(); });

                    // AssFD needs its own map because "assortiment_small" stores AssFD documents
                    // rather than AssortmentItemData.
                    if (!BsonClassMap.IsClassMapRegistered(typeof(AssFD)))
                        BsonClassMap.RegisterClassMap<AssFD>(cm => { cm.AutoMap(); });

                    // Snapshot of this database's collection names, taken before the creations
                    // below.
                    var currentCollections = new HashSet<string>(_dbForD.ListCollections().ToList().Select(x => x.GetElement("name").Value.ToString()));

                    // Same loop as in DB, applied to the fixed database; Config.Collection names
                    // are created here even when DB already created them in another database.
                    foreach (var collectionName in Config.Collection)
                    {
                        if (!currentCollections.Contains(collectionName))
                        {
                            _dbForD.CreateCollection(collectionName);

                            var indexes = new List<CreateIndexModel<AssortmentItemData>>
                            {
                                new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.Barcode), new CreateIndexOptions { Unique = false }),
                                new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.PharmId), new CreateIndexOptions { Unique = false }),
                                new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.PharmPackId), new CreateIndexOptions { Unique = false }),
                                new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.TradeName), new CreateIndexOptions { Unique = false }),
                            };

                            _dbForD.GetCollection<AssortmentItemData>(collectionName).Indexes.CreateMany(indexes);
                        }
                    }

                    // Unlike DB, this check has no database-name condition, because this database
                    // is always "PHTForSLF".
                    if (!currentCollections.Contains("assortiment"))
                    {
                        _dbForD.CreateCollection("assortiment");

                        var indexes = new List<CreateIndexModel<AssortmentItemData>>
                        {
                            new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.Barcode), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.PharmId), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.PharmPackId), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssortmentItemData>(Builders<AssortmentItemData>.IndexKeys.Ascending(proto => proto.TradeName), new CreateIndexOptions { Unique = false }),
                        };

                        _dbForD.GetCollection<AssortmentItemData>("assortiment").Indexes.CreateMany(indexes);
                    }
                    // This collection is typed as AssFD, so its index keys come from AssFD
                    // members.
                    if (!currentCollections.Contains("assortiment_small"))
                    {
                        _dbForD.CreateCollection("assortiment_small");

                        // One non-unique ascending index per field, eleven in all, with no
                        // compound index. A query filtering on form and method together can use
                        // only one of them.
                        var indexes = new List<CreateIndexModel<AssFD>>
                        {
                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.PharmId), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.dosage_id), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.dosage_value), new CreateIndexOptions { Unique = false }),

                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.DVId), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.form), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.method), new CreateIndexOptions { Unique = false }),

                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.PackId), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.Quantity), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.QuantityFree), new CreateIndexOptions { Unique = false }),

                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.SellingPrice), new CreateIndexOptions { Unique = false }),
                            new CreateIndexModel<AssFD>(Builders<AssFD>.IndexKeys.Ascending(proto => proto.TnId), new CreateIndexOptions { Unique = false })
                        };

                        // CreateMany sends all eleven index models in one call on the freshly
                        // created collection.
                        _dbForD.GetCollection<AssFD>("assortiment_small").Indexes.CreateMany(indexes);
                    }
                }

                // Returns the cached database; the setup above runs only while _dbForD is still
                // null.
                return _dbForD;
            }
        }
    }
}
