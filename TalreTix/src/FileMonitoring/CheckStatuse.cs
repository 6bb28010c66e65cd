/*
 * Holds the comparison state used to sync a local folder tree with a cloud one. Each folder or
 * file entry pairs a Local and a Cloud record in a two-slot array, and each record carries flags
 * saying whether it exists or is new, updated, renamed or moved. MonitoringInfo keeps lists of
 * these pairs. It finds entries by ID, by parent and name, or by rebuilding full paths, and it
 * rebuilds a folder path by following ParentID links through the folder list. Adds lock the list,
 * and every lookup returns the first match or null.
 */
using CalmeLix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalreTix.FileMonitoring
{
    public class CheckStatuse
    {
        /// <summary>
        /// Flags can combine, so Updated | Moved is 0x14. Exist is zero and means no flag is set,
        /// which marks a record with nothing to report.
        /// </summary>
        [Flags]
        public enum Statuses
        {
            Exist = 0x00,
            NotExist = 0x01,
            New = 0x02,
            Updated = 0x04,
            Renamed = 0x08,
            Moved = 0x10
        }

        public bool IsNotExist { get { return CheckStatus.HasFlag(Statuses.NotExist); } }
        public bool IsNew { get { return CheckStatus.HasFlag(Statuses.New); } }
        /// <summary>
        /// Equality is used instead of HasFlag because HasFlag(Exist) tests a zero flag and is true
        /// for every value. This property is true only when no bit at all is set.
        /// </summary>
        public bool IsNoChange { get { return CheckStatus == Statuses.Exist; } }
        public bool IsRenamed { get { return CheckStatus.HasFlag(Statuses.Renamed); } }
        public bool IsMoved { get { return CheckStatus.HasFlag(Statuses.Moved); } }

        /// <summary>
        /// A fresh record starts as NotExist until a check assigns another value.
        /// </summary>
        public Statuses CheckStatus { get; set; } = Statuses.NotExist;
    }

    public class FolderItem : CheckStatuse
    {
        public ulong ParentID { get; set; }   // 親フォルダID
        public ulong FolderID { get; set; }   // 自分のフォルダID
        public string Name { get; set; }      // 自分のフォルダ名
    }

    /// <summary>
    /// フォルダ監視情報
    /// </summary>
    public class FolderMonitoringItem
    {
        /// <summary>
        /// The indexer and the Local and Cloud properties cast a Sides value to int and use it as
        /// the index into this array. Since the array has two slots, any value other than 0 or 1
        /// throws IndexOutOfRangeException.
        /// </summary>
        public FolderItem[] Items { get; set; } = { new FolderItem(), new FolderItem() };

        /// <summary>
        /// Both sides get the same name. Each ID argument that is null becomes 0, and GetPath stops
        /// at once on 0 and returns an empty path.
        /// </summary>
        public FolderMonitoringItem(string folderName, object localParentID, object localFolderID, object cloudParentID, object cloudFolderID)
        {
            Local.Name = folderName;
            Local.ParentID = (localParentID == null) ? 0 : Functions.ConvertULong(localParentID);
            Local.FolderID = (localFolderID == null) ? 0 : Functions.ConvertULong(localFolderID);
            Cloud.Name = folderName;
            Cloud.ParentID = (cloudParentID == null) ? 0 : Functions.ConvertULong(cloudParentID);
            Cloud.FolderID = (cloudFolderID == null) ? 0 : Functions.ConvertULong(cloudFolderID);
        }
        /// <summary>
        /// Leaves both records in their defaults: null names, IDs of 0 and status NotExist.
        /// </summary>
        public FolderMonitoringItem()
        {

        }

        /// <summary>
        /// The getter, the setter, Local and Cloud all go through the same array, so a record
        /// replaced by one route is seen by the others.
        /// </summary>
        public FolderItem this[FileMonitoringInformation.Sides side]
        {
            get { return Items[(int)side]; }
            set { Items[(int)side] = value; }
        }
        public FolderItem Local { get { return Items[(int)FileMonitoringInformation.Sides.Local]; } set { Items[(int)FileMonitoringInformation.Sides.Local] = value; } }
        public FolderItem Cloud { get { return Items[(int)FileMonitoringInformation.Sides.Cloud]; } set { Items[(int)FileMonitoringInformation.Sides.Cloud] = value; } }
    }

    public class FileItem:CheckStatuse
    {
        public ulong FolderID { get; set; }
        public ulong FileID { get; set; }
        public string Name { get; set; }
        public DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Only file records expose Updated, even though the flag is in the enum shared with
        /// folders.
        /// </summary>
        public bool IsUpdated { get { return CheckStatus.HasFlag(Statuses.Updated); } }

        public StorageFileInfo CurrentFileInfo { get; set; }
    }


    public class FileMonitoringItem
    {
        /// <summary>
        /// Uses the same two-slot layout as FolderMonitoringItem.Items, indexed by the cast Sides
        /// value.
        /// </summary>
        public FileItem[] Items { get; set; } = { new FileItem(), new FileItem() };

        /// <summary>
        /// BackupTime belongs to the pair, not to either side. As in the folder constructor, a null
        /// folder or file ID becomes 0.
        /// </summary>
        public FileMonitoringItem(DateTime backupTime, string fileName, object localFolderID, object localFileID, DateTime localUpdateTime, object cloudFolderID, object cloudFileID, DateTime cloudUpdateTime)
        {
            BackupTime = backupTime;
            Local.Name = fileName;
            Local.FolderID = (localFolderID == null ) ? 0 : Functions.ConvertULong(localFolderID);
            Local.FileID = localFileID == null ? 0 : Functions.ConvertULong(localFileID);
            Local.UpdatedTime = localUpdateTime;
            Cloud.Name = fileName;
            Cloud.FolderID = cloudFolderID == null ? 0 : Functions.ConvertULong(cloudFolderID);
            Cloud.FileID = cloudFileID == null ? 0 : Functions.ConvertULong(cloudFileID);
            Cloud.UpdatedTime = cloudUpdateTime;
        }
        public FileMonitoringItem()
        {

        }

        public DateTime BackupTime { get; set; }
        public FileItem this[FileMonitoringInformation.Sides side]
        {
            get { return Items[(int)side]; }
            set { Items[(int)side] = value; }
        }

        public FileItem Local { get { return Items[(int)FileMonitoringInformation.Sides.Local]; } set { Items[(int)FileMonitoringInformation.Sides.Local] = value; } }
        public FileItem Cloud { get { return Items[(int)FileMonitoringInformation.Sides.Cloud]; } set { Items[(int)FileMonitoringInformation.Sides.Cloud] = value; } }
    }

    /// <summary>
    /// ファイル監視情報
    /// </summary>
    class MonitoringInfo
    {
        /// <summary>
        /// フォルダ監視情報リスト
        /// </summary>
        public List<FolderMonitoringItem> FolderMonitoringInfo { get; set; } = new List<FolderMonitoringItem>();
        /// <summary>
        /// ファイル監視情報リスト
        /// </summary>
        public List<FileMonitoringItem> FileMonitoringInfo { get; set; } = new List<FileMonitoringItem>();

        /// <summary>
        /// Returns the first entry whose record on the given side has this folder ID, or null if
        /// there is none. If several entries share the ID, the one added earliest wins.
        /// </summary>
        public FolderMonitoringItem FindFolderMonitoringItem(FileMonitoringInformation.Sides side, ulong folderID)
        {
            return FolderMonitoringInfo.FirstOrDefault(x => x[side].FolderID == folderID);
        }
        /// <summary>
        /// Rebuilds each entry's path with GetPath and compares it to fullpath, so every call walks
        /// a parent chain for every entry. Cloud-side joins go through storage. With isIgnoreCase
        /// true, "Docs" matches "docs".
        /// </summary>
        public FolderMonitoringItem FindFolderMonitoringItem(FileMonitoringInformation.Sides side, string fullpath, ICloudStorage storage, bool isIgnoreCase)
        {
            return FolderMonitoringInfo.FirstOrDefault(x => string.Compare(GetPath(side, x[side].FolderID, storage),fullpath, isIgnoreCase) == 0);
        }

        public FolderMonitoringItem FindFolderMonitoringItem(FileMonitoringInformation.Sides side, ulong parentID, string foldername, bool isIgnoreCase)
        {
            // Finds a folder by its parent's ID plus its own name, which locates it under a known
            // parent without building any paths.
            return FolderMonitoringInfo.FirstOrDefault(x => x[side].ParentID == parentID && string.Compare(x[side].Name, foldername, isIgnoreCase) == 0);
        }

        public FileMonitoringItem FindFileMonitoringItem(FileMonitoringInformation.Sides side, ulong fileID)
        {
            return FileMonitoringInfo.FirstOrDefault(x => x[side].FileID == fileID);
        }
        public FileMonitoringItem FindFileMonitoringItem(FileMonitoringInformation.Sides side, string fullname, ICloudStorage storage, bool isIgnoreCase)
        {
            return FileMonitoringInfo.FirstOrDefault(x => {
                // Entries flagged NotExist on this side are skipped, so a missing record never
                // matches by path.
                if (x[side].IsNotExist) return false;
                string path = GetPath(side, x[side].FolderID, storage);
                if (side == FileMonitoringInformation.Sides.Local)
                    path = FileMonitoringInformation.LocalPathCombine(path, x[side].Name);
                else
                    path = storage.PathCombine(path, x[side].Name);
                return string.Compare(path, fullname, isIgnoreCase) == 0;
            }
            );
        }
        /// <summary>
        /// Finds a file by folder ID and name. Unlike the full-path search, this does not skip
        /// records flagged NotExist.
        /// </summary>
        public FileMonitoringItem FindFileMonitoringItem(FileMonitoringInformation.Sides side, ulong folderID, string filename, bool isIgnoreCase)
        {
            return FileMonitoringInfo.FirstOrDefault(x => x[side].FolderID == folderID && string.Compare(x[side].Name, filename, isIgnoreCase) == 0);
        }
        public FolderMonitoringItem AddFolderItem(FolderMonitoringItem item)
        {
            // Adds are serialized by locking on the list object itself. The same item is returned,
            // so a caller can add it and use it in one expression.
            lock (FolderMonitoringInfo) {
                FolderMonitoringInfo.Add(item);
            }
            return item;
        }
        public FileMonitoringItem AddFileItem(FileMonitoringItem item)
        {
            lock (FileMonitoringInfo) {
                FileMonitoringInfo.Add(item);
            }
            return item;
        }
        /// <summary>
        /// For Local, the local combiner is used and storage may stay null. For Cloud, the joins go
        /// through storage.PathCombine via JoinPath.
        /// </summary>
        public string GetPath(FileMonitoringInformation.Sides side, ulong folderID, ICloudStorage storage=null)
        {
            string JoinPath(string path, string name)
            {
                return storage.PathCombine(path, name);
            }
            if (side == FileMonitoringInformation.Sides.Local) {
                return GetPath(folderID, FileMonitoringInformation.LocalPathCombine);
            } else {
                return GetPath(folderID, JoinPath);
            }
            string GetPath(ulong target, Func<string, string, string> pathAction)
            {
                // フォルダ名を上に順につなげていく
                string name = "";
                // Walks up the ParentID chain from the folder, putting each name in front of the
                // path built so far. The folder whose ParentID is 0 ends the walk and its own name
                // is left out, so the path is relative to that top folder. For example, take a top
                // folder with ID 1 and parent 0, A with ID 2 and parent 1, and B with ID 3 and
                // parent 2. Starting at 3 adds B, then adds A in front, then stops at 1, giving A
                // and B joined by the combiner. A folder ID of 0 returns "".
                while (target != 0) {
                    var item = FindFolderMonitoringItem(side, target);
                    // An ID not found in the list ends the walk early and returns whatever part
                    // was already built, so a missing ancestor gives a shorter path instead of an
                    // error.
                    if (item == null) break;
                    if (item[side].ParentID == 0) break;
                    name = pathAction(item[side].Name, name);
                    target = item[side].ParentID;
                }
                return name;
            }
        }

        /// <summary>
        /// Logs a tab-separated header, then one row per folder entry and per file entry, showing
        /// the rebuilt local and cloud paths beside the raw IDs and status flags. Times use
        /// "yy/MM/dd HH:mm:ss", where "/" and ":" stand for the current culture's date and time
        /// separators.
        /// </summary>
        public void Dump(ICloudStorage storage)
        {
            Functions.DumpLog("-- フォルダ情報ダンプ");
            Functions.DumpLog("LocalName\tLocalParentID\tLocalID\tLocalPath\tCheckStatus\tCloudName\tCloudParentID\tCloudID\tCloudPath\tCheckStatus");
            foreach (var item in FolderMonitoringInfo) {
                // The local path needs no storage, so the default of null is passed.
                string localPath = GetPath(FileMonitoringInformation.Sides.Local, item.Local.FolderID);
                string cloudPath = GetPath(FileMonitoringInformation.Sides.Cloud, item.Cloud.FolderID, storage);
                Functions.DumpLog($"  {item.Local.Name}\t{item.Local.ParentID}\t{item.Local.FolderID}\t{localPath}\t{item.Local.CheckStatus}" +
                                $"\t{item.Cloud.Name}\t{item.Cloud.ParentID}\t{item.Cloud.FolderID}\t{cloudPath}\t{item.Cloud.CheckStatus}");
            }
            Functions.DumpLog("-- ファイル情報ダンプ");
            Functions.DumpLog("LocalName\tLocalFolderID\tLocalID\tLocalPath\tCheckStatus\tLocalUpdatedTime\tCloudName\tCloudFolderID\tCloudID\tCloudPath\tCheckStatus\tCloudUpdatedTime\tBackupTime");
            foreach (var item in FileMonitoringInfo) {
                string localPath = GetPath(FileMonitoringInformation.Sides.Local, item.Local.FolderID);
                string cloudPath = GetPath(FileMonitoringInformation.Sides.Cloud, item.Cloud.FolderID, storage);
                Functions.DumpLog($"  {item.Local.Name}\t{item.Local.FolderID}\t{item.Local.FileID}\t{localPath}\t{item.Local.CheckStatus}\t{item.Local.UpdatedTime.ToString("yy/MM/dd HH:mm:ss")}" +
                                  $"\t{item.Cloud.Name}\t{item.Cloud.FolderID}\t{item.Cloud.FileID}\t{cloudPath}\t{item.Cloud.CheckStatus}\t{item.Cloud.UpdatedTime.ToString("yy/MM/dd HH:mm:ss")}\t{ item.BackupTime.ToString("yy/MM/dd HH:mm:ss")}");
            }
        }
    }
}
