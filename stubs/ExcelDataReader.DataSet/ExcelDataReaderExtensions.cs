// Stand-in for ExcelDataReader.DataSet: AsDataSet over the served ExcelDataReader.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    /// <summary>
    /// Only UseHeaderRow is modelled; the real ExcelDataTableConfiguration also has options such as
    /// EmptyColumnNamePrefix, FilterRow and FilterColumn, and code using this stub cannot set them.
    /// </summary>
    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        // One table per sheet; with UseHeaderRow the first row names the columns.
        public static DataSet AsDataSet(this IExcelDataReader self, ExcelDataSetConfiguration configuration = null)
        {
            var result = new DataSet();
            self.Reset();
            do
            {
                var tableConfiguration = configuration?.ConfigureDataTable?.Invoke(self) ?? new ExcelDataTableConfiguration();
                var table = new DataTable(self.Name);
                var first = true;
                while (self.Read())
                {
                    if (first)
                    {
                        for (var i = 0; i < self.FieldCount; i++)
                        {
                            var name = tableConfiguration.UseHeaderRow ? Convert.ToString(self.GetValue(i)) : null;
                            if (string.IsNullOrEmpty(name))
                                name = "Column" + i;
                            while (table.Columns.Contains(name))
                                name += "_" + i;
                            table.Columns.Add(name, typeof(object));
                        }
                        first = false;
                        if (tableConfiguration.UseHeaderRow)
                            continue;
                    }
                    var values = new object[table.Columns.Count];
                    for (var i = 0; i < values.Length && i < self.FieldCount; i++)
                        values[i] = self.GetValue(i);
                    table.Rows.Add(values);
                }
                result.Tables.Add(table);
            }
            while (self.NextResult());
            return result;
        }
    }
}
