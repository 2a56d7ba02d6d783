/*
 * Buffers rows of strings in memory and appends them to a file as comma-separated text. Rows are
 * added with AddRow and written by Write, which opens the file in append mode, so calling Write
 * twice without ClearContents writes the same rows again. Write throws InvalidOperationException
 * unless FileName was set first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Diagnostics;

namespace CLRTools
{
    public class CSVWriter
    {
        private string mFileName;
        /// <summary>
        /// Rows are stored as given, not copied, so later changes to a collection show up in the
        /// next Write.
        /// </summary>
        private List<StringCollection> mRows = new List<StringCollection>();

        public CSVWriter()
        {
        }

        public CSVWriter(string aFileName)
        {
            FileName = aFileName;
        }

        #region Public Methods
        public string FileName
        {
            get
            {
                return mFileName;
            }

            set
            {
                mFileName = value;
            }
        }

        public void ClearContents()
        {
            mRows.Clear();
        }

        public void AddRow(StringCollection aData)
        {
            this.mRows.Add(aData);
        }

        public void Write()
        {
            if (this.FileName == null)
            {
                Trace.WriteLine("Throw Exception:Unable to write to a file without the file name being set");
                throw new InvalidOperationException();
            }

            // The true argument appends and creates the file if it is absent; encoding is the
            // StreamWriter default, UTF-8 without a byte order mark.
            using (StreamWriter lStream = new StreamWriter(this.FileName, true))
            {
                foreach (StringCollection lRow in mRows)
                {
                    this.WriteRow(lStream, lRow);
                }
            }
        }
        #endregion

        #region Local methods
        /// <summary>
        /// An empty collection still writes a bare line break.
        /// </summary>
        protected void WriteRow(TextWriter aStream, StringCollection aRow)
        {
            // The separator goes between items, not after the last one.
            string lSeparator = string.Empty;
            foreach (String sItem in aRow)
            {
                aStream.Write(lSeparator);
                WriteItem(aStream, sItem);
                lSeparator = ",";
            }
            // Write line termination character sequence
            aStream.Write(Environment.NewLine);
        }

        /// <summary>
        /// Null writes nothing, leaving an empty field. A value containing a quote, comma, CR or LF
        /// is wrapped in quotes with each inner quote doubled, e.g. a "b",c becomes "a ""b"",c".
        /// </summary>
        protected void WriteItem(TextWriter aStream, Object aData)
        {
            if (aData == null)
            {
                return;
            }
            string item = aData.ToString();
            if (item.IndexOfAny(("\",\n\r").ToCharArray()) >= 0)
            {
                item = "\"" + item.Replace("\"", "\"\"") + "\"";
            }
            aStream.Write(item);
        }
        #endregion
    }
}
