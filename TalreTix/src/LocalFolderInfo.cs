/*
 * Builds an in-memory tree of a local directory: each FolderTree node holds a LocalFolderInfo
 * snapshot, its subfolder nodes and StorageFileInfo entries for its files. The root stores the
 * full path given to the factory, while child nodes store only their own folder name, and
 * GetFullPath and GetTargetPath rebuild paths by walking Parent links up to the root.
 * CreateFullFolderTree scans the whole hierarchy at construction; CreateStepbyFolderTree leaves
 * the lists null until CreateFileList is called on a node. A shared ManualResetEvent lets a caller
 * stop a scan part way, leaving partial lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalmeLix;

namespace TalreTix
{
    [Obsolete]
    public class LocalFolderInfo
    {
        /// <summary>
        /// Values are read once here and not refreshed; the name is the last path segment, e.g.
        /// "C:\data\proj" gives "proj".
        /// </summary>
        public LocalFolderInfo(System.IO.DirectoryInfo di)
        {
            DirectoryName = System.IO.Path.GetFileName(di.ToString());
            LastWriteTime = di.LastWriteTime;
            LastAccessTime = di.LastAccessTime;
            CreationTime = di.CreationTime;
            Attributes = di.Attributes;
        }

        public string DirectoryName { get; private set; }
        public DateTime LastWriteTime { get; private set; }
        public DateTime LastAccessTime { get; private set; }
        public DateTime CreationTime { get; private set; }
        public System.IO.FileAttributes Attributes { get; private set; }
    }

    [Obsolete]
    public class FolderTree
    {
        public string FolderPath { get; private set; } = "";
        public LocalFolderInfo FolderInfo { get; private set; } = null;
        public FolderTree Parent { get; private set; } = null;
        public bool IsRoot { get { return (Parent == null ? true : false); } }
        /// <summary>
        /// Null until CreateFileList runs; a non-null value marks the node as already scanned.
        /// </summary>
        public List<FolderTree> SubFolders { get; private set; } = null;
        public List<StorageFileInfo> FileList { get; private set; } = null;

        public List<string> SubFolderNameList
        {
            get { return SubFolders.Select(x => x.FolderPath).ToList(); }
        }

        public List<string> FileNameList
        {
            get { return FileList.Select(x => x.FileName).ToList(); }
        }

        /// <summary>
        /// Every node of a tree gets the same event instance, and a ManualResetEvent stays set, so
        /// one Set makes every later check in every node stop.
        /// </summary>
        private System.Threading.ManualResetEvent AbortEvent { get; set; }

        //staticメソッド
        public static FolderTree CreateFullFolderTree(string path, System.Threading.ManualResetEvent evAbort)
        {
            // Passes a null name checker, so the full scan keeps every file it can read.
            return new FolderTree(null, path, null, true, evAbort);
        }

        /// <summary>
        /// Only the root node is created; CreateFileList on a node fills its lists, and the child
        /// nodes it creates are left unscanned.
        /// </summary>
        public static FolderTree CreateStepbyFolderTree(string path, System.Threading.ManualResetEvent evAbort)
        {
            return new FolderTree(null, path, null, false, evAbort);
        }

        /// <summary>
        /// Needs SubFolders and FileList built on every node it reaches, since it reads their Count
        /// without null checks.
        /// </summary>
        public static void DumpFolderTree(FolderTree tree)
        {
            Functions.DebugLog(tree.GetFullPath() +"\tフォルダ数\t"+tree.SubFolders.Count.ToString() +"\tファイル数\t" + tree.FileList.Count.ToString());
            foreach(var f  in tree.FileList)
            {
                Functions.DebugLog("\t" + f.FileName);
            }
            foreach(var b in tree.SubFolders)
            {
                DumpFolderTree(b);
            }
        }


        //privateコンストラクタ
        private FolderTree(FolderTree parent, string path, Func<string, bool> IlligalFileNameCodeChecker, bool isCreateSubFolder, System.Threading.ManualResetEvent evAbort)
        {
            Parent = parent;
            FolderPath = path;
            AbortEvent = evAbort;
            // Reading the directory info here makes construction throw for an unreadable folder;
            // CreateFileList catches that per subfolder.
            FolderInfo = new LocalFolderInfo(new System.IO.DirectoryInfo(GetFullPath()));
            if (isCreateSubFolder)
            {
                CreateFileList(IlligalFileNameCodeChecker, isCreateSubFolder);
            }
        }

        public void CreateFileList(Func<string,bool> IlligalFileNameCodeChecker, bool isCreateSubFolder = false)
        {
            // A node is scanned once; a second call returns without rereading the disk.
            if (SubFolders != null)
            {
                return;
            }
            string path = GetFullPath();
            string nowFileName = "";
            SubFolders = new List<FolderTree>();
            FileList = new List<StorageFileInfo>();
            try
            {
                string[] folders = System.IO.Directory.GetDirectories(path);
                if (folders.Count() > 0)
                {
                    foreach (var folder in folders)
                    {
                        // 読めないフォルダは飛ばして、残りを続ける
                        try
                        {
                            // Children get only the folder name plus the same checker, flag and
                            // abort event, so a full scan recurses through the whole tree while a
                            // step-by scan stops at one level.
                            SubFolders.Add(new FolderTree(this, System.IO.Path.GetFileName(folder), IlligalFileNameCodeChecker, isCreateSubFolder, AbortEvent));
                        }
                        catch (Exception e)
                        {
                            Functions.TraceLog("フォルダの情報取得に失敗[" + folder + "] / " + e.Message + ":CreateFileList");
                        }
                        // Returning here leaves FileList empty and SubFolders partial.
                        if (AbortEvent.WaitOne(0))
                        {
                            return;
                        }
                    }
                }
                string[] files = System.IO.Directory.GetFiles(path);
                if (files.Count() > 0)
                {
                    foreach (var file in files)
                    {
                        nowFileName = file;
                        // A file is skipped only when the checker returns true; a null checker
                        // yields null, which is not true, so the file is kept.
                        if (IlligalFileNameCodeChecker?.Invoke(file) != true)
                        {
                            // 読めないファイルは飛ばして、残りを続ける
                            try
                            {
                                FileList.Add(new StorageFileInfo(new System.IO.FileInfo(file)));
                            }
                            catch (Exception e)
                            {
                                Functions.TraceLog("ファイルの情報取得に失敗[" + file + "] / " + e.Message + ":CreateFileList");
                            }
                        }
                        if (AbortEvent.WaitOne(0))
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when GetDirectories or GetFiles fails; nowFileName is non-empty only if
                // file enumeration had begun.
                Functions.DebugLog("ファイルリストが取れない[" + path + "] / " + e.Message, "CreateFileList");
                if(nowFileName.Length > 0)
                {
                   Functions.TraceLog("ファイルの情報取得に失敗[" + nowFileName +"]:CreateFileList");
                }
            }
        }

        /// <summary>
        /// SubFolders is left as it is, so a later CreateFileList call returns early and FileList
        /// stays null.
        /// </summary>
        public void DestroyFileList()
        {
            FileList.Clear();
            FileList = null;
        }

        /// <summary>
        /// Example: root "C:\data\proj", child "a", grandchild "b"; for the grandchild the loop
        /// builds "a\b" and the root adds "C:\data\proj\a\b".
        /// </summary>
        public string GetFullPath()
        {
            if (IsRoot == true)
            {
                return FolderPath;
            }
            FolderTree parent = Parent;
            string path = FolderPath;
            while (parent.IsRoot == false)
            {
                path = System.IO.Path.Combine(parent.FolderPath, path);
                parent = parent.Parent;
            }
            return System.IO.Path.Combine(parent.FolderPath, path);
        }

        /// <summary>
        /// Same walk as GetFullPath, but joined with the storage's PathCombine and using only the
        /// root's last segment: the grandchild above gives "proj", "a" and "b" joined by the
        /// storage.
        /// </summary>
        public string GetTargetPath(ICloudStorage storage)
        {
            if (IsRoot)
            {
                return System.IO.Path.GetFileName(FolderPath);
            }

            FolderTree parent = Parent;
            string path = FolderPath;
            while (parent.IsRoot == false)
            {
                path = storage.PathCombine(parent.FolderPath, path);
                parent = parent.Parent;
            }
            return storage.PathCombine(System.IO.Path.GetFileName(parent.FolderPath), path);
        }

    }

}
