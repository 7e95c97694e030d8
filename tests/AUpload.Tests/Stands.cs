using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AUpload;
using AUpload.Upload.Mongo.Consts;
using MongoDB.Bson;
using MongoDB.Driver;
using StandIns;
using UMKBUtils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AUpload.Tests
{
    // Starts the MongoDB and recognition stand-ins in-process on free ports and points Config at them and at MariaDB
    // (started by stubs/mariadb.sh), as the library's calling API does; the library's users run under ru-RU.
    public static class Stands
    {
        /// <summary>
        /// AUPLOAD_MYSQL overrides this connection string. Without it, the MariaDB of
        /// stubs/mariadb.sh on the local default port is used.
        /// </summary>
        public static readonly string MySql = Environment.GetEnvironmentVariable("AUPLOAD_MYSQL")
            ?? "Server=127.0.0.1;Port=3306;Database=umkb;User ID=aupload;Password=aupload";
        public static readonly BigIdCryptography Crypto = new BigIdCryptography("aupload-tests");
        private static readonly MongoStandIn Mongo;
        private static readonly RecognitionStandIn Recognition;

        static Stands()
        {
            // This covers threads started later, such as the library's background tasks, which
            // would otherwise parse and format numbers under the machine's culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
            Mongo = MongoStandIn.Start();
            Recognition = RecognitionStandIn.Start();
            Config.MongoDb = $"mongodb://127.0.0.1:{Mongo.Port}";
            Config.MongoBase = "PHTForSLF";
            Config.RecognizeURL = Recognition.Url;
            Setup();
            SMBarcode.FPCache.FillFPCache();
            FPCache.FillFPCache();
        }

        // Config.Setup, as the calling API does at its start; StoreJobsTests calls it again before each test.
        public static void Setup()
        {
            // CurrentCulture belongs to the calling thread, so it is set again for each test
            // rather than only once in the static constructor.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            Config.Setup(MySql, "abd-key", "table-key", "graph-key", "concept-key", Crypto, "graph-list-key", "concept-list-key");
        }

        public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        /// <summary>
        /// Reads through DBForD. Outside PHTForSLF the pharmacy's own collection is read through DB
        /// instead.
        /// </summary>
        public static List<BsonDocument> Docs(string collection, uint pharmId) =>
            ExternalServices.DBForD.GetCollection<BsonDocument>(collection).Find(new BsonDocument("pharm_id", (long)pharmId)).ToList();

        /// <summary>
        /// Gives null when the pack is absent and throws when it is stored twice, so tests that
        /// expect two batches use Docs.
        /// </summary>
        public static BsonDocument Doc(string collection, uint pharmId, string pharmPackId) =>
            Docs(collection, pharmId).SingleOrDefault(x => x["pharm_pack_id"] == pharmPackId);

        // Waits for what the library hands to a background task.
        public static bool Eventually(Func<bool> done)
        {
            // Polls at most 100 times at 50 ms, about 5 seconds. The last call checks once more so
            // that a result arriving at the very end still counts.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            return done();
        }
    }
}
