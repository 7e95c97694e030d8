/*
 * Defines the request and response shapes for recognizing texts. Each response wraps parsing
 * scenarios, and each scenario lists meaning objects. List properties start empty on a new
 * instance.
 */
using System;
using System.Collections.Generic;

namespace AUpload.Global.Models
{
    public class RecognizeReq
    {
        public UMKBRequests.Models.API.Codes.Permit permit { get; set; }
        public List<string> texts { get; set; }
        public uint method { get; set; }
    }
    public class RecognizeResp
    {
       public List<UberPS> ps { get; set; } = new List<UberPS>();

    }
    public class UberPS
    {
        public ParsingScenario _1 { get; set; } 
    }
    public class ParsingScenario
    {
        public uint idScenario { get; set; }
        public List<MeaningObject> meaningObject { get; set; } = new List<MeaningObject>();
    }
    public class MeaningObject
    {
        /// <summary>
        /// MeaningObject uses public fields rather than properties.
        /// </summary>
        public string val;
        public UInt16 level;
        public string levelname;
        public uint id;
        public string name;
        public string shortname;
        public string pattern;
    }
    /// <summary>
    /// Pairs a name with its meaning objects. RecognRet gathers these pairs into one list.
    /// </summary>
    public class RetShit
    {
        public string name { get; set; }
        public List<MeaningObject> mo { get; set; }
    }
    public class RecognRet
    {
        public List<RetShit> rs { get; set; } = new List<RetShit>();
    }
}
