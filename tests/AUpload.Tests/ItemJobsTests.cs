/*
 * Unit tests of the library's in-memory helpers: GenerateCode.FromId, the required-field rules of
 * ItemData and PharmPositionData, XML output, BaseReflection's property access by name and by
 * index, the ToDataTable extension and CacheBase.CachedGet. None of the tests uses Stands. Each
 * test builds its own objects, and the constructor fixes the culture that text-to-number
 * conversions use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AUpload.Global;
using AUpload.Global.Methods;
using AUpload.Global.Models;
using Xunit;

namespace AUpload.Tests
{
    // The parts that need no server: short codes, item checks and XML, reflection, tables and the cache.
    public class ItemJobsTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so this runs before each one; ru-RU uses a
        /// comma as its decimal separator, which is why "12,5" below reads as 12.5 and is written
        /// back as "12,5".
        /// </summary>
        public ItemJobsTests() => CultureInfo.CurrentCulture = new CultureInfo("ru-RU");

        [Fact]
        public void FromId_CodesDigitsOfLongIdsInBase33()
        {
            // characters 0-3 and 9-11 read as hex: 0x12340AB = 19087531, written in the base of 33 signs
            Assert.Equal("H34L1", GenerateCode.FromId("1234567890ABCDEF"));
            Assert.Equal("12345", GenerateCode.FromId("12345"));
            Assert.Null(GenerateCode.FromId(null));
        }

        [Fact]
        public void IsRequiredDataExists_FollowsTheRules()
        {
            Assert.True(new ItemData { PharmId = 1, PackId = "670000001" }.IsRequiredDataExists());
            Assert.False(new ItemData { PackId = "670000001" }.IsRequiredDataExists());
            Assert.False(new ItemData { PharmLogin = "1001" }.IsRequiredDataExists());

            // Without a PackId, a position needs its pharmacy, its own id and the descriptive
            // fields, so dropping ManufacturerCountry fails the check; setting a PackId passes it
            // again although ManufacturerCountry stays null.
            var position = new PharmPositionData { PharmId = 1, PharmPackId = "A-1", TradeName = "Парацетамол", Composition = "парацетамол 500 мг", ManufacturerCountry = "Фармстандарт, Россия" };
            Assert.True(position.IsRequiredDataExists());
            position.ManufacturerCountry = null;
            Assert.False(position.IsRequiredDataExists());
            position.PackId = "670000001";
            Assert.True(position.IsRequiredDataExists());
        }

        [Fact]
        public void ToXml_WritesTheItem()
        {
            var xml = new ItemData { PharmId = 1001, PharmPackId = "A-1" }.ToXml(1000);
            Assert.Contains("<PharmId>1001</PharmId>", xml);
            Assert.Contains("<PharmPackId>A-1</PharmPackId>", xml);
        }

        [Fact]
        public void BaseReflection_ReadsAndSetsPropertiesByNameAndIndex()
        {
            BaseReflection item = new AssortmentItemData();
            Assert.Equal(typeof(AssortmentItemData).GetProperties().Length, item.CountProps());
            // GetPropType gives long for Quantity, which holds nothing when unset (see the DBNull
            // below), so a nullable property is reported by its underlying type.
            Assert.Equal("5", item.SetValueOfProperty("Quantity", "5"));
            Assert.Equal("5", item.ValueOfProperty("Quantity"));
            Assert.Equal(typeof(long), item.GetPropType("Quantity"));

            int index = item.GetKeys().Single(x => x.Value == "SellingPrice").Key;
            // Under ru-RU "12,5" parses to 12.5f, and reading by the same index formats it back
            // with a comma.
            Assert.Equal("12,5", item.SetValueOfPropertyByIndex(index, "12,5"));
            Assert.Equal(12.5f, ((AssortmentItemData)item).SellingPrice);
            Assert.Equal("12,5", item.GetValueOfPropertyByIndex(index));

            // plain (not nullable) properties, and a property that holds nothing
            Assert.Equal("Аспирин", item.SetValueOfProperty("TradeName", "Аспирин"));
            Assert.Equal("A-1", item.SetValueOfPropertyByIndex(item.GetKeys().Single(x => x.Value == "PharmPackId").Key, "A-1"));
            Assert.Null(item.ValueOfProperty("Barcode"));

            // Neither an unknown name nor text that will not convert to the property's type
            // throws; both give back text starting "No Such Property!".
            Assert.StartsWith("No Such Property!", item.ValueOfProperty("NoSuchName"));
            Assert.StartsWith("No Such Property!", item.SetValueOfProperty("Quantity", "many"));
        }

        [Fact]
        public void ToDataTable_GivesAColumnAPropertyAndARowAnItem()
        {
            var table = new List<AssortmentItemData>
            {
                new AssortmentItemData { PharmId = 1001, TradeName = "Парацетамол", Quantity = 3 },
                new AssortmentItemData { PharmId = 1002, TradeName = "Ибупрофен" },
            }.ToDataTable();
            Assert.Equal(typeof(AssortmentItemData).GetProperties().Length, table.Columns.Count);
            Assert.Equal(2, table.Rows.Count);
            // The column type is long although the property is nullable, and an unset Quantity is
            // stored as DBNull.Value rather than 0.
            Assert.Equal(typeof(long), table.Columns["Quantity"].DataType);
            Assert.Equal("Ибупрофен", table.Rows[1]["TradeName"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Quantity"]);
        }

        /// <summary>
        /// The key is the request followed by lib, so "tn" with 62 gives "tn62" and with 67 gives
        /// "tn67"; the ConnectionMode does not enter the key.
        /// </summary>
        private class NameCache : CacheBase<string, string>
        {
            public NameCache() : base("names", 60) { }
            protected override string BuildKey(string request, ushort lib, ConnectionMode mode) => request + lib;
        }

        [Fact]
        public void CachedGet_AnswersTheSecondCallFromTheCache()
        {
            var cache = new NameCache();
            int calls = 0;
            // The request counts its own calls and puts the count in its answer, so a cached
            // answer can be told from a fresh one.
            Func<string, ushort, ConnectionMode, string> doRequest = (r, lib, m) => r + " #" + ++calls;
            Assert.Equal("tn #1", cache.CachedGet("tn", 62, new ConnectionMode(), doRequest));
            // Same request and lib: "tn62" is found, doRequest does not run and the first answer
            // comes back; lib 67 then makes a new key and a second call.
            Assert.Equal("tn #1", cache.CachedGet("tn", 62, new ConnectionMode(), doRequest));
            Assert.Equal("tn #2", cache.CachedGet("tn", 67, new ConnectionMode(), doRequest));
            Assert.Equal(2, calls);
        }
    }
}
