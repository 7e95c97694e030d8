/*
 * Holds process-wide static settings: service keys, the MySQL connection string, a crypto object
 * and Mongo collection names. Setup must run before anything reads these values, since FPCache and
 * MySQLPrepare read SQLConnStr straight from here. Assigning SQLConnStr also copies the value into
 * SMBarcode.Configuration, so both libraries get the same string from one assignment.
 */
using System;
using System.Collections.Generic;
using AUpload;
using UMKBUtils;

namespace AUpload
{
    public static class Config
    {
        public const int ScriptId = 5714;
        public const int ScriptId_Rec = 4543;

        private const string MongoAddress = "@";
        private const string MongoPrefix = "mongodb://";
        private const string NameOfMongoBase = "PHTForSLF";

        private static string MongoLogin;


        public static string RecognizeURL { get; set; } = "https://recognize.example/api/pars/MeaningObjects";
        public static string RecognizeKey { get; set; }

        public static string GraphKey { get; set; }

        public static string GraphKeyList { get; set; }
        public static string ConceptListKey { get; set; }


        public static string AbdParseKey { get; set; }

        public static string TableGetKey { get; set; }

        public static string ConceptKey { get; set; }
        public static string NamesKey { get; set; }

        public static BigIdCryptography Crypto { get; set; }

        /// <summary>
        /// The connection string is checked before any assignment, so a throw leaves every setting
        /// unchanged. A null Collections yields the default pair "assortiment" and
        /// "assortiment_small", while an empty list stays empty.
        /// </summary>
        public static void Setup(string UMKB_MYSQL_CONNECTION_STRING, string ABD_PARSE_KEY, string TABLEGET_KEY, string GRAPH_KEY, string CONCEPT_KEY, BigIdCryptography Crypt, string GraphList, string ConceptList, List<string> Collections = null, string RecognizeKey = null)
        {
            if (string.IsNullOrEmpty(UMKB_MYSQL_CONNECTION_STRING)) throw new Exception("UMKB_MYSQL_CONNECTION_STRING must be set!");
            AbdParseKey = ABD_PARSE_KEY;
            SQLConnStr = UMKB_MYSQL_CONNECTION_STRING;
            GraphKey = GRAPH_KEY;
            ConceptKey = CONCEPT_KEY;
            TableGetKey = TABLEGET_KEY;
            Crypto = Crypt;
            GraphKeyList = GraphList;
            ConceptListKey = ConceptList;
            // The class name is needed because the RecognizeKey parameter hides the property, and
            // without it the parameter would be assigned to itself.
            Config.RecognizeKey = RecognizeKey;
            Collection = Collections ?? new List<string> { "assortiment", "assortiment_small" };
        }

        public static string MongoDb { get; set; }

        /// <summary>
        /// The flag is the inverse of the argument: calling with no argument leaves
        /// UseApriorAddress true, and passing true sets it false.
        /// </summary>
        public static void ConfigMongoAddress(bool configure = false)
        {
            UseApriorAddress = !configure;
        }

        private static bool UseApriorAddress = true;

        public static string MongoBase { get; set; }

        private static string assortiment;

        /// <summary>
        /// A null backing value reads back as "", so callers get an empty string rather than null
        /// even after a null is assigned.
        /// </summary>
        public static string Assortiment { get => assortiment == null ? "" : assortiment; set => assortiment = value; }

        public static List<string> Collection = new List<string>();

        public static string SQLConnStrDev { get; set; }
        private static string SQLConnectionString;

        public static string SQLConnStr
        {
            get
            {
                return SQLConnectionString;
            }
            // Only assignments made through this setter reach SMBarcode.Configuration, because
            // writing SQLConnectionString directly would not copy the value there.
            set
            {
                SQLConnectionString = value;
                SMBarcode.Configuration.UMKB_MYSQL_CONNECTION_STRING = value;
            }
        }


    }
}
