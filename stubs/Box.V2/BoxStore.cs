// Stand-in for the Box SDK (no registry serves it): the Box account lives in a local folder,
// BOX_STUB_ROOT (default: LocalApplicationData/BoxStub). Folder "0" is that folder; every other
// item gets a numeric ID, kept in an index file so that it stays the same between runs.
using Box.V2.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Box.V2
{
    internal static class BoxStore
    {
        private const string IndexName = ".boxstub-ids";

        public static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("BOX_STUB_ROOT");
                if (string.IsNullOrEmpty(root))
                {
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BoxStub");
                }
                Directory.CreateDirectory(root);
                return root;
            }
        }

        /// <summary>
        /// Runs action on the ID index (relative path -> ID) while holding the index file
        /// exclusively, so the client and the service can share one account folder.
        /// </summary>
        private static T WithIndex<T>(Func<Dictionary<string, string>, T> action)
        {
            string path = Path.Combine(Root, IndexName);
            for (int retry = 0; ; retry++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                    {
                        var index = new Dictionary<string, string>();
                        var reader = new StreamReader(stream);
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            var parts = line.Split('\t');
                            if (parts.Length == 2) index[parts[1]] = parts[0];
                        }
                        int count = index.Count;
                        T result = action(index);
                        if (index.Count != count)
                        {
                            stream.SetLength(0);
                            var writer = new StreamWriter(stream);
                            foreach (var pair in index) writer.WriteLine(pair.Value + "\t" + pair.Key);
                            writer.Flush();
                        }
                        return result;
                    }
                }
                catch (IOException) when (retry < 100)
                {
                    Thread.Sleep(20);
                }
            }
        }

        private static string Relative(string fullPath)
        {
            return fullPath.Substring(Root.Length).Replace(Path.DirectorySeparatorChar, '/').Trim('/');
        }

        /// <summary>ID of an existing item, assigned on first sight.</summary>
        public static string IdOf(string fullPath)
        {
            string rel = Relative(fullPath);
            if (rel.Length == 0) return "0";
            return WithIndex(index =>
            {
                if (!index.TryGetValue(rel, out string id))
                {
                    id = (index.Values.Select(long.Parse).DefaultIfEmpty(1000).Max() + 1).ToString();
                    index[rel] = id;
                }
                return id;
            });
        }

        /// <summary>Full path of the item with this ID; 404 when there is none of that kind.</summary>
        public static string PathOf(string id, bool isFolder)
        {
            string path = id == "0" ? Root : WithIndex(index =>
            {
                var rel = index.FirstOrDefault(x => x.Value == id).Key;
                return rel == null ? null : Path.Combine(Root, rel.Replace('/', Path.DirectorySeparatorChar));
            });
            if (path == null || (isFolder ? !Directory.Exists(path) : !File.Exists(path)))
            {
                throw Error(HttpStatusCode.NotFound, "not_found", "Not Found");
            }
            return path;
        }

        public static BoxException Error(HttpStatusCode status, string code, string message)
        {
            return new BoxException(message)
            {
                StatusCode = status,
                Error = new BoxError { Status = ((int)status).ToString(), Code = code, Name = code, Message = message, Description = message },
            };
        }

        /// <summary>Folders first, then files, each by name, as the account folder holds them.</summary>
        public static IEnumerable<string> Children(string folder)
        {
            var folders = Directory.GetDirectories(folder).OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
            var files = Directory.GetFiles(folder).Where(x => Path.GetFileName(x) != IndexName).OrderBy(x => x, StringComparer.OrdinalIgnoreCase);
            return folders.Concat(files);
        }
    }
}
