/*
 * Converts a sequence into a DataTable through reflection, with one column per public property of
 * T and one row per element.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace AUpload.Global.Methods
{
    public static class ToDataTableConvert
    {
        public static DataTable ToDataTable<T>(this IEnumerable<T> self)
        {
            var properties = typeof(T).GetProperties();
            DataTable dTable = new DataTable();
            foreach (PropertyInfo info in properties)
                dTable.Columns.Add(info.Name, Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType);

            using (var enumerator = self.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    T entity = enumerator.Current;
                    // Values come in the same property order as the columns were added.
                    dTable.Rows.Add(properties.Select(p => p.GetValue(entity)).ToArray());
                }
            }

            return dTable;
        }
    }
}
