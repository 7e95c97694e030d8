/*
 * Integration tests that call the library's load, read, change, reserve, write-off, remove,
 * recognition and ECP calls, then check the results by reading MongoDB directly through the Stands
 * helpers: the assortiment and assortiment_small collections of DBForD and the per-pharmacy
 * collections of DB, named by pharmacy id. Ids in the stores are encrypted with Stands.Crypto, the
 * object handed to Config.Setup, so Plain decrypts them before they are compared. Writes that the
 * library hands to background tasks are polled with Eventually. The catalogue checks rely on the
 * caches that the static constructor of Stands filled from MariaDB.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using AUpload.Global.Methods;
using AUpload.Global.Models;
using AUpload.Upload.Mongo.Consts;
using AUpload.Upload.Mongo.Methods;
using AUpload.Upload.Mongo.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using SMReceipt.Global.Models;
using Xunit;
using static AUpload.Tests.Stands;

namespace AUpload.Tests
{
    // Setting up, uploading, reading, reserving, changing, writing off, removing and recognising, through the library's
    // own calls, on the MongoDB stand-in, MariaDB and the stand-ins of stubs/, in PHTForSLF mode. Each test works on its
    // own pharmacies.
    public class StoreJobsTests
    {
        public StoreJobsTests() => Setup();

        /// <summary>
        /// QuantityFree starts equal to Quantity, so reservations count down from the full stock:
        /// R-1, loaded with 10, has 7 free after 3 are reserved.
        /// </summary>
        private static AssortmentItemData Item(uint pharmId, string pharmPackId, string tradeName, long quantity, float price) =>
            new AssortmentItemData { PharmId = pharmId, PharmPackId = pharmPackId, TradeName = tradeName, Quantity = quantity, QuantityFree = quantity, SellingPrice = price };

        /// <summary>
        /// Stored ids are the hex text of Crypto.Encrypt; decrypting with the same object gives the
        /// plain id, such as 620000001.
        /// </summary>
        private static string Plain(BsonDocument doc, string field) => Crypto.Decrypt(doc[field].AsString);

        [Fact]
        public void Setup_OpensTheStoresWithTheirIndexes()
        {
            // DBForD first: only when it opens the database does assortiment_small get its own indexes (DB makes it with the pharmacy ones)
            var small = ExternalServices.DBForD.GetCollection<BsonDocument>("assortiment_small").Indexes.List().ToList().Select(x => x["name"].AsString);
            var names = ExternalServices.DB.ListCollectionNames().ToList();
            Assert.Contains("assortiment", names);
            Assert.Contains("assortiment_small", names);
            var big = ExternalServices.DBForD.GetCollection<BsonDocument>("assortiment").Indexes.List().ToList().Select(x => x["name"].AsString);
            // The names are sorted before comparing, so index order does not matter; the big store
            // has exactly these five indexes, the id index included.
            Assert.Equal(new[] { "_id_", "barcode_1", "pharm_id_1", "pharm_pack_id_1", "trade_name_1" }, big.OrderBy(x => x));
            Assert.Contains("tn_id_1", small);
            Assert.Contains("qty_free_1", small);

            // An empty MySQL connection string is refused with a plain Exception; the next test's
            // constructor calls Setup with the valid string again.
            var e = Assert.Throws<Exception>(() => Config.Setup("", null, null, null, null, Crypto, null, null));
            Assert.Equal("UMKB_MYSQL_CONNECTION_STRING must be set!", e.Message);
        }

        [Fact]
        public void FillFPCache_HoldsTheCatalogue()
        {
            // FpCache is keyed by pack id, while BarcodeCache and NameCache map a barcode or a
            // full name to that id.
            Assert.Equal("Парацетамол таблетки 500 мг №10", FPCache.FpCache[1].name);
            Assert.Equal(3u, SMBarcode.FPCache.BarcodeCache["8600001000035"]);
            Assert.Equal(5u, SMBarcode.FPCache.NameCache["Аспирин таблетки 500 мг №20"]);
            Assert.Contains("Hemofarm", SMBarcode.FPCache.ManufNameCache);
            Assert.Contains("Сербия", SMBarcode.FPCache.ManufCountryCache);
            // Entry 3 has dosage value 400, the value later seen on A-2, whose fp_id 670000003 is
            // pack 3 plus 670000000, the offset used below at C-2.
            Assert.Equal(3u, SMBarcode.FPCache.DosageIds[3]);
            Assert.Equal(400, SMBarcode.FPCache.DosageValues[3]);
        }

        [Fact]
        public async Task LoadFile_StoresKnownRowsEncryptedAndAnswersTheUnknown()
        {
            // The file's rows belong to 1001, so a rights list holding only 1 gets the rights
            // message.
            Assert.Equal("You have no rights!", (await LoadAssortiment.Load(Data("assortment.xlsx"), new List<uint> { 1 }, false)).message);
            var r = await LoadAssortiment.Load(Data("assortment.xlsx"), new List<uint> { 1001 }, false);

            // One unrecognised row makes the answer a warning, and that row is the single item
            // handed back in data.
            Assert.Equal("warning", r.level);
            Assert.Equal("Неизвестин", Assert.Single(r.data).TradeName);
            // A-1 went to the big store with five encrypted ids, while price and qty stay plain
            // numbers; the price is compared within three decimals.
            var a1 = Doc("assortiment", 1001, "A-1");
            Assert.Equal("620000001", Plain(a1, "tn_id"));
            Assert.Equal("670000001", Plain(a1, "fp_id"));
            Assert.Equal("520000001", Plain(a1, "dv_id"));
            Assert.Equal("690000001", Plain(a1, "form_id"));
            Assert.Equal("260000001", Plain(a1, "method_id"));
            Assert.Equal(55.5, a1["price"].ToDouble(), 3);
            Assert.Equal(10, a1["qty"].ToInt64());
            // The small store keeps the row with its pack id, the pack's dosage value and the free
            // quantity.
            var a2 = Doc("assortiment_small", 1001, "A-2");
            Assert.Equal("670000003", Plain(a2, "fp_id"));
            Assert.Equal(400, a2["dosage_value"].ToInt64());
            Assert.Equal(20, a2["qty_free"].ToInt64());
            Assert.Null(Doc("assortiment", 1001, "A-3"));
        }

        [Fact]
        public async Task LoadEcpFileAndDataSet_StoreTheirRows()
        {
            // No rights list is given; each row carries a login such as 10020001, which is stored
            // as pharm_login while the row is filed under pharmacy 1002, the login without its
            // last four digits.
            var r = await LoadAssortiment.Load(Data("ecp.xlsx"), false);
            Assert.Equal("200", r.code);
            var e1 = Doc("assortiment_small", 1002, "E-1");
            Assert.Equal("670000005", Plain(e1, "fp_id"));
            Assert.Equal("10020001", Doc("assortiment", 1002, "E-1")["pharm_login"]);
            Assert.Equal(3, Doc("assortiment", 1002, "E-2")["qty"].ToInt64()); // the workbook's second sheet

            // The headers are codes that the table-parse service reads, so each column is
            // classified directly: drugstore_login fills PharmId and drug_internal_id fills
            // PharmPackId.
            var table = new DataTable();
            foreach (var c in new[] { "drugstore_login", "drug_internal_id", "trade_name", "quantity", "selling_price" }) table.Columns.Add(c);
            // The price "80.5" has a point, not the ru-RU comma, and is still stored as 80.5.
            table.Rows.Add("10030001", "D-1", "Ибупрофен", "4", "80.5");
            var set = new DataSet();
            set.Tables.Add(table);
            Assert.Equal("You have no rights!", (await LoadAssortiment.Load(set, new List<uint> { 1 }, false)).message);
            // Unlike the ECP file, the login here is not shortened: both the rights and the stored
            // pharm_id are 10030001.
            r = await LoadAssortiment.Load(set, new List<uint> { 10030001 }, false);
            Assert.Equal("200", r.code);
            var d1 = Doc("assortiment", 10030001, "D-1");
            Assert.Equal("620000002", Plain(d1, "tn_id"));
            Assert.Equal(80.5, d1["price"].ToDouble(), 3);

            // a table without the pharmacy's own id column keeps its rows
            table.Columns.Remove("drug_internal_id");
            // A new login files the row under a fresh pharmacy, so the single document found below
            // comes from this load alone.
            table.Rows[0]["drugstore_login"] = "10030002";
            Assert.Equal("200", (await LoadAssortiment.Load(set, new List<uint> { 10030002 }, false)).code);
            Assert.Equal("Ибупрофен", Assert.Single(Docs("assortiment", 10030002))["trade_name"]);
        }

        [Fact]
        public async Task LoadOutsidePHTForSLF_StoresTheKnownRowsAndAnswers()
        {
            // ExternalServices.DB is read here while MongoBase is still PHTForSLF, before the mode
            // changes.
            _ = ExternalServices.DB;
            // The finally block puts PHTForSLF back, so the later tests keep their mode even when
            // an assertion here fails.
            Config.MongoBase = "Pharmacies";
            try
            {
                // In this mode the unknown N-2 still gives code 200, and N-1 is the one document
                // in the big store.
                var r = await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1081, "N-1", "Аспирин", 2, 30), Item(1081, "N-2", "Неизвестин", 1, 1) }, new List<uint> { 1081 });
                Assert.Equal("200", r.code);
                Assert.Equal("N-1", Assert.Single(Docs("assortiment", 1081))["pharm_pack_id"]);
                r = await LoadAssortiment.Load(Data("pharmacy-1082.xlsx"), new List<uint> { 1082 }, false);
                Assert.Equal("200", r.code);
                Assert.Equal("N-1", Assert.Single(Docs("assortiment", 1082))["pharm_pack_id"]);

                // a batch whose later item is stored already: that item is updated, not stored again
                await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1083, "U-1", "Аспирин", 3, 10) }, new List<uint> { 1083 });
                await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1083, "U-2", "Ибупрофен", 1, 1), Item(1083, "U-1", "Аспирин", 8, 10) }, new List<uint> { 1083 });
                Assert.Single(Docs("assortiment", 1083), x => x["pharm_pack_id"] == "U-1");
                // Each pharmacy also has its own collection in DB, named by its id and written in
                // the background, so the update to 8 is polled for.
                var pharmacy = ExternalServices.DB.GetCollection<BsonDocument>("1083");
                Assert.True(Eventually(() => pharmacy.Find(new BsonDocument("pharm_pack_id", "U-1")).FirstOrDefault()?["qty"] == 8));
                // quantity and price both changed: both stored
                await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1083, "U-1", "Аспирин", 9, 20) }, new List<uint> { 1083 });
                // Both fields changed; the wait is on the new price, and the quantity, 9, is then
                // read once.
                Assert.True(Eventually(() => pharmacy.Find(new BsonDocument("pharm_pack_id", "U-1")).FirstOrDefault()?["price"] == 20));
                Assert.Equal(9, pharmacy.Find(new BsonDocument("pharm_pack_id", "U-1")).Single()["qty"].ToInt64());
            }
            finally
            {
                Config.MongoBase = "PHTForSLF";
            }
        }

        [Fact]
        public async Task LoadLists_StoreTheirItems()
        {
            // Four input shapes of the same load: Input with its rights, a list with rights, and
            // the IXDETRO and ECP lists, which take no rights list.
            var r = await LoadAssortiment.Load(new Input { Lass = new List<AssortmentItemData> { Item(1011, "I-1", "Аспирин", 3, 100) }, AvalIds = new List<uint> { 1011 } });
            Assert.Equal("200", r.code);
            r = await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1012, "L-1", "Ибупрофен", 4, 90) }, new List<uint> { 1012 });
            Assert.Equal("200", r.code);
            r = await LoadAssortiment.Load(new List<AssForIXDETRO> { new AssForIXDETRO { PharmId = 1013, PharmPackId = "X-1", TradeName = "Парацетамол", Quantity = 5 } });
            Assert.Equal("200", r.code);
            // PharmId 10140001 loses its last four digits and is stored under 1014, as the check
            // below shows.
            r = await LoadAssortiment.Load(new List<AssForECP> { new AssForECP { PharmId = 10140001, Location = "70001", PharmPackId = "P-1", TradeName = "Аспирин", Quantity = 6 } });
            Assert.Equal("200", r.code);

            Assert.Equal("620000003", Plain(Doc("assortiment", 1011, "I-1"), "tn_id"));
            Assert.Equal("670000003", Plain(Doc("assortiment_small", 1012, "L-1"), "fp_id"));
            Assert.Equal(5, Doc("assortiment", 1013, "X-1")["qty"].ToInt64());
            Assert.Equal("620000003", Plain(Doc("assortiment", 1014, "P-1"), "tn_id"));
            Assert.Single(Docs("assortiment", 1011));

            // ForceLoad keeps the unknown rows; ECP ids shorter than their four-digit suffix, or no location, read as 0
            r = await LoadAssortiment.Load(new Input { Lass = new List<AssortmentItemData> { Item(1017, "F-1", "Неизвестин", 1, 1) }, AvalIds = new List<uint> { 1017 } }, true);
            Assert.NotNull(Doc("assortiment", 1017, "F-1"));
            r = await LoadAssortiment.Load(new List<AssForECP> { new AssForECP { PharmId = 101, Location = "7", PharmPackId = "P-2", TradeName = "Аспирин", Quantity = 1 },
                new AssForECP { PharmId = 10160001, PharmPackId = "P-3", TradeName = "Аспирин", Quantity = 1 } });
            Assert.Equal("200", r.code);
            // 101 has three digits, fewer than the four-digit suffix, so P-2 is filed under 0;
            // 10160001 without a Location still becomes 1016.
            Assert.NotNull(Doc("assortiment", 0, "P-2"));
            Assert.NotNull(Doc("assortiment", 1016, "P-3"));
            // an unknown row in PHTForSLF: the known one is stored once, the unknown not at all
            await LoadAssortiment.Load(new Input { Lass = new List<AssortmentItemData> { Item(1018, "K-1", "Аспирин", 1, 1), Item(1018, "K-2", "Неизвестин", 1, 1) }, AvalIds = new List<uint> { 1018 } });
            Assert.Equal("K-1", Assert.Single(Docs("assortiment", 1018))["pharm_pack_id"]);
        }

        [Fact]
        public async Task LoadList_OutsideRights_StoresNothing()
        {
            // Neither the list call nor the Input call may write for 1015 when the rights hold
            // only 1, and no document for 1015 exists afterwards.
            var r = await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1015, "N-1", "Аспирин", 1, 1) }, new List<uint> { 1 });
            Assert.Equal("You have no rights!", r.message);
            r = await LoadAssortiment.Load(new Input { Lass = new List<AssortmentItemData> { Item(1015, "N-1", "Аспирин", 1, 1) }, AvalIds = new List<uint> { 1 } });
            Assert.Equal("You have no rights!", r.message);
            Assert.Empty(Docs("assortiment", 1015));
        }

        [Fact]
        public async Task Get_GivesBackTheStoredItems()
        {
            await LoadAssortiment.Load(Data("ecp-read.xlsx"), false);
            // A null rights list does not restrict the read, while a list of only 1 gets the
            // rights message.
            var r = await GetAssortiment.Get2(new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1009, PharmPackId = "E-9" } }, null);
            var e1 = Assert.Single(r.data);
            // PackId comes back encrypted; BigIdCryptography gives the same text for the same id
            // each time, so encrypting the expected id allows a direct comparison.
            Assert.Equal(Crypto.Encrypt("670000001"), e1.PackId);
            r = await GetAssortiment.Get2(new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1009, PharmPackId = "E-9" } }, new List<uint> { 1 });
            Assert.Equal("You have no rights!", r.message);

            // The ECP read finds E-9 by its encrypted ids and the login 10090001, which maps to
            // pharmacy 1009.
            r = await GetAssortiment.Get(new List<AssForECP> { new AssForECP { PharmId = 10090001, Location = "00000", PharmPackId = "E-9",
                PackId = Crypto.Encrypt("670000001"), TnId = Crypto.Encrypt("620000001"), DVId = Crypto.Encrypt("520000001") } });
            Assert.Equal("E-9", Assert.Single(r.data).PharmPackId);

            var change = new AssortmentItemData { PharmId = 1021, PharmPackId = "G-1", TradeName = "Ибупрофен", Barcode = "4607001000042", Quantity = 2 };
            var change2 = new AssortmentItemData { PharmId = 1021, PharmPackId = "G-2", TradeName = "Аспирин", Quantity = 1 };
            // G-1 comes with a barcode and G-2 without one; Change places both.
            Assert.Equal("200", (await ChangeAssortiment.Change(new Input { Lass = new List<AssortmentItemData> { change, change2 }, AvalIds = new List<uint> { 1021 } })).code);
            Assert.True(Eventually(() => Docs("assortiment", 1021).Count == 2)); // written in the background to Config.Collection[0], which Get replaces while it runs
            r = await GetAssortiment.Get(new Input { Lass = new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1021 } }, AvalIds = new List<uint> { 1021 } });
            Assert.Equal(2, r.data.Count);
            var g1 = r.data.Single(x => x.PharmPackId == "G-1");
            // This answer carries TnId, PackId and DVId as plain ids, but form and method
            // encrypted.
            Assert.Equal("620000002", g1.TnId);
            Assert.Equal("670000004", g1.PackId); // the catalogue's pack of the barcode, no new drug
            Assert.StartsWith("52", g1.DVId);
            Assert.Equal(Crypto.Encrypt("690000001"), g1.form);
            Assert.Equal(Crypto.Encrypt("260000001"), g1.method);
            // The trade-name filter ignores case: lower-case ибупрофен finds G-1 and nothing else.
            r = await GetAssortiment.Get(new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1021, TradeName = "ибупрофен" } }, new List<uint> { 1021 });
            Assert.Equal("G-1", Assert.Single(r.data).PharmPackId);
            // With no rights list, every item of the pharmacy comes back.
            r = await GetAssortiment.Get(new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1021 } }, null);
            Assert.Equal(2, r.data.Count);
            // the first page: skip 0, limit 1
            Assert.Single(Ass_get.Check(new GetAss { PharmId = 1021, SetLimit = 1 }));
            // Both checks honour the limit of 1, although pharmacy 1021 holds two items.
            Assert.Single(Ass_get.CheckFD_big(new GetAss { PharmId = 1021, SetLimit = 1 }));
        }

        [Fact]
        public async Task Reserve_LowersTheFreeQuantity()
        {
            await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1031, "R-1", "Парацетамол", 10, 50), Item(1031, "R-2", "Ибупрофен", 5, 40) }, new List<uint> { 1031 });
            await GetAssortiment.Get(new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1031 } }, null); // a read leaves the next job its stores
            var order = new SaveOrder();
            // R-1 is named by its own id; the second drug is named only by id 3, which matches R-2
            // through its catalogue pack.
            order.order.Add(new OrderItem { orderToSave = new OrderToSave { pharm_id = 1031, drugs = new List<OrderDrug> {
                new OrderDrug { id = "1", drugstore_drug_id = "R-1", packs = 3 }, new OrderDrug { id = "3", packs = 2 } } } });
            await GetAssortiment.Reserve(order);
            // 10 free less 3 leaves 7 for R-1, and R-2's 5 less 2 leaves 3.
            Assert.Equal(7, Doc("assortiment_small", 1031, "R-1")["qty_free"].ToInt64());
            Assert.Equal(3, Doc("assortiment_small", 1031, "R-2")["qty_free"].ToInt64());
            // The same order object is sent again with a single drug of 1 pack, and it reserves
            // again.
            order.order[0].orderToSave.drugs.RemoveAt(1);
            order.order[0].orderToSave.drugs[0].packs = 1;
            await GetAssortiment.Reserve(order);
            Assert.Equal(6, Doc("assortiment_small", 1031, "R-1")["qty_free"].ToInt64()); // a second order takes from what is still free
        }

        [Fact]
        public async Task ChangeList_StoresQuantityAndPriceInBoth()
        {
            await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1041, "C-1", "Аспирин", 10, 50) }, new List<uint> { 1041 });
            // Quantity and price change together, and 65.5 is exact in a float, so both stores can
            // be checked to three decimals.
            var r = await ChangeAssortiment.Change(new List<AssortmentItemData> { Item(1041, "C-1", "Аспирин", 15, 65.5f) }, new List<uint> { 1041 });
            Assert.Equal("200", r.code);
            foreach (var name in new[] { "assortiment", "assortiment_small" })
            {
                Assert.Equal(15, Doc(name, 1041, "C-1")["qty"].ToInt64());
                Assert.Equal(65.5, Doc(name, 1041, "C-1")["price"].ToDouble(), 3);
            }
            // A change without rights leaves the stored quantity at 15.
            r = await ChangeAssortiment.Change(new List<AssortmentItemData> { Item(1041, "C-1", "Аспирин", 1, 1) }, new List<uint> { 1 });
            Assert.Equal("You have no rights!", r.message);
            Assert.Equal(15, Doc("assortiment", 1041, "C-1")["qty"].ToInt64());
        }

        [Fact]
        public async Task ChangeInput_FindsTheIdsAndStoresInThePharmacy()
        {
            // The barcode is a new one and C-3 has none, so the change adds packs; the stored
            // fp_id minus 670000000 gives the new pack's id.
            var item = new AssortmentItemData { PharmId = 1042, PharmPackId = "C-2", TradeName = "Аспирин", Name = "Аспирин Кардио 100 мг", Barcode = "4600000000099", Quantity = 4 };
            var noBarcode = new AssortmentItemData { PharmId = 1042, PharmPackId = "C-3", TradeName = "Парацетамол", Quantity = 2 };
            var r = await ChangeAssortiment.Change(new Input { Lass = new List<AssortmentItemData> { item, noBarcode }, AvalIds = new List<uint> { 1042 } });
            Assert.Equal("200", r.code);
            // The pharmacy collection is read at once, while the big store is written in the
            // background and is polled for at the end.
            var stored = ExternalServices.DB.GetCollection<BsonDocument>("1042").Find(new BsonDocument("pharm_pack_id", "C-2")).Single();
            Assert.Equal("620000003", Plain(stored, "tn_id"));
            var packId = uint.Parse(Plain(stored, "fp_id")) - 670000000;
            // As a new start does: a pack added without a barcode must not bring the cache filling down.
            SMBarcode.FPCache.FillFPCache();
            FPCache.FillFPCache();
            // After the refill, both caches know the new pack by its id and by its barcode.
            Assert.Equal("4600000000099", SMBarcode.FPCache.FpCache[packId].Barcode);
            Assert.True(SMBarcode.FPCache.BarcodeCache.ContainsKey("4600000000099"));
            Assert.Equal("4600000000099", FPCache.FpCache[packId].Barcode);
            Assert.True(Eventually(() => Docs("assortiment", 1042).Count == 2));
        }

        [Fact]
        public async Task WriteOff_LowersTheQuantityOrAnswersNotEnough()
        {
            // WriteOff lowers qty in both stores: 10 less 2 leaves 8.
            await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1051, "W-1", "Ибупрофен", 10, 50) }, new List<uint> { 1051 });
            var off = new Input { Lass = new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1051, PharmPackId = "W-1", Quantity = 2, QuantityFree = 2 } }, AvalIds = new List<uint> { 1051 } };
            var r = await ChangeAssortiment.WriteOff(off);
            Assert.Equal("200", r.code);
            Assert.Equal(8, Doc("assortiment", 1051, "W-1")["qty"].ToInt64());
            Assert.Equal(8, Doc("assortiment_small", 1051, "W-1")["qty"].ToInt64());

            // Writing off 100 of 8 answers code 303, names the item and changes nothing.
            off.Lass[0].Quantity = off.Lass[0].QuantityFree = 100;
            r = await ChangeAssortiment.WriteOff(off);
            Assert.Equal("303", r.code);
            Assert.Contains("NotEnough of W-1", r.message);
            Assert.Equal(8, Doc("assortiment", 1051, "W-1")["qty"].ToInt64());

            // by pack, across two batches of it: 7 of 5 + 5 leaves 0 and 3
            await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1052, "W-2", "Ибупрофен", 5, 50), Item(1052, "W-3", "Ибупрофен", 5, 50) }, new List<uint> { 1052 });
            // Here the write-off goes by pack, not by the pharmacy's own id: W-2 and W-3 are both
            // Ибупрофен and share fp_id 670000003, and W-2 is emptied before W-3 is touched.
            off = new Input { Lass = new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1052, PackId = Crypto.Encrypt("670000003"), Quantity = 7, QuantityFree = 7 } }, AvalIds = new List<uint> { 1052 } };
            Assert.Equal("200", (await ChangeAssortiment.WriteOff(off)).code);
            foreach (var name in new[] { "assortiment", "assortiment_small" })
                Assert.Equal(new long[] { 0, 3 }, new[] { "W-2", "W-3" }.Select(x => Doc(name, 1052, x)["qty"].ToInt64()));

            // one PharmPackId stored in two batches (loaded twice): 3 of 8 + 8 leaves 13 in each store
            var twice = new List<AssortmentItemData> { Item(1053, "W-4", "Ибупрофен", 8, 50) };
            await LoadAssortiment.Load(twice, new List<uint> { 1053 });
            // The second load, with its flag true, stores W-4 again as a second batch, so each
            // store holds 16 before the write-off.
            await LoadAssortiment.Load(twice, new List<uint> { 1053 }, true);
            off = new Input { Lass = new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1053, PharmPackId = "W-4", Quantity = 3, QuantityFree = 3 } }, AvalIds = new List<uint> { 1053 } };
            Assert.Equal("200", (await ChangeAssortiment.WriteOff(off)).code);
            foreach (var name in new[] { "assortiment", "assortiment_small" })
                Assert.Equal(13, Docs(name, 1053).Sum(x => x["qty"].ToInt64()));
        }

        [Fact]
        public async Task Remove_TakesTheItemsOutOfTheirStores()
        {
            // Removing by the pharmacy's own id takes M-1 out of both stores and leaves M-2.
            await LoadAssortiment.Load(new Input { Lass = new List<AssortmentItemData> { Item(1061, "M-1", "Парацетамол", 1, 1), Item(1061, "M-2", "Ибупрофен", 1, 1) }, AvalIds = new List<uint> { 1061 } });
            var r = await RemoveAssortiment.Remove(new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1061, PharmPackId = "M-1" } }, new List<uint> { 1061 });
            Assert.Equal("200", r.code);
            Assert.Null(Doc("assortiment", 1061, "M-1"));
            Assert.Null(Doc("assortiment_small", 1061, "M-1"));
            Assert.NotNull(Doc("assortiment", 1061, "M-2"));

            await LoadAssortiment.Load(new Input { Lass = new List<AssortmentItemData> { Item(1005, "R-1", "Парацетамол", 1, 1), Item(1005, "R-2", "Ибупрофен", 1, 1), Item(1005, "R-3", "Аспирин", 1, 1) }, AvalIds = new List<uint> { 1005 } });
            var pharmacy = ExternalServices.DB.GetCollection<BsonDocument>("1005");
            // The pharmacy collection is filled in the background, so its three documents are
            // polled for before the removal.
            Assert.True(Eventually(() => pharmacy.CountDocuments(new BsonDocument()) == 3));
            Assert.Equal(3, Docs("assortiment_small", 1005).Count);
            r = await RemoveAssortiment.Remove(Data("remove.xlsx"), new List<uint> { 1005 }); // R-1 on the first sheet, R-3 on the second
            Assert.Equal("200", r.code);
            Assert.Equal(1, pharmacy.CountDocuments(new BsonDocument()));
            Assert.Equal("R-2", pharmacy.Find(new BsonDocument()).Single()["pharm_pack_id"]);

            // Without rights for 1061 the removal is refused.
            r = await RemoveAssortiment.Remove(new List<AssortmentItemData> { new AssortmentItemData { PharmId = 1061, PharmPackId = "M-2" } }, new List<uint> { 1 });
            Assert.Equal("You have no rights!", r.message);
        }

        [Fact]
        public async Task Recognize_PutsTheRightPackFirst()
        {
            // Each row's candidates come with the best first; the file's three rows pick packs 1,
            // 4 and 5.
            var r = await LoadAssortiment.Recognize(Data("names.xlsx"));
            Assert.Equal(new uint?[] { 1, 4, 5 }, r.responses.Select(x => x.FP_id_probab.First().Key));
            // An exact match scores 100, and the runner-up scores lower.
            Assert.Equal(100, r.responses[0].FP_id_probab[1]);
            Assert.True(r.responses[0].FP_id_probab[2] < 100);

            // Any objects with a Name property can be recognised; a name unlike anything in the
            // catalogue gets an empty candidate list rather than a weak match.
            r = await LoadAssortiment.RecognizeObj(new[] { new { Name = "Ибупрофен 400 мг №20 Hemofarm Сербия" }, new { Name = "Абракадабра сироп" } }.ToList());
            Assert.Equal(3u, r.responses[0].FP_id_probab.First().Key);
            Assert.Empty(r.responses[1].FP_id_probab);
        }

        [Fact]
        public async Task EcpGet_AnswersQuantitiesPerPharmacyAndTheName()
        {
            // Two pharmacies stock Аспирин, whose trade-name id is 620000003, as in the earlier
            // loads.
            await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1071, "Q-1", "Аспирин", 4, 1) }, new List<uint> { 1071 });
            await LoadAssortiment.Load(new List<AssortmentItemData> { Item(1072, "Q-2", "Аспирин", 9, 1) }, new List<uint> { 1072 });
            // The request takes plain trade-name ids; counts maps each id to its quantity per
            // pharmacy, and names maps it to the trade name.
            var answer = ECPIntegration.Get(new IxdetroRequest { tn = new List<ulong> { 620000003, 620000099 } });
            Assert.Equal("200", answer.alert.code);
            Assert.Equal(4ul, answer.counts[620000003][1071]);
            Assert.Equal(9ul, answer.counts[620000003][1072]);
            Assert.Equal("Аспирин", answer.names[620000003]);
            // An id with no stock is left out of counts, and the answer is still 200.
            Assert.False(answer.counts.ContainsKey(620000099));
        }
    }
}
