/*
 * Builds one level of a local folder tree from the file system. CreateFileList lists a directory's
 * subdirectories and files, drops ignored links and rejected names, optionally fetches file-system
 * IDs, and stops early when the shared abort event is set. A BackupErrorException propagates to
 * the caller, while any other exception is only traced, leaving the lists partly filled. The path
 * helpers walk Parent links up to the root and join names with Path.Combine or, in GetTargetPath,
 * with a cloud storage's combiner.
 */
using CalmeLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.AccessControl;

namespace TalreTix
{
    /// <summary>
    /// ローカルバックアップ対象フォルダ
    /// </summary>
    public class SourceFolderTreeLocal : SourceFolderTree
    {
        /// <summary>
        /// ローカルフォルダアクセス用のファイル情報を作成する
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="folderinfo"></param>
        /// <param name="isCreateSubFolder">サブフォルダのファイルリストを作成する</param>
        public SourceFolderTreeLocal(SourceFolderTree parent, StorageFolderInfo folderinfo, bool isCreateSubFolder) : base(parent, folderinfo, isCreateSubFolder)
        {
        }

        /// <summary>
        /// 指定したフォルダのファイルリストを作成する
        /// </summary>
        /// <param name="IlligalFileNameCodeChecker"></param>
        /// <param name="isCreateSubFolder"></param>
        public override void CreateFileList(Func<string, bool> IlligalFileNameCodeChecker = null, bool isCreateSubFolder = false)
        {
            // 既に作成済みの場けは、何もしない
            if (SubFolders != null) return;

            // For the root, the relative path is "", so Path.Combine yields RootFolder itself.
            string path = GetFullPath();
            // Holds the name of the file being read so the catch block can report it. It stays ""
            // when the failure happens during the directory phase.
            string errorFileName = "";

            // Both lists are set before any listing starts, so a repeat call returns at once, even
            // after an abort or a caught exception left them partial.
            SubFolders = new List<SourceFolderTree>();
            FileList = new List<StorageFileInfo>();

            try {
                string[] directories = Directory.GetDirectories(path);
                if (directories.Count() > 0) {
                    foreach (var item in directories) {
                        // 無視するフラグが立っているシンボリックリンクもしくはジャンクションのパスならば
                        DirectoryInfo di = new DirectoryInfo(item);
                        // A subdirectory is skipped only when all of these hold: its attributes
                        // are not -1, the ignore-links setting is on, and it is a reparse point,
                        // which covers symbolic links and junctions.
                        if (di.Attributes != (FileAttributes)(-1) && SourceFolderTreeManager.IsIgnoreLinkData && di.Attributes.HasFlag(FileAttributes.ReparsePoint)) {
                            // 対象外
                            Functions.DebugLog($"シンボリックリンクもしくはジャンクションのため対象外\t{item}");
                        } else {
                            // フォルダIDを必要に応じて取得する
                            object folderID = null;
                            // When IDs are enabled, the ID is unboxed as ulong, and a value of 0
                            // counts as a failure that aborts the whole listing. When IDs are
                            // disabled, folderID stays null.
                            if (SourceFolderTreeManager.IsGetFileID) {
                                folderID = LocalPCStorage.GetDirectoryID(item);
                                if((ulong)folderID == 0)  throw new BackupErrorException($"フォルダー「{item}」の情報を取得出来ません。", EventLogID.Error);
                            }
                            StorageFolderInfo folderinfo = new StorageFolderInfo(FolderInfo, di, folderID);
                            SubFolders.Add(new SourceFolderTreeLocal(this, folderinfo, isCreateSubFolder));
                        }
                        // 中止要求をチェック
                        if (SourceFolderTreeManager.AbortEvent.WaitOne(0)) {
                            return;
                        }
                    }
                }

                string[] files = Directory.GetFiles(path);
                if (files.Count() > 0) {
                    foreach (var file in files) {
                        errorFileName = file;
                        // A checker that returns true rejects the name. A null checker accepts
                        // every file.
                        if (IlligalFileNameCodeChecker == null || IlligalFileNameCodeChecker(file) == false) {
                            StorageFileInfo fileinfo = LocalPCStorage.GetFileInformation(file, SourceFolderTreeManager.IsGetFileID, SourceFolderTreeManager.IsIgnoreLinkData);
                            // バックアップ対象外の場合はnullが返される
                            if (fileinfo == null) {
                                // A null result aborts the entire listing rather than skipping
                                // just this file.
                                throw new BackupErrorException($"ファイル「{file}」の情報を取得出来ません。", EventLogID.Error);
                            }
                            // シンボリックリンクで参照先ファイルがないなど
                            if (!fileinfo.IsInvalid)
                                FileList.Add(fileinfo);
                        }
                        // 中止要求をチェック
                        if (SourceFolderTreeManager.AbortEvent.WaitOne(0)) {
                            return;
                        }
                    }
                }
            } catch (BackupErrorException) {
                // A BackupErrorException is rethrown unchanged. Any other exception, for example
                // Directory.GetDirectories or GetFiles being denied access, is only traced, and
                // the method returns normally with whatever it had gathered.
                throw;
            } catch (Exception e) {
                Functions.TraceLog("CreateFileList:ファイルリストが取れない[" + path + "] / " + e.Message);
                if(errorFileName.Length > 0)Functions.TraceLog("CreateFileList:ファイルの情報取得に失敗[" + errorFileName + "]");
            }
        }

        public override string GetFullPath()
        {
            return Path.Combine(SourceFolderTreeManager.RootFolder, GetRelativePath());
        }

        public override string GetRelativePath()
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

        /// <summary>
        /// Builds the folder's path as it should appear on the target storage: the last segment of
        /// RootFolder, such as "Docs" for C:\Data\Docs, followed by the storage's path for this
        /// folder. With isAddRootPathName false, that leading segment is "" and the root returns
        /// "". Path.GetFileName yields "" when RootFolder ends with a separator.
        /// </summary>
        public string GetTargetPath(ICloudStorage storage, bool isAddRootPathName = true)
        {

            var rootFolder = isAddRootPathName ? Path.GetFileName(SourceFolderTreeManager.RootFolder) : "";

            if (IsRoot) return rootFolder;

            string path = storage.GetFullPath(FolderInfo);

            return storage.PathCombine(rootFolder, path);
        }
    }
}
