// Stand-in for the Box SDK's models (see BoxStore.cs): only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace Box.V2.Models
{
    public class BoxItem
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Builds the model straight from the local account folder, taking the ID from the index
        /// file and, for a file, its size and last write time in UTC; the Box SDK fills its models
        /// from API responses instead.
        /// </summary>
        internal static BoxItem From(string path)
        {
            if (Directory.Exists(path))
            {
                return new BoxFolder { Id = BoxStore.IdOf(path), Type = "folder", Name = Path.GetFileName(path) };
            }
            var info = new FileInfo(path);
            return new BoxFile { Id = BoxStore.IdOf(path), Type = "file", Name = info.Name, Size = info.Length, ModifiedAt = info.LastWriteTimeUtc };
        }
    }

    public class BoxFolder : BoxItem
    {
    }

    public class BoxFile : BoxItem
    {
        public long? Size { get; set; }
        public DateTimeOffset? ModifiedAt { get; set; }
    }

    public class BoxCollection<T> where T : BoxItem
    {
        public List<T> Entries { get; set; } = new List<T>();
        public int TotalCount { get; set; }
    }

    public class BoxRequestEntity
    {
        public string Id { get; set; }
    }

    public class BoxFolderRequest
    {
        public string Name { get; set; }
        public BoxRequestEntity Parent { get; set; }
    }
}

namespace Box.V2.Exceptions
{
    public class BoxError
    {
        public string Status { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }
    }

    public class BoxException : Exception
    {
        public BoxException(string message) : base(message) { }
        public System.Net.HttpStatusCode StatusCode { get; set; }
        public BoxError Error { get; set; }
    }

    public class BoxSessionInvalidatedException : BoxException
    {
        public BoxSessionInvalidatedException(string message) : base(message) { }
    }
}
