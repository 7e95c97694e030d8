/*
 * Runs the shared UPDATE in a set order: parameters from the first item, then the text, then a new
 * connection from Config.SQLConnStr, which is opened before the command executes.
 */
using AUpload.Upload.MySQL.Consts;
using MySqlConnector;
using System.Collections.Generic;

namespace AUpload.Upload.MySQL.Methods
{
    public static class MySQLPrepare
    {
        public async static void TestWrite(List<Global.Models.AssortmentItemData> Lass)
        {
            SQLParams.TestParam(Lass);
            SQLCommands.ToPharmRange.CommandText = SQLCommands.CommandText;
            SQLCommands.ToPharmRange.Connection = new MySqlConnection(Config.SQLConnStr);
            SQLCommands.ToPharmRange.Connection.Open();
            SQLCommands.ToPharmRange.ExecuteNonQuery();

        }
    }
}
