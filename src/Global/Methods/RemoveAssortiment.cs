/*
 * Removes pharmacy assortment items through Ass_delete, taking either a spreadsheet or CSV file or
 * an in-memory item list, after CheckRights confirms that every item's PharmId is in the caller's
 * allowed ids. Before deletion, PrepareData fills in missing trade-name, pack, dosage and form ids
 * through semantic lookups and stores them encrypted. MongoRemove deletes while the shared
 * Config.Collection list temporarily holds the items' PharmId strings, and MongoRemForD runs a
 * second deletion through DeleteD. Failures come back as Response objects rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AUpload.CheckRights.Methods;
using AUpload.Parser.Methods;
using AUpload.Global.Models;
using AUpload.Upload.Mongo.Methods;
using AUpload.Upload.Mongo.Models;
using ExcelDataReader;
using MongoDB.Driver;
using Newtonsoft.Json;
using SMBarcode;
using SMBarcode.Methods;
using UMKBRequests.Models.API.Semantic;
namespace AUpload.Global.Methods
{
    public static class RemoveAssortiment
    {
        /// <summary>
        /// Reads every sheet with ExcelDataReader, using the first row as column names, and handles
        /// the tables in order. A table that fails the rights check returns 400 at once, even if
        /// earlier tables were already removed. Otherwise the result is the last table's
        /// MongoRemove response.
        /// </summary>
        public static async Task<Response> Remove(string FilePath, List<uint> AvalIds)
        {
            try
            {
                DataSet DtSet = new DataSet();
                // Registering the code-pages provider makes Windows-1252 available on .NET Core,
                // which the CSV fallback encoding below needs.
                System.Text.EncodingProvider EP = System.Text.CodePagesEncodingProvider.Instance;
                EP.GetEncoding(1252);
                System.Text.Encoding.RegisterProvider(EP);

                using (var stream = File.Open(FilePath, FileMode.Open, FileAccess.Read))
                {
                    var cnf = new ExcelReaderConfiguration();
                    cnf.FallbackEncoding = System.Text.Encoding.GetEncoding(1252);
                    // Zero makes ExcelDataReader analyse the whole CSV file when detecting
                    // encoding and separator.
                    cnf.AnalyzeInitialCsvRows = 0;
                    using (var WrKB = ExcelReaderFactory.CreateReader(stream, cnf))
                    {
                        DtSet = WrKB.AsDataSet(new ExcelDataSetConfiguration()
                        {
                            ConfigureDataTable = (_) => new ExcelDataTableConfiguration()
                            {
                                                       UseHeaderRow = true,
                                                       ReadHeaderRow = (rowReader) => { rowReader.ToString(); }
                                                   }
                    });
                    }
                }

                List<string> invalidTns = new List<string>();
                Response removed = null;
                foreach (DataTable table in DtSet.Tables)
                {
                    var Lass = FenrevexParser.FenrevexToAss(table).ToList();
                    //Upload auth
                    if (AUpload.CheckRights.Methods.CheckRights.Check(Lass, AvalIds))
                    {
                        // Each item is copied to a local so it can be passed by ref to
                        // PrepareData, then written back; awaiting inside the loop keeps the items
                        // strictly sequential.
                        for(int i = 0; i < Lass.Count; i++)
						{
                            var ass = Lass[i];
                            await Task.Run(() => PrepareData(ref ass, ref invalidTns));
                            Lass[i] = ass;
                        }

                        // For this Config.MongoBase value the DeleteD pass is started without
                        // being awaited, so its Response is discarded and it may run alongside
                        // MongoRemove.
                        if(Config.MongoBase == "GalleLor")
							Task.Factory.StartNew(() => MongoRemForD(Lass));
                        removed = await Task.Factory.StartNew(() => MongoRemove(Lass));
                        continue;
                    }

                    return new Response
                    {
                        code = "400",
                        message = "You have no rights!",
                        title = "error",
                        level = "error",
                    };
                }

                // removed is still null only when the file contains no tables, which also yields
                // the no-rights response.
                return removed ?? new Response
                {
                    code = "400",
                    message = "You have no rights!",
                    title = "error",
                    level = "error",
                };
            }
            catch (Exception e)
            {
                // Any exception, such as a missing file or an unreadable format, becomes a 403
                // with the exception message as title and its stack trace as message.
                return new Response
                {
                    code = "403",
                    message = e.StackTrace,
                    title = e.Message,
                    level = "error",
                };
            }
        }

        /// <summary>
        /// Same flow for items already in memory, except that MongoRemForD always runs,
        /// synchronously and before MongoRemove, whatever Config.MongoBase is; its Response is
        /// ignored.
        /// </summary>
        public static async Task<Response> Remove(List<AssortmentItemData> Lass, List<uint> AvalIds)
        {
            try
            {
                List<string> invalidTns = new List<string>();
                //Upload auth
                if (AUpload.CheckRights.Methods.CheckRights.Check(Lass, AvalIds))
                {
                    for (int i = 0; i < Lass.Count; i++)
                    {
                        var ass = Lass[i];
                        await Task.Run(() => PrepareData(ref ass, ref invalidTns));
                        Lass[i] = ass;
                    }

                    MongoRemForD(Lass);
                    return await Task.Factory.StartNew(() => MongoRemove(Lass));
                }

                return new Response
                {
                    code = "400",
                    message = "You have no rights!",
                    title = "error",
                    level = "error",
                };
            }
            catch (Exception e)
            {
                return new Response
                {
                    code = "403",
                    message = e.StackTrace,
                    title = e.Message,
                    level = "error",
                };
            }
        }

        /// <summary>
        /// Saves Config.Collection, replaces it with one PharmId string per item (duplicates kept,
        /// a null PharmId becomes "0"), deletes each item, and restores the saved list in finally.
        /// The swapped list is visible to any other code reading Config.Collection until then.
        /// </summary>
        private static Response MongoRemove(List<AssortmentItemData> Lass)
        {
            var collections = Config.Collection;
            try
            {
                Config.Collection = new List<string>();
                foreach(var p in Lass)
                    Config.Collection.Add(p.PharmId.GetValueOrDefault().ToString());
                foreach (var xp in Lass)
                {
                    // The JSON round trip converts AssortmentItemData into the AssItemData shape
                    // Ass_delete takes, matching properties by name.
                    var assD = JsonConvert.DeserializeObject<AssItemData>(JsonConvert.SerializeObject(xp));
                    var ex = Ass_delete.Delete(assD);
                    // Delete reports failure by returning an exception. Throwing it stops at the
                    // first failing item and yields a 400 with its message, while earlier
                    // deletions stay done.
                    if (ex != null) throw ex;
                }

                return new Response
                {
                    code = "200",
                    title = "success",
                    level = "success",
                };
            }
            catch (Exception e)
            {
                return new Response
                {
                    code = "400",
                    message = e.Message,
                    title = "error",
                    level = "error",
                };
            }
            finally
            {
                Config.Collection = collections;
            }
        }

		/// <summary>
		/// Same conversion as MongoRemove, but DeleteD's return value is ignored, so only thrown
		/// exceptions produce the 400.
		/// </summary>
		private static Response MongoRemForD(List<AssortmentItemData> Lass)
		{
			try
			{
                foreach (var p in Lass)
                {
					var x = JsonConvert.DeserializeObject<AssItemData>(JsonConvert.SerializeObject(p));
					Ass_delete.DeleteD(x);
				}

				return new Response
				{
					code = "200",
					title = "success",
					level = "success",
				};
			}
			catch (Exception e)
			{
				return new Response
				{
					code = "400",
					message = e.Message,
					title = "error",
					level = "error",
				};
			}
		}

		/// <summary>
		/// Works only when TnId is empty; items that already carry a TnId are left untouched. When
		/// the name finds no trade-name concept, the item is logged in invalidTns and returned
		/// unchanged. Every exception is swallowed, so a failed lookup can leave the item partly
		/// filled.
		/// </summary>
		private static void PrepareData(ref AssortmentItemData ass, ref List<string> invalidTns)
		{
			try
			{
                if(ass.TnId == null || ass.TnId == "")
				{
					// Searches by TradeName, or by Name when TradeName is null. The first
					// concept's id is offset by 620000000 before encryption; for example, id 1234
					// is stored as Encrypt(620001234).
					ResultConcept tn = SemanticS.TNSearch(ass.TradeName ?? ass.Name);
					if (tn.Concepts.Count == 0)
					{
						invalidTns.Add(ass.PharmPackId + " " + ass.TradeName);
						return;
					}
					else
						ass.TnId = Config.Crypto.Encrypt(620000000 + tn.Concepts[0].id);

					if(ass.PackId == null || ass.PackId == "")
					{
						if (ass.Name == "" && ass.TradeName != "")
							ass.Name = ass.TradeName;
						// The pack id is SMBarcode's master id, computed from the barcode (or
						// GTIN), manufacturer, name, dosage and quantity, plus 670000000; a result
						// of 42 gives "670000042".
						ass.PackId = (670000000u + SMBarcode.Drug.GetMasterIdLib67(new ModFP()
						{
							Barcode = ass.Barcode ?? ass.GTIN,
							Manuf = ass.Manufacturer,
							name = ass.Name ?? ass.TradeName,
							Dosage = ass.Dosage,
							Quantity = ass.Quantity.ToString()
						})) + "";

						// When createDrug's reply does not parse as a uint, 0 is used, giving
						// "670000000".
						if ((ass.PackId == "" || ass.PackId == null)  && ass.TnId != "" && !string.IsNullOrEmpty(ass.TnId))
							ass.PackId = (670000000 + (uint.TryParse(UMKBGetInfo.createDrug(ass.TradeName, ass.Barcode), out uint outer) ? outer : 0)) + "";
						// Stored encrypted like TnId; the semantic queries below decrypt it again.
						ass.PackId = Config.Crypto.Encrypt(ass.PackId);
					}

					if(ass.DVId == null || ass.DVId == "")
					{
						// Queries the relations of the decrypted TnId. In the second graph entry,
						// whichever end's id starts with "52" becomes the encrypted DVId, checking
						// ida before idb.
						ResultSemantic req = SemanticS.SemReq(52, 1600, Config.Crypto.Decrypt(ass.TnId), 1, 241);
						string dv = "";
						if (req.graph.Count > 1)
						{
							if (req.graph[1].ida.ToString().StartsWith("52"))
							{
								dv = req.names[req.graph[1].ida];
								ass.DVId = Config.Crypto.Encrypt(req.graph[1].ida);
							}
							else
								if (req.graph[1].idb.ToString().StartsWith("52"))
							{
								dv = req.names[req.graph[1].idb];
								ass.DVId = Config.Crypto.Encrypt(req.graph[1].idb);
							}
						}
						// Runs only while DVId was empty, whatever the query above found. Among
						// the names related to the pack's second graph entry, a key starting with
						// "69" and not ending in "947" becomes form, and a key starting with "26"
						// gives the method id and Type; later matches overwrite earlier ones.
						ResultSemantic packForm = SemanticS.SemReq(67, 1616, Config.Crypto.Decrypt(ass.PackId));
						if (packForm.graph.Count > 1)
						{
							ResultSemantic formMethod = SemanticS.SemReq(34, 1627, packForm.graph[1].idb.ToString());
							int methodId = 0;
							string form = "";
							string type = "";
							foreach (var name in formMethod.names)
							{
								if (name.Key.ToString().StartsWith("69") && !name.Key.ToString().EndsWith("947"))
									form = name.Key.ToString();
								if (name.Key.ToString().StartsWith("26"))
								{
									methodId = (int)name.Key;
									type = name.Value;
								}
							}
							// With no "26" key, method is the encryption of "0" and form the
							// encryption of an empty string.
							ass.method = Config.Crypto.Encrypt(methodId.ToString());
							ass.form = Config.Crypto.Encrypt(form);
							ass.Type = type;
						}
					}

					// Adds the enriched item to the shared FPCache.SmallAssCache; the ContainsKey
					// guard avoids Add's duplicate-key exception.
					if (!FPCache.SmallAssCache.ContainsKey(ass))
						FPCache.SmallAssCache.Add(ass, 0);
				}
			}
			catch (Exception e)
			{
				
			}
		}
	}
}
