/*
 * Builds and logs a folder tree of a backup source, on local disk or in a cloud storage, and keeps
 * the settings shared by every node of that tree in static properties. One of the two
 * CreateFolderTree overloads must be called first: it overwrites the shared root path, root ID,
 * abort event and flags, then constructs the root node with no parent. Each SourceFolderTree node
 * holds its folder info, its subfolder nodes and its file list, while the local and cloud
 * subclasses supply how file lists and paths are obtained. Dump walks a finished tree depth-first
 * and writes it to the debug log.
 */
using CalmeLix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace TalreTix
{
    public static class SourceFolderTreeManager
    {
        // バックアップクラウドストレージであることの判定
        public static ICloudStorage CloudStorage { get; private set; } = null;
        /// <summary>
        /// The storage property doubles as the local or cloud switch: the local overload clears it,
        /// the cloud overload sets it, and Dump casts nodes to SourceFolderTreeCloud only when it
        /// is set.
        /// </summary>
        public static bool IsLocalTree { get { return CloudStorage == null; } }

        // なるはやキャンセル用の中断イベント
        public static ManualResetEvent AbortEvent { get; private set; }

        // ファイルリストにファイルIDを取得するか（origin指定でRecoveryクラウド対応時は true）
        public static bool IsGetFileID { get; private set; } = false;

        // 起点フォルダパスとフォルダID
        public static string RootFolder { get; private set; }
        /// <summary>
        /// These root values are process-wide, so building a second tree replaces them for any tree
        /// still in use.
        /// </summary>
        public static object RootID { get; private set; }

        // シンボリックリンク等NTFSで除外するデータフォーマットかどうか
        public static bool IsIgnoreLinkData { get; private set; } // 7.2.4 ADD NCVLR :#logSameLhd ツリー作成がローカルデータ検索と別系統になったことに伴いローカルで足りなかった処理を補填 2022/06/06

        // なるはや用起動引数
        public static SourceFolderTreeLocal CreateFolderTree(string rootFolder, StorageFolderInfo folderinfo, bool isGetFileID, bool isIgnoreLinkData, ManualResetEvent evAbort, bool isComplateTree = false)
        {
            // Cleared first so that IsLocalTree is true for this tree even after an earlier cloud
            // tree was built.
            CloudStorage = null;

            RootFolder = rootFolder;
            RootID = folderinfo.ItemID;
            AbortEvent = evAbort;
            IsGetFileID = isGetFileID;
            IsIgnoreLinkData = isIgnoreLinkData;

            return new SourceFolderTreeLocal(null, folderinfo, isComplateTree);
        }
        public static SourceFolderTreeCloud CreateFolderTree(ICloudStorage cloud, StorageFolderInfo folderinfo, bool isGetFileID, ManualResetEvent evAbort, bool isComplateTree = false) // 7.2.4 DEL NCVLR :#logSameLhd ツリー作成がローカルデータ検索と別系統になったことに伴いローカルで足りなかった処理を補填 2022/06/06 isIgnoreLinkData:クラウド側は使用しないため不要
        {
            CloudStorage = cloud;

            // For cloud trees the root path is taken from the folder info's directory name rather
            // than from a separate argument, and link filtering is always off.
            RootFolder = folderinfo.DirectoryName;
            RootID = folderinfo.ItemID;
            AbortEvent = evAbort;
            IsGetFileID = isGetFileID;
            IsIgnoreLinkData = false; // 7.2.4 ADD NCVLR :#logSameLhd ツリー作成がローカルデータ検索と別系統になったことに伴いローカルで足りなかった処理を補填 2022/06/06

            return new SourceFolderTreeCloud(null, folderinfo, isComplateTree);
        }
    }

    public abstract class SourceFolderTree
    {
        // フォルダ情報
        public StorageFolderInfo FolderInfo { get; protected set; } = null;

        // フォルダ名とID
        public string FolderName { get { return FolderInfo.DirectoryName; } }
        public object FolderID { get { return FolderInfo.ItemID; } }

        // 親ツリー
        public SourceFolderTree Parent { get; protected set; } = null;

        // 起点フォルダであることの判定
        public bool IsRoot { get { return Parent == null; } }

        // サブフォルダのツリー
        public List<SourceFolderTree> SubFolders { get; protected set; }
        // ファイルリスト
        public List<StorageFileInfo> FileList { get; protected set; }

        // サブフォルダの名前リスト
        public List<string> SubFolderNameList { get { return SubFolders.Select(x => x.FolderName).ToList(); } }
        // ファイルの名前リスト
        public List<string> FileNameList { get { return FileList.Select(x => x.FileName).ToList(); } }

        // コンストラクタ
        public SourceFolderTree(SourceFolderTree parent, StorageFolderInfo folderinfo, bool isCreateSubFolder)
        {
            Parent = parent;
            FolderInfo = folderinfo;

            // With isCreateSubFolder set, the abstract CreateFileList is called from this base
            // constructor without a name checker, so the subclass override runs before the
            // subclass constructor body.
            if (isCreateSubFolder)
            {
                CreateFileList(null, isCreateSubFolder);
            }
        }

        // ファイルリストの作成
        public abstract void CreateFileList(Func<string, bool> IlligalFileNameCodeChecker = null, bool isCreateSubFolder = false);

        // ファイルリスト破棄
        public void DestroyFileList()
        {
            // Afterwards FileList is null, so FileNameList and Dump fail on this node until
            // CreateFileList builds the list again.
            FileList.Clear();
            FileList = null;
        }

        // フルパス取得
        public abstract string GetFullPath();

        // 相対パス取得
        public abstract string GetRelativePath();

        // ツリー情報再帰表示
        public static void Dump(SourceFolderTree tree, int level = 0)
        {
            // IsGetFileID selects the detailed format with item IDs, full and relative paths, and
            // for cloud trees the target path as well.
            if (SourceFolderTreeManager.IsGetFileID) // #1189 CHG NCVLR #bug_4335_fullcheck フルチェック比較修正対応 2022/10/26
            {
                if (level == 0)
                {
                    // Only the root line shows the full path; deeper lines show just the folder
                    // name, indented one tab per level. Example: a folder two levels down starts
                    // with two tabs and its files with three.
                    Functions.DebugLog(new string('\t', level) + string.Format("+{0}\t{1}\tフォルダ数\t{2}\tファイル数\t{3}", tree.GetFullPath(), tree.FolderID, tree.SubFolders.Count, tree.FileList.Count));
                }
                else
                {
                    Functions.DebugLog(new string('\t', level) + string.Format("+{0}\t{1}\tフォルダ数\t{2}\tファイル数\t{3}", tree.FolderName, tree.FolderID, tree.SubFolders.Count, tree.FileList.Count));
                }

                Functions.DebugLog(new string('\t', level) + "  FullPath\t" + tree.GetFullPath());
                Functions.DebugLog(new string('\t', level) + "  RelativePath\t" + tree.GetRelativePath());
                
                if (!SourceFolderTreeManager.IsLocalTree)
                {
                    Functions.DebugLog(new string('\t', level) + "  TargetPath\t" + ((SourceFolderTreeCloud)tree).GetTargetPath());
                }

                foreach (var inf in tree.FileList)
                {
                    Functions.DebugLog(new string('\t', level + 1) + inf.FileName + "\t" + inf.ItemID);
                }
            }
            else
            {
                if (level == 0)
                {
                    Functions.DebugLog(new string('\t', level) + string.Format("+{0}\tフォルダ数\t{1}\tファイル数\t{2}", tree.GetFullPath(), tree.SubFolders.Count, tree.FileList.Count));
                }
                else
                {
                    Functions.DebugLog(new string('\t', level) + string.Format("+{0}\tフォルダ数\t{1}\tファイル数\t{2}", tree.FolderName, tree.SubFolders.Count, tree.FileList.Count));
                }

                foreach (var inf in tree.FileList)
                {
                    Functions.DebugLog(new string('\t', level + 1) + inf.FileName);
                }
            }

            // Subfolders are dumped after this node's own files, giving a depth-first listing with
            // each parent before its children.
            foreach (var st in tree.SubFolders)
            {
                Dump(st, level + 1);
            }
        }
    }
}
