// Stand-in for the Box SDK's client and folder manager (see BoxStore.cs): only the members the
// project calls, working on the local account folder.
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Converter;
using Box.V2.Managers;
using Box.V2.Models;
using Box.V2.Request;
using Box.V2.Services;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Box.V2
{
    public class BoxClient
    {
        public BoxClient(BoxConfig config, OAuthSession session)
        {
            Auth = new AuthRepository(config, new BoxService(new HttpRequestHandler()), new BoxJsonConverter(), session);
            FoldersManager = new BoxFoldersManager();
            FilesManager = new BoxFilesManager();
        }

        public AuthRepository Auth { get; private set; }
        public BoxFoldersManager FoldersManager { get; private set; }
        public BoxFilesManager FilesManager { get; private set; }
    }
}

namespace Box.V2.Managers
{
    public class BoxFilesManager
    {
        /// <summary>The file's content.</summary>
        public Task<Stream> DownloadAsync(string id)
        {
            return Task.Run(() => (Stream)File.OpenRead(BoxStore.PathOf(id, false)));
        }
    }

    public class BoxFoldersManager
    {
        public Task<BoxFolder> GetInformationAsync(string id, IEnumerable<string> fields = null)
        {
            return Task.Run(() => (BoxFolder)BoxItem.From(BoxStore.PathOf(id, true)));
        }

        /// <summary>One page of the folder's items: folders first, then files, by name.</summary>
        public Task<BoxCollection<BoxItem>> GetFolderItemsAsync(string id, int limit, int offset = 0, IEnumerable<string> fields = null)
        {
            // The fields argument is ignored and items carry the same data whatever is asked for,
            // unlike Box, which limits the returned fields to those requested.
            return Task.Run(() =>
            {
                var children = BoxStore.Children(BoxStore.PathOf(id, true)).ToList();
                return new BoxCollection<BoxItem>
                {
                    Entries = children.Skip(offset).Take(limit).Select(BoxItem.From).ToList(),
                    TotalCount = children.Count,
                };
            });
        }

        public Task<BoxFolder> CreateAsync(BoxFolderRequest folderRequest, IEnumerable<string> fields = null)
        {
            return Task.Run(() =>
            {
                string path = Path.Combine(BoxStore.PathOf(folderRequest.Parent.Id, true), folderRequest.Name);
                if (Directory.Exists(path) || File.Exists(path))
                {
                    throw BoxStore.Error(HttpStatusCode.Conflict, "item_name_in_use", "Item with the same name already exists");
                }
                Directory.CreateDirectory(path);
                return (BoxFolder)BoxItem.From(path);
            });
        }
    }
}
