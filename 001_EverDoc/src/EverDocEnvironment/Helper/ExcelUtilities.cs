using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using AbLog.Commons.Interfaces;
using EverDocCommons.Model.Enums;
using ExcelDataReader;
using ExcelDataReader.Exceptions;

namespace EverDocEnvironment.Helper
{
    /// <summary>
    /// Reads Excel workbooks (xls and xlsx), one table a sheet. The password opens an encrypted
    /// workbook and may be null for one that is not.
    /// </summary>
    public static class ExcelUtilities
    {
        /// <summary>
        /// The cells of all sheets, a row a line with the cells of a row split by tabs; null when
        /// the workbook can't be read.
        /// </summary>
        public static string GetText(IAbLog log, string path, string password)
        {
            DataSet dataSet = GetDataSet(log, path, password).Item2;

            if (dataSet == null)
                return null;

            var text = new StringBuilder();

            foreach (DataTable table in dataSet.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    text.AppendLine(string.Join("\t", row.ItemArray.Select(cell => Convert.ToString(cell))));
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// The number of sheets; 0 when the workbook can't be read.
        /// </summary>
        public static int GetTableCount(IAbLog log, string path, string password)
        {
            return GetDataSet(log, path, password).Item2?.Tables.Count ?? 0;
        }

        /// <summary>
        /// Success with a table a sheet (named as the sheet, columns Column1, Column2 …), or
        /// PasswordProtected when the password is missing or wrong, or Failure; the set is null
        /// unless the result is Success.
        /// </summary>
        public static Tuple<MicrosoftOfficeConverterResult, DataSet> GetDataSet(IAbLog log, string path, string password)
        {
            try
            {
                using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream, new ExcelReaderConfiguration { Password = password }))
                {
                    var dataSet = new DataSet();

                    do
                    {
                        DataTable table = dataSet.Tables.Add(reader.Name);

                        for (int column = 1; column <= reader.FieldCount; column++)
                        {
                            table.Columns.Add($"Column{column}", typeof(object));
                        }

                        while (reader.Read())
                        {
                            DataRow row = table.NewRow();
                            for (int column = 0; column < reader.FieldCount; column++)
                            {
                                row[column] = reader.GetValue(column);
                            }
                            table.Rows.Add(row);
                        }
                    } while (reader.NextResult());

                    return new Tuple<MicrosoftOfficeConverterResult, DataSet>(MicrosoftOfficeConverterResult.Success, dataSet);
                }
            }
            catch (InvalidPasswordException)
            {
                log?.Warn($"Workbook is password-protected. ({path})");
                return new Tuple<MicrosoftOfficeConverterResult, DataSet>(MicrosoftOfficeConverterResult.PasswordProtected, null);
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                log?.Error($"Error while reading workbook {path}", ex);
                return new Tuple<MicrosoftOfficeConverterResult, DataSet>(MicrosoftOfficeConverterResult.Failure, null);
            }
        }
    }
}
