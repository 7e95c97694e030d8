/*
 * Decides whether every assortment item in a request belongs to a pharmacy id the caller may
 * access. The two list-based overloads map each distinct PharmId to whether it matched any allowed
 * id, and pass only when no entry stayed false. The third overload denies every request.
 */
using System.Collections.Generic;
using AUpload.Global.Consts;
using AUpload.Global.Models;
using AUpload.Interfaces;
using AUpload.Parser.Methods;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Caching.Memory;
using SMBarcode;
using ECPLib.Common.Drugs.Models;
using AUpload.Global;
using SMBarcode.Methods;
using UMKBRequests.Models.API.Semantic;
using UMKBRequests.Models.API;
using MongoDB.Bson;
using Newtonsoft.Json;
using AUpload.Upload.Mongo.Methods;
using AUpload.Upload.Mongo.Models;

namespace AUpload.CheckRights.Methods
{
    static class CheckRights
    {
        public static bool Check(Input inp)
        {
            var AvailableIds = inp.AvalIds;
            var Dict = new Dictionary<uint?, bool>();
            foreach (var ass in inp.Lass)
            {
                // Each distinct PharmId starts as not allowed; a repeated PharmId keeps its single
                // entry, so it is checked once per occurrence but recorded once.
                if (!Dict.ContainsKey(ass.PharmId))
                    Dict.Add(ass.PharmId, false);
                // Linear scan of the allowed ids, stopping at the first match.
                foreach (var Id in AvailableIds)
                    if (ass.PharmId == Id)
                    {
                        Dict[ass.PharmId] = true;
                        break;
                    }
            }

            // An empty item list leaves the map empty, so it passes.
            if (!Dict.ContainsValue(false))
                return true;
            else return false;
        }

        public static bool Check(List<AssortmentItemData> Lass, List<uint> AvailIds)
        {
            var AvailableIds = AvailIds;
            var Dict = new Dictionary<uint?, bool>();
            foreach (var ass in Lass)
            {
                if (!Dict.ContainsKey(ass.PharmId))
                    Dict.Add(ass.PharmId, false);
                foreach (var Id in AvailableIds)
                    if (ass.PharmId == Id)
                    {
                        Dict[ass.PharmId] = true;
                        break;
                    }
            }

            if (!Dict.ContainsValue(false))
                return true;
            else return false;
        }

        /// <summary>
        /// Always denies; the request payload is never inspected.
        /// </summary>
        public static bool Check(APIRequestAss data)
        {
            return false;
        }
    }
}
