/*
 * Loads assortment items from several input shapes (an Input model, item lists, two other item
 * models, an Excel file or a DataSet) into storage, and scores candidate master ids for free-text
 * product names. Each Load overload turns its input into AssortmentItemData rows and passes them
 * through FenrevexParser.FenrevexToAss. It then calls PrepareData, which queries SemanticS step by
 * step to fill trade-name, pack, dosage, form and method ids and then encrypts them. Unless
 * ForceLoad is set, items left without a TnId are split off, and the rest go to MongoLoad,
 * MongoLoadForAlverix or both, depending on whether Config.MongoBase equals "PHTForSLF". Failures
 * come back as Response objects rather than exceptions, and Recognize and RecognizeObj reuse the
 * same parsing to return per-name id probabilities.
 */
using AUpload.CheckRights.Methods;
using AUpload.Global.Models;
using AUpload.Upload.Mongo.Methods;
using ExcelDataReader;
using ECPLib.Common.General.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SMBarcode.Methods;
using UMKBRequests.Models.API.Semantic;
using System.Linq;
using Newtonsoft.Json;
using UsefullStuff.Common.Methods;
using AUpload.Upload.Mongo.Models;

namespace AUpload.Global.Methods
{
    /// <summary>
    /// Every public method wraps its work in a catch-all, so callers get a Response or an empty
    /// ResponseMethL instead of an exception; the only shared state is the static tasksToWait list.
    /// </summary>
    public static class LoadAssortiment
    {
        /// <summary>
        /// Entry point for an Input model: rights are checked on the whole input, then items go
        /// through the parse, enrich, filter and store pipeline. When "PHTForSLF" is configured,
        /// the items are written by MongoLoadForAlverix and also by MongoLoad.
        /// </summary>
        public static async Task<Response> Load(Global.Models.Input inp, bool ForceLoad = false)
        {
            try
            {
                // A failed rights check skips all work and falls through to the "400" response at
                // the end.
                if (CheckRights.Methods.CheckRights.Check(inp))
                {
                    var invalidTns = new List<AssortmentItemData>();
                    // Blocks the calling thread until every task in the shared static list
                    // finishes, then empties the list so the next call does not wait on the same
                    // tasks again.
                    Task.WaitAll(tasksToWait.ToArray());
                    tasksToWait.Clear();
                    // Copies inp.Lass into a new list so the conversion below does not build on
                    // the caller's list object.
                    var tmpList = new List<AssortmentItemData>(inp.Lass);
                    // The items go through a DataTable because FenrevexToAss takes a table; this
                    // round trip lets the parser rebuild the items from their column values.
                    var tmpDt = ToDataTableConvert.ToDataTable<AssortmentItemData>(tmpList);
                    tmpList = AUpload.Parser.Methods.FenrevexParser.FenrevexToAss(tmpDt).ToList();
                    // PrepareData mutates the items in place and leaves their id fields encrypted,
                    // so every later step works on encrypted values.
                    PrepareData(tmpList);
                    var FinalLass = new List<AssortmentItemData>();
                    // Without ForceLoad, items that PrepareData could not match to a trade-name
                    // concept (empty TnId) are collected so they can be left out and reported.
                    if (!ForceLoad)
                    {
                        foreach (var ass in tmpList)
                            if (string.IsNullOrEmpty(ass.TnId))
                            {
                                invalidTns.Add(ass);
                                continue;
                            }

                        // LINQ Except returns a distinct sequence, so besides dropping the
                        // collected items it also collapses items that compare equal to one
                        // another.
                        FinalLass = tmpList.Except(invalidTns).ToList();
                    }
                    else
                        FinalLass = tmpList;
                    // This write runs synchronously, before the MongoLoad call below, and its
                    // Response is discarded.
                    if (Config.MongoBase == "PHTForSLF")
                        MongoLoadForAlverix(FinalLass);
                    // When some items lacked a TnId, the "PHTForSLF" setup simply stores the rest
                    // and returns MongoLoad's own result, while other setups return a warning
                    // listing the skipped items.
                    if (invalidTns.Count > 0)
                        if (Config.MongoBase == "PHTForSLF")
                        {
                            // MongoLoad runs on a thread-pool task; the caller receives its
                            // success or error Response, not a partial-load warning.
                            return await Task.Factory.StartNew(() => MongoLoad(FinalLass));
                        }
                        else
                        {
                            // The skipped items are converted into AssItemData so they can be
                            // returned in the warning's data field.
                            var mas = new List<AssItemData>();
                            UsefullStuff.Common.Methods.Converter<List<AssItemData>, List<AssortmentItemData>>.Convert(mas, invalidTns);
                            // Code "200" with level "warning" marks a partial load; the message
                            // text is followed by the items in data.
                            return new Response()
                            {
                                code = "200",
                                message = "Данные были загружены не целиком. Проверить следующие товары: ",
                                title = "warning",
                                level = "warning",
                                data = mas
                            };
                        }

                    // Normal path: all remaining items are stored and MongoLoad's Response is
                    // returned as is.
                    return await Task.Factory.StartNew(() => MongoLoad(FinalLass));
                }

                // Returned only when the rights check fails.
                return new Response()
                { code = "400", message = "You have no rights!", title = "error", level = "error" };
            }
            catch (Exception e)
            {
                // Any exception from parsing, PrepareData or storage ends here: the stack trace
                // becomes the message and the exception message the title, with code "403".
                return new Response() { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }

        /// <summary>
        /// Overload for an item list plus the ids the caller may load (AvalIds). Unlike the Input
        /// overload, the "PHTForSLF" setup writes only through MongoLoadForAlverix, and other
        /// setups only through MongoLoad.
        /// </summary>
        public static async Task<Response> Load(List<AssortmentItemData> Lass, List<uint> AvalIds,
            bool ForceLoad = false)
        {
            try
            {
                // Rights are checked against the raw list before any parsing, using AvalIds.
                if (CheckRights.Methods.CheckRights.Check(Lass, AvalIds))
                {
                    var dt = ToDataTableConvert.ToDataTable<AssortmentItemData>(Lass);
                    var invalidTns = new List<AssortmentItemData>();
                    // Lass is reassigned to the parser's output, so everything below works on new
                    // item objects rather than the caller's.
                    Lass = AUpload.Parser.Methods.FenrevexParser.FenrevexToAss(dt).ToList();
                    PrepareData(Lass);
                    var FinalLass = new List<AssortmentItemData>();
                    if (!ForceLoad)
                    {
                        foreach (var ass in Lass)
                            if (string.IsNullOrEmpty(ass.TnId))
                            {
                                invalidTns.Add(ass);
                                continue;
                            }

                        FinalLass = Lass.Except(invalidTns).ToList();
                    }

                    // In the "PHTForSLF" setup, a partial load stores only the items that have a
                    // TnId and returns a warning without data; a complete load stores the whole
                    // parsed list.
                    if (Config.MongoBase == "PHTForSLF")
                    {
                        if (invalidTns.Count > 0)
                        {
                            // The Alverix write is awaited before the warning is built, so the
                            // warning is only returned after storage has finished.
                            await Task.Factory.StartNew(() => MongoLoadForAlverix(FinalLass));
                            return new Response()
                            {
                                code = "200",
                                message = "Данные были загружены не целиком. Проверить следующие товары: ",
                                title = "warning",
                                level = "warning"
                            };
                        }

                        return await Task.Factory.StartNew(() => MongoLoadForAlverix(Lass));
                    }

                    // Stores only the filtered items when some were dropped and otherwise the full
                    // list, so invalidTns.Count picks which list is written.
                    return await Task.Factory.StartNew(() => MongoLoad(invalidTns.Count > 0 ? FinalLass : Lass));
                }

                return new Response()
                { code = "400", message = "You have no rights!", title = "error", level = "error" };
            }
            catch (Exception e)
            {
                return new Response() { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }

        /// <summary>
        /// Overload for AssForIXDETRO items, with no rights check. A JSON round trip converts them
        /// into AssortmentItemData, matching properties by name, and properties with no counterpart
        /// are dropped.
        /// </summary>
        public static async Task<Response> Load(List<AssForIXDETRO> Lass_S, bool ForceLoad = false)
        {
            try
            {
                var Lass = JsonConvert.DeserializeObject<List<AssortmentItemData>>(JsonConvert.SerializeObject(Lass_S));
                var dt = ToDataTableConvert.ToDataTable<AssortmentItemData>(Lass);
                var invalidTns = new List<AssortmentItemData>();
                Lass = AUpload.Parser.Methods.FenrevexParser.FenrevexToAss(dt).ToList();
                PrepareData(Lass);
                var FinalLass = new List<AssortmentItemData>();
                if (!ForceLoad)
                {
                    foreach (var ass in Lass)
                        if (string.IsNullOrEmpty(ass.TnId))
                        {
                            invalidTns.Add(ass);
                            continue;
                        }

                    FinalLass = Lass.Except(invalidTns).ToList();
                }
                else
                    FinalLass = Lass;
                // As in the Input overload, the "PHTForSLF" setup writes synchronously through
                // MongoLoadForAlverix and then also through MongoLoad below.
                if (Config.MongoBase == "PHTForSLF")
                    MongoLoadForAlverix(FinalLass);
                if (invalidTns.Count > 0)
                {
                    // On a partial load MongoLoad's own result is discarded and a fixed warning
                    // without data is returned instead.
                    await Task.Factory.StartNew(() => MongoLoad(FinalLass));
                    return new Response()
                    {
                        code = "200",
                        message = "Данные были загружены не целиком. Проверить следующие товары: ",
                        title = "warning",
                        level = "warning"
                    };
                }

                return await Task.Factory.StartNew(() => MongoLoad(Lass));
            }
            catch (Exception e)
            {
                return new Response() { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }

        /// <summary>
        /// Overload for AssForECP items, which carry a combined client number and a location string
        /// that are split into the fields AssortmentItemData expects. Like the AssForIXDETRO
        /// overload, it performs no rights check.
        /// </summary>
        public static async Task<Response> Load(List<AssForECP> Lass_ECP, bool ForceLoad = false)
        {
            try
            {
                var Lass = new List<AssortmentItemData>();
                for (var i = 0; i < Lass_ECP.Count; i++)
                {
                    // The original values are saved and then cleared on the caller's objects, so
                    // the JSON round trip below does not carry them into the new item; note that
                    // this changes the caller's list.
                    var tmpCl = Lass_ECP[i].PharmId;
                    var tmpDep = Lass_ECP[i].Location;
                    Lass_ECP[i].PharmId = 0;
                    Lass_ECP[i].Location = null;
                    Lass.Add(JsonConvert.DeserializeObject<AssortmentItemData>(JsonConvert.SerializeObject(Lass_ECP[i])));
                    
                    // PharmId keeps the digits of the combined number except the last four, for
                    // example 1234567 gives 123. Values below 1000 are guarded out so Substring
                    // never gets a negative length, and exactly 1000 to 9999 leave an empty string
                    // that fails TryParse and gives 0.
                    Lass[i].PharmId = tmpCl >= 1000 && uint.TryParse(tmpCl.ToString().Substring(0, tmpCl.ToString().Length - 4), out var t)
                        ? t
                        : 0;
                    // The full combined number is kept as PharmLogin, so for 1234567 PharmLogin is
                    // "1234567" while PharmId is 123.
                    Lass[i].PharmLogin = tmpCl.ToString();
                    // Location is cut the same way: "4411234" gives 441. A null or
                    // shorter-than-four string, or a remainder that is not a uint, gives 0.
                    var tmpD = tmpDep?.Length >= 4 && uint.TryParse(
                        tmpDep.Substring(0, tmpDep.Length - 4), out var t1) ? t1 : 0;
                    Lass[i].Location = tmpD;
                }

                // From here on the flow matches the AssForIXDETRO overload: parse, enrich, filter,
                // then store.
                var dt = ToDataTableConvert.ToDataTable<AssortmentItemData>(Lass);
                var invalidTns = new List<AssortmentItemData>();
                Lass = AUpload.Parser.Methods.FenrevexParser.FenrevexToAss(dt).ToList();
                PrepareData(Lass);
                var FinalLass = new List<AssortmentItemData>();
                if (!ForceLoad)
                {
                    foreach (var ass in Lass)
                        if (string.IsNullOrEmpty(ass.TnId))
                        {
                            invalidTns.Add(ass);
                            continue;
                        }

                    FinalLass = Lass.Except(invalidTns).ToList();
                }
                else
                    FinalLass = Lass;

                if (Config.MongoBase == "PHTForSLF")
                    MongoLoadForAlverix(FinalLass);
                if (invalidTns.Count > 0)
                {
                    await Task.Factory.StartNew(() => MongoLoad(FinalLass));
                    return new Response()
                    {
                        code = "200",
                        message = "Данные были загружены не целиком. Проверить следующие товары: ",
                        title = "warning",
                        level = "warning"
                    };
                }

                return await Task.Factory.StartNew(() => MongoLoad(Lass));
            }
            catch (Exception e)
            {
                return new Response() { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }

        /// <summary>
        /// Overload that reads an Excel workbook from disk, parses every sheet into one combined
        /// list, checks rights against AvalIds and then stores the items as the list overload does.
        /// </summary>
        public static async Task<Response> Load(string FilePath, List<uint> AvalIds, bool ForceLoad)
        {
            try
            {
                DataSet DtSet = new DataSet();
                // Registering the code-pages provider makes code page 1252 available through
                // Encoding.GetEncoding, which the reader configuration below needs as its fallback
                // encoding.
                var EP = CodePagesEncodingProvider.Instance;
                EP.GetEncoding(1252);
                Encoding.RegisterProvider(EP);
                // The file is opened read-only and both stream and reader are disposed before
                // parsing starts, so the workbook is fully loaded into DtSet first.
                using (var stream = File.Open(FilePath, FileMode.Open, FileAccess.Read))
                {
                    var cnf = new ExcelReaderConfiguration();
                    cnf.FallbackEncoding = Encoding.GetEncoding(1252);
                    cnf.AnalyzeInitialCsvRows = 0;
                    using (var WrKB = ExcelReaderFactory.CreateReader(stream, cnf))
                    {
                        // UseHeaderRow makes the first row of each sheet the column names, which
                        // FenrevexToAss then reads as field names.
                        DtSet = WrKB.AsDataSet(new ExcelDataSetConfiguration()
                        {
                            ConfigureDataTable = (tableReader) => new ExcelDataTableConfiguration()
                            {
                                UseHeaderRow = true,
                                ReadHeaderRow = (rowReader) => { rowReader.ToString(); }
                            }
                        });
                    }
                }

                var invalidTns = new List<AssortmentItemData>();
                var Lass = new List<AssortmentItemData>();
                // Every sheet is parsed and appended, so one workbook with several sheets yields a
                // single combined list.
                foreach (DataTable table in DtSet.Tables)
                {
                    var Lass2 = AUpload.Parser.Methods.FenrevexParser.FenrevexToAss(table).ToList();
                    Lass.AddRange(Lass2);
                }

                // Rights are checked only after parsing, because the items to check come from the
                // file.
                if (CheckRights.Methods.CheckRights.Check(Lass, AvalIds))
                {
                    PrepareData(Lass);
                    var FinalLass = new List<AssortmentItemData>();
                    if (!ForceLoad)
                    {
                        foreach (var ass in Lass)
                            if (string.IsNullOrEmpty(ass.TnId))
                            {
                                invalidTns.Add(ass);
                                continue;
                            }

                        FinalLass = Lass.Except(invalidTns).ToList();
                    }

                    if (Config.MongoBase == "PHTForSLF")
                    {
                        if (invalidTns.Count > 0)
                        {
                            await Task.Factory.StartNew(() => MongoLoadForAlverix(FinalLass));
                            // Unlike the list overload, this warning carries the skipped items,
                            // converted to AssItemData by a JSON round trip.
                            return new Response()
                            {
                                code = "200",
                                message = "Данные были загружены не целиком. Проверить следующие товары: ",
                                title = "warning",
                                level = "warning",
                                data = JsonConvert.DeserializeObject<List<AssItemData>>(JsonConvert.SerializeObject(invalidTns))
                            };
                        }

                        return await Task.Factory.StartNew(() => MongoLoadForAlverix(Lass));
                    }

                    return await Task.Factory.StartNew(() => MongoLoad(invalidTns.Count > 0 ? FinalLass : Lass));
                }

                return new Response()
                { code = "400", message = "You have no rights!", title = "error", level = "error" };
            }
            catch (Exception e)
            {
                return new Response() { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }

        /// <summary>
        /// Overload for an already loaded DataSet. It follows the file overload but keeps ForceLoad
        /// items in FinalLass, and in the "PHTForSLF" setup it always stores FinalLass.
        /// </summary>
        public static async Task<Response> Load(DataSet dataSet, List<uint> AvalIds, bool ForceLoad)
        {
            try
            {
                var invalidTns = new List<AssortmentItemData>();
                var Lass = new List<AssortmentItemData>();
                foreach (DataTable table in dataSet.Tables)
                {
                    var Lass2 = AUpload.Parser.Methods.FenrevexParser.FenrevexToAss(table).ToList();
                    Lass.AddRange(Lass2);
                }

                if (CheckRights.Methods.CheckRights.Check(Lass, AvalIds))
                {
                    PrepareData(Lass);
                    // PrepareData has already encrypted the ids by this point. Items whose TnId
                    // still begins with "62" have each non-empty id field passed through
                    // Config.Crypto.Encrypt once more.
                    if (Lass.Where(x => !string.IsNullOrEmpty(x.TnId) && x.TnId.StartsWith("62")).Select(x => x.TnId)
                        .ToList().Count > 0)
                    {
                        foreach (var i in Lass.Where(x => !string.IsNullOrEmpty(x.TnId) && x.TnId.StartsWith("62")))
                        {
                            if (!string.IsNullOrEmpty(i.TnId))
                                i.TnId = Config.Crypto.Encrypt(i.TnId);
                            if (!string.IsNullOrEmpty(i.PackId))
                                i.PackId = Config.Crypto.Encrypt(i.PackId);
                            if (!string.IsNullOrEmpty(i.DVId))
                            {
                                i.DVId = Config.Crypto.Encrypt(i.DVId);
                                // dosage_custom.dosage.id is encrypted together with DVId because
                                // PrepareData copies it from DVId.
                                if (i.dosage_custom != null)
                                    i.dosage_custom.dosage.id = Config.Crypto.Encrypt(i.dosage_custom.dosage.id);
                            }

                            if (!string.IsNullOrEmpty(i.method))
                                i.method = Config.Crypto.Encrypt(i.method);
                            if (!string.IsNullOrEmpty(i.form))
                                i.form = Config.Crypto.Encrypt(i.form);
                        }
                    }

                    var FinalLass = new List<AssortmentItemData>();
                    if (!ForceLoad)
                    {
                        foreach (var ass in Lass)
                            if (string.IsNullOrEmpty(ass.TnId))
                            {
                                invalidTns.Add(ass);
                                continue;
                            }

                        FinalLass = Lass.Except(invalidTns).ToList();
                    }
                    else
                        FinalLass = Lass;

                    // In the "PHTForSLF" setup, the warning path returns the skipped items in data
                    // just as the file overload does.
                    if (Config.MongoBase == "PHTForSLF")
                    {
                        if (invalidTns.Count > 0)
                        {
                            await Task.Factory.StartNew(() => MongoLoadForAlverix(FinalLass));

                            return new Response()
                            {
                                code = "200",
                                message = "Данные были загружены не целиком. Проверить следующие товары: ",
                                title = "warning",
                                level = "warning",
                                data = JsonConvert.DeserializeObject<List<AssItemData>>(
                                    JsonConvert.SerializeObject(invalidTns))
                            };
                        }

                        return await Task.Factory.StartNew(() => MongoLoadForAlverix(FinalLass));
                    }

                    // Outside "PHTForSLF", FinalLass is stored; it holds every item when ForceLoad
                    // is set.
                    return await Task.Factory.StartNew(() => MongoLoad(FinalLass));
                }

                return new Response()
                { code = "400", message = "You have no rights!", title = "error", level = "error" };
            }
            catch (Exception e)
            {
                return new Response() { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }

        /// <summary>
        /// Overload that reads a workbook whose rows have the AssForECP shape, and stores each
        /// sheet separately. It performs no rights check, and the Response returned is the one from
        /// the last sheet processed.
        /// </summary>
        public static async Task<Response> Load(string FilePath, bool ForceLoad)
        {
            try
            {
                DataSet DtSet = new DataSet();
                var EP = CodePagesEncodingProvider.Instance;
                EP.GetEncoding(1252);
                Encoding.RegisterProvider(EP);
                using (var stream = File.Open(FilePath, FileMode.Open, FileAccess.Read))
                {
                    var cnf = new ExcelReaderConfiguration();
                    cnf.FallbackEncoding = Encoding.GetEncoding(1252);
                    cnf.AnalyzeInitialCsvRows = 0;
                    using (var WrKB = ExcelReaderFactory.CreateReader(stream, cnf))
                    {
                        DtSet = WrKB.AsDataSet(new ExcelDataSetConfiguration()
                        {
                            ConfigureDataTable = (tableReader) => new ExcelDataTableConfiguration()
                            {
                                UseHeaderRow = true,
                                ReadHeaderRow = (rowReader) => { rowReader.ToString(); }
                            }
                        });
                    }
                }

                // invalidTns is shared across sheets, so once any sheet has an item without a
                // TnId, each later sheet also takes the warning branch.
                var invalidTns = new List<AssortmentItemData>();
                Response loaded = null;
                foreach (DataTable table in DtSet.Tables)
                {
                    // The parser's items are turned into AssForECP through JSON so the
                    // client-number and location splitting below can be applied, exactly as in the
                    // AssForECP list overload.
                    var Lass_ECP =
                        JsonConvert.DeserializeObject<List<AssForECP>>(
                            JsonConvert.SerializeObject(
                                AUpload.Parser.Methods.FenrevexParser.FenrevexToAss(table).ToList()));
                    var Lass = new List<AssortmentItemData>();
                    for (var i = 0; i < Lass_ECP.Count; i++)
                    {
                        var tmpCl = Lass_ECP[i].PharmId;
                        var tmpDep = Lass_ECP[i].Location;
                        Lass_ECP[i].PharmId = 0;
                        Lass_ECP[i].Location = null;
                        Lass.Add(JsonConvert.DeserializeObject<AssortmentItemData>(
                            JsonConvert.SerializeObject(Lass_ECP[i])));
                        // Same split as the list overload: 1234567 gives PharmId 123, and values
                        // under 1000 or with an empty remainder give 0.
                        Lass[i].PharmId = tmpCl >= 1000 && uint.TryParse(tmpCl.ToString().Substring(0, tmpCl.ToString().Length - 4),
                            out var t)
                            ? t
                            : 0;
                        Lass[i].PharmLogin = tmpCl.ToString();
                        var tmpD = tmpDep?.Length >= 4 && uint.TryParse(
                            tmpDep.Substring(0, tmpDep.Length - 4), out var t1) ? t1 : 0;
                        Lass[i].Location = tmpD;
                    }

                    PrepareData(Lass);
                    var FinalLass = new List<AssortmentItemData>();
                    if (!ForceLoad)
                    {
                        foreach (var ass in Lass)
                            if (string.IsNullOrEmpty(ass.TnId))
                            {
                                invalidTns.Add(ass);
                                continue;
                            }

                        FinalLass = Lass.Except(invalidTns).ToList();
                    }
                    else
                        FinalLass = Lass;

                    if (Config.MongoBase == "PHTForSLF")
                        MongoLoadForAlverix(FinalLass);
                    if (invalidTns.Count > 0)
                    {
                        await Task.Factory.StartNew(() => MongoLoad(FinalLass));
                        loaded = new Response()
                        {
                            code = "200",
                            message = "Данные были загружены не целиком. Проверить следующие товары: ",
                            title = "warning",
                            level = "warning"
                        };
                        // Moves on to the next sheet; a warning can be replaced by a later sheet's
                        // result.
                        continue;
                    }

                    loaded = await Task.Factory.StartNew(() => MongoLoad(Lass));
                }

                // A workbook with no sheets leaves loaded null, so the "no rights" response is
                // returned even though no rights check runs here.
                return loaded ?? new Response()
                { code = "400", message = "You have no rights!", title = "error", level = "error" };
            }
            catch (Exception e)
            {
                return new Response() { code = "403", message = e.StackTrace, title = e.Message, level = "error" };
            }
        }

        /// <summary>
        /// Reads a workbook and, for each parsed name, scores candidate master ids via
        /// SMBarcode.Drug.GetMasterIdLib67WithProbab. The method contains no await, so it runs
        /// synchronously and returns an already completed task.
        /// </summary>
        public static async Task<ResponseMethL> Recognize(string FilePath)
        {
            try
            {
                DataSet DtSet = new DataSet();
                var EP = CodePagesEncodingProvider.Instance;
                EP.GetEncoding(1252);
                Encoding.RegisterProvider(EP);
                using (var stream = File.Open(FilePath, FileMode.Open, FileAccess.Read))
                {
                    var cnf = new ExcelReaderConfiguration();
                    cnf.FallbackEncoding = Encoding.GetEncoding(1252);
                    cnf.AnalyzeInitialCsvRows = 0;
                    using (var WrKB = ExcelReaderFactory.CreateReader(stream, cnf))
                    {
                        DtSet = WrKB.AsDataSet(new ExcelDataSetConfiguration()
                        {
                            ConfigureDataTable = (tableReader) => new ExcelDataTableConfiguration()
                            {
                                UseHeaderRow = true,
                                ReadHeaderRow = (rowReader) => { rowReader.ToString(); }
                            }
                        });
                    }
                }

                var meth = new ResponseMethL();
                foreach (DataTable table in DtSet.Tables)
                {
                    // Parse, not FenrevexToAss, is used here: its rs records give the raw name and
                    // the mo matches that feed the ModFP fields.
                    var RecRet = AUpload.Parser.Methods.FenrevexParser.Parse(table);
                    foreach (var i in RecRet.rs)
                    {
                        var rm0 = new ResponseMeth();
                        var FP_id_probab = new Dictionary<uint?, int>();
                        SMBarcode.ModFP modFP = new SMBarcode.ModFP();
                        modFP.name = i.name.ToString();
                        try
                        {
                            // Manuf becomes the first cached manufacturer name found inside the
                            // product name. If the cache holds "Alpha" and the name contains it,
                            // Manuf is "Alpha"; no match gives "".
                            modFP.Manuf = SMBarcode.FPCache.ManufNameCache.Where(x => i.name.Contains(x)).Select(x => x).Count() > 0
                                ? SMBarcode.FPCache.ManufNameCache.Where(x => i.name.Contains(x)).Select(x => x).ToList()
                                    [0]
                                : "";
                            // The first cached country found is appended after a space: "Alpha"
                            // plus country "Beta" gives "Alpha Beta", while a country match
                            // without a name match gives " Beta".
                            modFP.Manuf += SMBarcode.FPCache.ManufCountryCache.Where(x => i.name.Contains(x)).Select(x => x).Count()
                                               > 0
                                ? " " + SMBarcode.FPCache.ManufCountryCache.Where(x => i.name.Contains(x)).Select(x => x).ToList()
                                    [0]
                                : "";
                            // Quantity takes the value of the first mo match with pattern
                            // "PackPieceQty", or "" when none exists; with mo null it stays unset.
                            if (i.mo != null)
                                modFP.Quantity = i.mo.Where(x => x.pattern == "PackPieceQty").Select(x => x.val)
                                                     .Count() > 0
                                    ? i.mo.Where(x => x.pattern == "PackPieceQty").Select(x => x.val).ToList().First()
                                    : "";
                            // Dosage is taken the same way from the first "Vol" match.
                            if (i.mo != null)
                                modFP.Dosage = i.mo.Where(x => x.pattern == "Vol").Select(x => x.val).Count() > 0
                                    ? i.mo.Where(x => x.pattern == "Vol").Select(x => x.val).ToList().First()
                                    : "";
                        }
                        catch (Exception e)
                        {
                        }

                        // This call runs even if the block above threw, so scoring uses whatever
                        // fields were set before the exception.
                        FP_id_probab = SMBarcode.Drug.GetMasterIdLib67WithProbab(modFP);
                        rm0.fp_name = i.name;
                        rm0.FP_id_probab = FP_id_probab;
                        // One ResponseMeth is added per parsed record, in parse order, across all
                        // sheets.
                        meth.responses.Add(rm0);
                    }
                }

                return meth;
            }
            catch (Exception e)
            {
                // Any failure while reading or scoring returns an empty result, losing the
                // responses built so far.
                return new ResponseMethL();
            }
        }

        /// <summary>
        /// Same scoring as Recognize, but for an in-memory list turned into a single DataTable by
        /// ToDataTable.
        /// </summary>
        public static async Task<ResponseMethL> RecognizeObj<T>(List<T> obj)
        {
            try
            {
                DataTable table = ToDataTableConvert.ToDataTable<T>(obj);
                var meth = new ResponseMethL();
                var RecRet = AUpload.Parser.Methods.FenrevexParser.Parse(table);
                foreach (var i in RecRet.rs)
                {
                    var rm0 = new ResponseMeth();
                    var FP_id_probab = new Dictionary<uint?, int>();
                    SMBarcode.ModFP modFP = new SMBarcode.ModFP();
                    modFP.name = i.name.ToString();
                    try
                    {
                        modFP.Manuf = SMBarcode.FPCache.ManufNameCache.Where(x => i.name.Contains(x)).Select(x => x).Count() > 0
                            ? SMBarcode.FPCache.ManufNameCache.Where(x => i.name.Contains(x)).Select(x => x).ToList()
                                [0]
                            : "";
                        modFP.Manuf += SMBarcode.FPCache.ManufCountryCache.Where(x => i.name.Contains(x)).Select(x => x).Count() >
                                       0
                            ? " " + SMBarcode.FPCache.ManufCountryCache.Where(x => i.name.Contains(x)).Select(x => x).ToList()
                                [0]
                            : "";
                        if (i.mo != null)
                            modFP.Quantity = i.mo.Where(x => x.pattern == "PackPieceQty").Select(x => x.val).Count() > 0
                                ? i.mo.Where(x => x.pattern == "PackPieceQty").Select(x => x.val).ToList().First()
                                : "";
                        if (i.mo != null)
                            modFP.Dosage = i.mo.Where(x => x.pattern == "Vol").Select(x => x.val).Count() > 0
                                ? i.mo.Where(x => x.pattern == "Vol").Select(x => x.val).ToList().First()
                                : "";
                    }
                    catch (Exception e)
                    {
                    }

                    FP_id_probab = SMBarcode.Drug.GetMasterIdLib67WithProbab(modFP);
                    rm0.fp_name = i.name;
                    rm0.FP_id_probab = FP_id_probab;
                    meth.responses.Add(rm0);
                }

                return meth;
            }
            catch (Exception e)
            {
                return new ResponseMethL();
            }
        }

        /// <summary>
        /// Shared by all callers of this static class; the Input overload waits for its tasks and
        /// clears it at the start of each call.
        /// </summary>
        private static List<Task> tasksToWait = new List<Task>();

        /// <summary>
        /// Stores items with one batch call. When that call returns a non-null result, each item is
        /// also handed to InSertAsync, and because those tasks are not awaited, the "200" response
        /// can come back before they finish.
        /// </summary>
        private static Response MongoLoad(List<AssortmentItemData> Lass)
        {
            try
            {
                // An exception from the batch call is caught below and turned into a "400"
                // response whose message is the exception text.
                var k = Ass_Insert.ButchInSert(Lass);
                if (k != null) 
                    Lass.ForEach(ass => Ass_Insert.InSertAsync(ass));

                return new Response() { code = "200", title = "success", level = "success" };
            }
            catch (Exception e)
            {
                return new Response() { code = "400", message = e.Message, title = "error", level = "error" };
            }
        }

        /// <summary>
        /// Counterpart of MongoLoad for the "PHTForSLF" setup. .Result blocks the current thread
        /// until the batch task completes, and the per-item InSertToAssAsync calls are not awaited.
        /// </summary>
        private static Response MongoLoadForAlverix(List<AssortmentItemData> Lass)
        {
            try
            {
                var k = Ass_Insert.ButchInSertToAssAsync(Lass).Result;
                if (k != null) 
                    Lass.ForEach(ass => Ass_Insert.InSertToAssAsync(ass));

                return new Response() { code = "200", title = "success", level = "success" };
            }
            catch (Exception e)
            {
                return new Response() { code = "400", message = e.Message, title = "error", level = "error" };
            }
        }

        /// <summary>
        /// Enriches items in place through a chain of SemanticS lookups, each step feeding the ids
        /// found by the previous one. The chain runs trade name to TnId, then PackId and DVId, then
        /// dosage data, form, method and type, and ends by encrypting those ids. The lookups
        /// compare ids as plain strings, so encryption has to be the last step.
        /// </summary>
        private static void PrepareData(List<AssortmentItemData> Lass)
        {
            try
            {
                var TNs = new List<string>();
                for (var i = 0; i < Lass.Count; i++)
                {
                    // An item with no Name but a TradeName gets the TradeName as its Name.
                    if (string.IsNullOrEmpty(Lass[i].Name) && !string.IsNullOrEmpty(Lass[i].TradeName))
                        Lass[i].Name = Lass[i].TradeName;
                    // TNs has one entry per item, in item order; an item with neither TradeName
                    // nor Name contributes null.
                    TNs.Add(Lass[i].TradeName ?? Lass[i].Name);
                }

                var TNIds = new List<string>();
                // The concept request asks only for level 62, and resTN.Concepts[i] is read as the
                // result for Lass[i], relying on the service keeping request order.
                var resTN = SemanticS.ConcReqList(TNs, new List<ushort>() { 62 });
                for (var i = 0; i < resTN.Concepts.Count; i++)
                {
                    if (resTN.Concepts[i].Count > 0)
                    {
                        // The first concept's id is offset into a TnId string: concept id 123
                        // gives "620000123". Items with no concept keep their TnId, usually empty,
                        // and are filtered out by the Load overloads.
                        Lass[i].TnId = (resTN.Concepts[i][0].id + 620000000).ToString();
                        TNIds.Add(Lass[i].TnId);
                    }
                }

                // TNIds holds only matched items, so the graph is searched by TnId value rather
                // than by position.
                var resTNGr = SemanticS.SemReqListTNFP(TNIds);
                for (var i = 0; i < Lass.Count; i++)
                    if (resTNGr.graph.Count > 0)
                    {
                        // PackId is the idb of the first edge whose ida equals this item's TnId
                        // and whose levelb is 244.
                        var tmpIds = resTNGr.graph.Where(x => x.ida.ToString() == Lass[i].TnId && x.levelb == 244).Select(x => x.idb).ToList();
                        if (tmpIds.Count > 0)
                            Lass[i].PackId = tmpIds[0].ToString();
                    }

                var resTNProp = SemanticS.SemReqList(52, 1600, TNIds, 1, new List<ushort>() { 241, 239, 248, 249, 254 });
                // If the service answers with the fixed request-frequency alert, the call is
                // retried once after 300 ms, and a second failure is not retried.
                if (resTNProp.alerts.message == "Cлишком высокая частота запросов")
                {
                    Task.Delay(300).Wait();
                    resTNProp = SemanticS.SemReqList(52, 1600, TNIds, 1, new List<ushort>() { 241, 239, 248, 249, 254 });
                }

                for (var i = 0; i < Lass.Count; i++)
                    if (resTNProp.graph.Count > 0)
                    {
                        // DVId is the idb of the first edge from this item's TnId, with no level
                        // filter, among the properties requested above.
                        var tmpIds = resTNProp.graph.Where(x => x.ida.ToString() == Lass[i].TnId)
                            .Select(x => x.idb).ToList();
                        if (tmpIds.Count > 0)
                            Lass[i].DVId = tmpIds[0].ToString();
                    }

                var Pids = new List<string>();
                for (var i = 0; i < Lass.Count; i++)
                {
                    if (!string.IsNullOrEmpty(Lass[i].PackId))
                    {
                        try
                        {
                            // FPCache dosage tables are indexed by PackId minus 670000000, so
                            // PackId "670000015" reads index 15. A parse failure or missing index
                            // is swallowed, leaving dosage_id and dosage_value unchanged.
                            Lass[i].dosage_id = SMBarcode.FPCache.DosageIds[uint.Parse(Lass[i].PackId) - 670000000];
                            Lass[i].dosage_value = (uint)SMBarcode.FPCache.DosageValues[uint.Parse(Lass[i].PackId) - 670000000];
                        }
                        catch
                        {
                        }
                        // The PackId is collected even when the cache lookup failed.
                        Pids.Add(Lass[i].PackId);

                    }
                }


                var resPIds = SemanticS.SemReqList(67, 1616, Pids);
                if (resPIds.alerts.message == "Cлишком высокая частота запросов")
                {
                    Task.Delay(300).Wait();
                    resPIds = SemanticS.SemReqList(67, 1616, Pids);
                }

                var formIds = new List<uint>();
                for (var i = 0; i < Lass.Count; i++)
                {
                    if (resPIds.graph.Count > 0)
                    {
                        // form is the idb of the first edge from this item's PackId with levelb
                        // 245; formIds is overwritten for each item.
                        formIds = resPIds.graph.Where(x => x.ida.ToString() == Lass[i].PackId && x.levelb == 245)
                            .Select(x => x.idb).ToList();
                        if (formIds.Count > 0)
                        {
                            Lass[i].form = formIds[0].ToString();
                        }
                    }
                }

                // The request sends every item's form, including null ones, in item order.
                var resFP = SemanticS.SemReqList(34, 1627, Lass.Select(x => x.form).ToList());
                if (resFP.alerts.message == "Cлишком высокая частота запросов")
                {
                    Task.Delay(300).Wait();
                    resFP = SemanticS.SemReqList(34, 1627, Lass.Select(x => x.form).ToList());
                }

                for (var i = 0; i < Lass.Count; i++)
                {
                    if (resFP.graph.Count > 0)
                    {
                        // method is the idb of the first edge at level 1627 from this item's form,
                        // and Type is the display name that resFP.names gives for that id.
                        var methdid = resFP.graph.Where(x => x.ida.ToString() == Lass[i].form && x.level == 1627)
                            .Select(x => x.idb).ToList();
                        if (methdid.Count > 0)
                        {
                            var method = resFP.names.Where(x => x.Key == methdid[0]).Select(x => x.Value).ToList();
                            Lass[i].method = methdid[0].ToString();
                            Lass[i].Type = method[0];
                        }
                    }
                }

                for (var i = 0; i < Lass.Count; i++)
                {
                    // Each item is added once to SmallAssCache, which is keyed by the item itself
                    // with a value of 0.
                    if (!FPCache.SmallAssCache.ContainsKey(Lass[i]))
                        FPCache.SmallAssCache.Add(Lass[i], 0);
                }

                // packIds keeps nulls so that packIds[i] and dtV.fieldsValues[i] stay aligned with
                // Lass[i].
                var packIds = Lass.Select(x => x.PackId).ToList();
                var dtV = SemanticS.GetTD_actual(packIds);

                for (var i = 0; i < Lass.Count; i++)
                    if (!string.IsNullOrEmpty(packIds[i]) && i < dtV.fieldsValues.Count)
                    {
                        Lass[i].dosage_custom = new FDosageCustom();
                        Lass[i].dosage_custom.dosage = new Dosage();
                        // The dosage id is taken from DVId, so it is null whenever DVId is null.
                        Lass[i].dosage_custom.dosage.id =
                            Lass[i] == null && string.IsNullOrEmpty(Lass[i].DVId) ? null : Lass[i].DVId;
                        // When the service returns no values for this pack, id_1, id_2 and type
                        // become empty strings.
                        Lass[i].dosage_custom.dosage.id_1 = dtV.fieldsValues[i] == null ||
                                                            dtV.fieldsValues[i].Count <= 0
                            ? ""
                            : dtV.fieldsValues[i][0].id_1.ToString();
                        Lass[i].dosage_custom.dosage.id_2 = dtV.fieldsValues[i] == null ||
                                                            dtV.fieldsValues[i].Count <= 0
                            ? ""
                            : dtV.fieldsValues[i][0].id_2.ToString();
                        Lass[i].dosage_custom.dosage.type = dtV.fieldsValues[i] == null ||
                                                            dtV.fieldsValues[i].Count <= 0
                            ? ""
                            : dtV.fieldsValues[i][0].type;
                        // value_1 falls back to the cached dosage_value, then 0; for example, no
                        // service values and dosage_value 50 give 50.
                        Lass[i].dosage_custom.dosage.value_1 =
                            dtV.fieldsValues[i] == null || dtV.fieldsValues[i].Count <= 0
                                ? Lass[i].dosage_value.HasValue
                                    ? Lass[i].dosage_value
                                    : 0
                                : dtV.fieldsValues[i][0].value_1;
                        Lass[i].dosage_custom.dosage.value_2 =
                            dtV.fieldsValues[i] == null || dtV.fieldsValues[i].Count <= 0
                                ? new double?(0)
                                : dtV.fieldsValues[i][0].value_2;
                        // With no service values dosage_id is cleared to null; with values, id_1
                        // wins, and a null id_1 keeps the cached dosage_id or 0.
                        Lass[i].dosage_id =
                            dtV.fieldsValues[i] == null || dtV.fieldsValues[i].Count <= 0
                                ? null
                                : dtV.fieldsValues[i][0].id_1 == null
                                    ? Lass[i].dosage_id.HasValue ? Lass[i].dosage_id : 0
                                    : dtV.fieldsValues[i][0].id_1;
                        // dosage_value follows the same rule, with value_1 cast to uint, so any
                        // fractional part is dropped.
                        Lass[i].dosage_value =
                            dtV.fieldsValues[i] == null || dtV.fieldsValues[i].Count <= 0
                                ? null
                                : dtV.fieldsValues[i][0].value_1 == null
                                    ? Lass[i].dosage_value.HasValue ? Lass[i].dosage_value : 0
                                    : dtV.fieldsValues[i][0].value_1 == null
                                        ? null
                                        : (uint?)dtV.fieldsValues[i][0].value_1;
                    }

                // Last step: each non-empty id field is replaced by its encrypted form, so stored
                // items and later comparisons see encrypted values.
                foreach (var ass in Lass)
                {
                    if (!string.IsNullOrEmpty(ass.TnId))
                        ass.TnId = Config.Crypto.Encrypt(ass.TnId);
                    if (!string.IsNullOrEmpty(ass.PackId))
                        ass.PackId = Config.Crypto.Encrypt(ass.PackId);
                    if (!string.IsNullOrEmpty(ass.DVId))
                    {
                        ass.DVId = Config.Crypto.Encrypt(ass.DVId);
                        // dosage.id is only encrypted together with DVId, from which it was
                        // copied.
                        if (ass.dosage_custom != null)
                            ass.dosage_custom.dosage.id = Config.Crypto.Encrypt(ass.dosage_custom.dosage.id);
                    }

                    if (!string.IsNullOrEmpty(ass.method))
                        ass.method = Config.Crypto.Encrypt(ass.method);
                    if (!string.IsNullOrEmpty(ass.form))
                        ass.form = Config.Crypto.Encrypt(ass.form);
                }
            }
            catch (Exception e)
            {
                // Rethrows with the original stack, so the calling Load overload turns the failure
                // into its "403" response.
                throw;
            }
        }
    }
}
