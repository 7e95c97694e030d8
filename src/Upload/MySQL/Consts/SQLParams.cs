/*
 * Replaces the shared command's parameters with those listed by the first item's reflection; an
 * empty list throws at Lass[0].
 */
using System.Collections.Generic;

namespace AUpload.Upload.MySQL.Consts
{
    public static class SQLParams
    {
        public static void TestParam(List<Global.Models.AssortmentItemData> Lass)
        {
            var i = Lass[0];
            SQLCommands.ToPharmRange.Parameters.Clear();
            SQLCommands.ToPharmRange.Parameters.AddRange(((Global.BaseReflection)i).ListProperties().ToArray());
        }
    }
}
