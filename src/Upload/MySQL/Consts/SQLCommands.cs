/*
 * A shared MySqlCommand and an UPDATE statement for lib_67_dyn_codes. Because the command is
 * static, parameters, text and connection set by one caller stay on it for the next. SQLParams
 * fills its parameters, and MySQLPrepare then sets the text and connection.
 */
using MySqlConnector;

namespace AUpload.Upload.MySQL.Consts
{
    public static class SQLCommands
    {
        public static MySqlCommand ToPharmRange = new MySqlCommand();
        public static string CommandText = "UPDATE lib_67_dyn_codes\nSET master_id = @master_id,\n\t`serial` = @serial,\n\tbatch_lot = @batch_lot,\n\tgtin = @gtin,\n\tuse_by_or_expiry = @use_by_or_expiry,\n\thidden_serial = @hidden_serial,\n\t`format` = @format,\n\traw_code = @raw_code,\n\t`comment` = @comment,\n\tlib_67_dyn_batchs_id$seria = @seria_id,\n\tlib_67_dyn_batchs_id$batch = @batch_id,\n\tlib_26_id$status = @status_id,\n\tvalidated = @validated,\n\tauthenticity = @authenticity,\n\tprobability_acquire = @probability_acquire,\n\tprobability_seller = @probability_seller,\n\tscans_count = @scans_count,\n\tlib_902_id$buyer = @buyer_id\nWHERE id = @id;";

        public static void Tst()
        {
            ToPharmRange.Parameters.Add("", MySqlDbType.VarString);

        }

    }
}
