/*
 * Static helpers and option holders shared by the partial UserManagement class. The three Chunkify
 * methods cut a DataTable, sequence or list into consecutive sublists of at most chunkSize items,
 * in source order. Each takes successive Skip/Take windows, so a caller can work through a batch
 * one chunk at a time. CloneHttpRequestMessageAsync builds a separate HttpRequestMessage with the
 * same method, URI, version, headers and a buffered copy of the body. A clone like this is needed
 * because a request message can normally be sent only once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ELDANOR.Common;

namespace UserManagement
{
    public partial class UserManagement
    {
        public readonly static string IniFileParameterName = "IniFilesName";
        public readonly static string IniFilesName = "IniFiles.json";
        public readonly static int MaxConcurrency = 10;
        /// <summary>
        /// Default for GenerateSMSOptions.MaxLength. It is read when each options object is
        /// created, so changing it later affects only options built after the change.
        /// </summary>
        public static int MaxSMSLength = 800;
        public class MergeLetterOptions
        {
            public Boolean ReturnLetterIfUserNotFound { get; set; } = false;
            public Boolean includeImagesInMails { get; set; } = false;
            public Boolean IncludePageBreaks { get; set; } = true;
            public String AddOnSQL { get; set; } = "";
            public String PrivateBinPath { get; set; } = "";
        }
        public class GenerateSMSOptions
        {
            public String AddOnSQL { get; set; } = "";
            public String PrivateBinPath { get; set; } = "";
            public Boolean FutureUsers { get; set; } = false;
            public Boolean SendToGuardian { get; set; } = false;
            public int MaxLength { get; set; } = MaxSMSLength;
        }

        /// <summary>
        /// Each pass copies rows i to i+chunkSize-1, and the last chunk holds the remainder. For
        /// example, 25 rows with chunkSize 10 give chunks of 10, 10 and 5 rows. An empty table
        /// gives an empty list.
        /// </summary>
        public static List<List<DataRow>> ChunkifyDataTable(DataTable table, int chunkSize)
        {
            var enumerableTable = table.AsEnumerable();
            List<List<DataRow>> chunks = new List<List<DataRow>>();
            for (int i = 0; i < table.Rows.Count; i += chunkSize)
            {
                chunks.Add(enumerableTable.Skip(i).Take(Math.Min(table.Rows.Count - i, chunkSize)).ToList());
            }

            return chunks;
        }

        /// <summary>
        /// Count() is called again on every pass, and Skip restarts from the beginning each time. A
        /// lazy sequence is therefore enumerated many times and must yield the same items on each
        /// enumeration.
        /// </summary>
        public static List<List<T>> ChunkifyIEnumerable<T>(IEnumerable<T> lst, int chunkSize)
        {
            List<List<T>> chunks = new List<List<T>>();
            for (int i = 0; i < lst.Count(); i += chunkSize)
            {
                chunks.Add(lst.Skip(i).Take(Math.Min(lst.Count() - i, chunkSize)).ToList());
            }

            return chunks;
        }


        public static List<List<T>> ChunkifyList<T>(List<T> lst, int chunkSize)
        {
            List<List<T>> chunks = new List<List<T>>();
            for (int i = 0; i < lst.Count; i += chunkSize)
            {
                chunks.Add(lst.Skip(i).Take(Math.Min(lst.Count - i, chunkSize)).ToList());
            }

            return chunks;
        }

        /// <summary>
        /// A null request returns null. The body is read fully into a MemoryStream and rewound, so
        /// the clone's StreamContent starts at byte zero.
        /// </summary>
        public static async Task<HttpRequestMessage> CloneHttpRequestMessageAsync(HttpRequestMessage req)
        {
            if (req == null)
                return null;

            var clone = new HttpRequestMessage(req.Method, req.RequestUri)
            {
                Version = req.Version
            };

            if (req.Content != null)
            {
                var ms = new MemoryStream();
                await req.Content.CopyToAsync(ms).ConfigureAwait(false);
                ms.Position = 0;
                clone.Content = new StreamContent(ms);

                // Copy the content headers
                foreach (var h in req.Content.Headers)
                    clone.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }

            // Copy the request headers
            foreach (var h in req.Headers)
                clone.Headers.TryAddWithoutValidation(h.Key, h.Value);

            return clone;
        }
    }
}
