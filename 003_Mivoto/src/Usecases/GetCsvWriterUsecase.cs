/*
 * Builds a TableWriter whose delegates write CSV into one in-memory StringWriter, with a column
 * counter kept in the closure; each Create call gets its own writer and counter.
 */
using Mivoto.Util;
using TableWriteHelper = Mivoto.Util.TableWriteHelper;
using System;
using System.IO;

namespace Mivoto.Usecases
{
    /// <summary>
    /// CSV文字列を作るライター
    /// </summary>
    public class GetCsvWriterUsecase
    {
        /// <summary>
        /// CSVライター src/AppCore/Util/TableWriteHelper.cs の CSV 版
        /// </summary>
        public TableWriteHelper.TableWriter Create()
        {
            var writer = new StringWriter();
            var columnCount = 0;
            return new TableWriteHelper.TableWriter
            {
                Write = token =>
                {
                    // The counter only decides whether a comma goes before the field.
                    if (columnCount != 0)
                    {
                        writer.Write(',');
                    }
                    // Every field is quoted and inner quotes are doubled, and null becomes an
                    // empty field, so a"b is written as "a""b".
                    writer.Write($"\"{(token ?? "").Replace("\"", "\"\"")}\"");

                    columnCount += 1;
                },
                NewLine = () =>
                {
                    writer.WriteLine();
                    columnCount = 0;
                },
                Close = () => writer.Close(),
                GetContents = () => writer.ToString()
            };
        }
    }
}
