// AUpload's example: what its calling API does. It points Config at MongoDB, MariaDB and the recognition service
// (AUPLOAD_MONGO, AUPLOAD_MYSQL, AUPLOAD_RECOGNIZE, defaulting to this machine), uploads the .xlsx named on its
// command line for a pharmacy, reads the pharmacy's assortment back and recognises the file's names.
// Usage: dotnet run --project example -- FILE.xlsx [pharmacyId]
using System;
using System.Collections.Generic;
using System.Globalization;
using AUpload;
using AUpload.Global.Methods;
using AUpload.Global.Models;
using Newtonsoft.Json;
using UMKBUtils;

CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
string Env(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
void Print(string title, object answer) =>
    Console.WriteLine(title + ":\n" + JsonConvert.SerializeObject(answer, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

Config.MongoDb = Env("AUPLOAD_MONGO", "mongodb://127.0.0.1:27017");
Config.MongoBase = "PHTForSLF";
Config.RecognizeURL = Env("AUPLOAD_RECOGNIZE", "http://127.0.0.1:8085/api/pars/MeaningObjects");
Config.Setup(Env("AUPLOAD_MYSQL", "Server=127.0.0.1;Port=3306;Database=umkb;User ID=aupload;Password=aupload"),
    "abd-key", "table-key", "graph-key", "concept-key", new BigIdCryptography(Env("AUPLOAD_KEY", "example-key")), "graph-list-key", "concept-list-key");
SMBarcode.FPCache.FillFPCache();
FPCache.FillFPCache();

var file = args[0];
var pharmacy = new List<uint> { args.Length > 1 ? uint.Parse(args[1]) : 1001 };
Print("Upload", await LoadAssortiment.Load(file, pharmacy, false));
Print("Read back", await GetAssortiment.Get2(new List<AssortmentItemData> { new AssortmentItemData { PharmId = pharmacy[0] } }, pharmacy));
Print("Recognised", await LoadAssortiment.Recognize(file));
