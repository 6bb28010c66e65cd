/*
 * Builds one level of a cloud-side folder tree on demand. CreateFileList asks the cloud storage
 * for a folder's subfolders and files, wraps each subfolder in a new tree node without listing
 * that node's contents, and honours the shared abort event. Paths are built by walking Parent
 * links up to the root. Names are joined with the storage's separator, except in GetTargetPath,
 * which uses the local one.
 */
using CalmeLix;
using System;
using System.Collections.Generic;
using System.IO;

namespace TalreTix
{
    /// <summary>
    /// クラウドバックアップ対象フォルダ
    /// </summary>
    public class SourceFolderTreeCloud : SourceFolderTree
    {
        /// <summary>
        /// クラウド内ファイルリストに接続して、ファイル情報を作成する
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="folderinfo"></param>
        /// <param name="isCreateSubFolder"></param>
        public SourceFolderTreeCloud(SourceFolderTree parent, StorageFolderInfo folderinfo, bool isCreateSubFolder):base(parent, folderinfo, isCreateSubFolder)
        {
        }

        public override void CreateFileList(Func<string, bool> IlligalFileNameCodeChecker = null, bool isCreateSubFolder = false)
        {
            // SubFolders is set before the fetch, so once a call has started, later calls return
            // at once. This holds even if that call aborted or threw, leaving the lists partial or
            // empty.
            if(SubFolders != null) return;

            string path = GetFullPath();

            // 次の階層のフォルダIDを含むフォルダリスト
            var dirlist = new List<StorageFolderInfo>();
            // ファイルリストを作成
            FileList = new List<StorageFileInfo>();
            // サブフォルダリストを作成
            SubFolders = new List<SourceFolderTree>();
            // A false result during an abort returns quietly with empty lists. Any other false
            // result becomes a BackupErrorException that carries the storage's last error message.
            if (!SourceFolderTreeManager.CloudStorage.GetFolderAndFileList(FolderInfo, dirlist, FileList, SourceFolderTreeManager.AbortEvent))
            {
                if (SourceFolderTreeManager.AbortEvent.WaitOne(0))
                {
                    return;
                }
                throw new BackupErrorException($"フォルダー「{FolderInfo.DirectoryName}」の情報を取得出来ません。({SourceFolderTreeManager.CloudStorage.LastErrorMessage})", EventLogID.Error);
            }

            // フォルダのみ繰り返し
            foreach (StorageFolderInfo item in dirlist) {
                // Each child gets a new folder info linked to this folder by name and item ID. Its
                // own contents stay unlisted until CreateFileList is called on it.
                SubFolders.Add(new SourceFolderTreeCloud(this, 
                    new StorageFolderInfo(FolderInfo, item.DirectoryName, item.ItemID), isCreateSubFolder));
                // 中止要求をチェック
                if (SourceFolderTreeManager.AbortEvent.WaitOne(0)) {
                    return;
                }
            }
        }

        public override string GetFullPath()
        {
            // The full path is RootFolder joined with the relative path by the storage's own
            // combiner.
            return SourceFolderTreeManager.CloudStorage.PathCombine(SourceFolderTreeManager.RootFolder, GetRelativePath());
        }

        public override string GetRelativePath()
        {
            // The root contributes no name. For root > A > B, this returns A and B joined by the
            // storage combiner, stopping before the root.
            if (IsRoot) return "";
            string path = FolderName;
            SourceFolderTree folder = this.Parent;
            while (folder.IsRoot == false) {
                path = SourceFolderTreeManager.CloudStorage.PathCombine(folder.FolderName, path);
                folder = folder.Parent;
            }
            return path;
        }

        /// <summary>
        /// Does the same walk as GetRelativePath but joins with Path.Combine, so B under A gives
        /// "A\B" on Windows.
        /// </summary>
        public string GetTargetPath()
        {
            if (IsRoot) return "";
            string path = FolderName;
            SourceFolderTree folder = this.Parent;
            while (folder.IsRoot == false) {
                path = Path.Combine(folder.FolderName, path);
                folder = folder.Parent;
            }
            return path;

        }
    }
}
