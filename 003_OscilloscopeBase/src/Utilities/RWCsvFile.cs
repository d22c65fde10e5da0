/*
 * Reads a CSV file into rows of fields. The first line is dropped as a header, and each remaining
 * line is split at every comma, with no handling of quotes.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;

namespace OscilloscopeBase.Utilities
{
    /// <summary>
    /// 讀/寫 csv檔
    /// </summary>
    public class RWCsvFile {

        /// <summary>
        /// 將每一行以逗號分割
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        IEnumerable<string[]> CreateSource(string[] src)
        {
            // Split keeps empty fields, so "a,,b" gives three.
            return from x in src
                   select x.Split(',');
        }

        /// <summary>
        /// 讀取數值
        /// </summary>
        /// <param name="csvPath">Csv 路徑</param>
        /// <returns>回傳對應的數值</returns>
        public List<string[]> ReadValues(string csvPath)
        {
            string[] strLines = File.ReadAllLines(csvPath, Encoding.Default);
            // An empty file, or one holding only a header, returns null rather than an empty list.
            if (strLines != null && strLines.Length > 1)
            {
                strLines = strLines.Skip(1).ToArray();
                return CreateSource(strLines).ToList();
            }
            return null;
           
        }
    } // end of RWCvsFile
}
