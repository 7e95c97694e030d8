// Stand-in for ExcelDataReader.DataSet (not served by any registry): builds a DataSet from ExcelDataReader's reader,
// one DataTable a sheet, the header row giving the column names when UseHeaderRow is set.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
        public Action<IExcelDataReader> ReadHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var set = new DataSet();
            do
            {
                var conf = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                var table = new DataTable(reader.Name);
                bool header = conf.UseHeaderRow;
                while (reader.Read())
                {
                    if (table.Columns.Count == 0)
                        for (int c = 0; c < reader.FieldCount; c++)
                            table.Columns.Add(header ? Convert.ToString(reader.GetValue(c)) ?? "Column" + c : "Column" + c, typeof(object));
                    if (header)
                    {
                        // ReadHeaderRow runs here after the header row has been read and its cells
                        // taken as column names, unlike ExcelDataReader, which calls it first so
                        // it can skip rows above the header.
                        conf.ReadHeaderRow?.Invoke(reader);
                        header = false;
                        continue;
                    }
                    var row = table.NewRow();
                    for (int c = 0; c < table.Columns.Count; c++)
                        row[c] = reader.GetValue(c) ?? DBNull.Value;
                    table.Rows.Add(row);
                }
                set.Tables.Add(table);
            } while (reader.NextResult());
            return set;
        }
    }
}
