/*
 * Builds and decodes the byte messages passed between a client and the service process. Every
 * message is a 12-byte header of three little-endian 32-bit fields (total length, command or
 * notify code, and a task or other ID), followed by an optional payload. Each CommCommand subclass
 * fills DataBuffer once in its constructor, and the static getters on CommCommand decode the
 * header of a received buffer. A payload is BinaryFormatter output of one of the [Serializable]
 * classes here, UTF-16 or ASCII text, or nothing at all. Every Deserialization method defined here
 * attaches CommDataBinder, and CommonSettings also loads and saves its values in the Windows
 * registry.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace CalmeLix
{
	/// <summary>
	/// Base for every message; subclasses set DataBuffer, while the static helpers read the header
	/// of any buffer, including ones received from the other side.
	/// </summary>
	public class CommCommand
	{
		/// <summary>
		/// Values run from 1 (TaskInfo) to 15 (ServiceRestart) by declaration order, so inserting
		/// or reordering members changes the numbers sent on the wire and both ends must agree.
		/// </summary>
		public enum CommandCodes
		{
			TaskInfo = 1,
			TaskRegist,
			TaskRemove,
			TaskStart,
			TaskStop,
			GetRunningTask,
			GetReadyTaskNums,
			GetServiceVersion,
			SetCommonSettings,
			GetConfiguration,
			TokenUpdateNotify,
			ReportFileDownload,
			AppLogFileDownload,
			DownloadStop,
			ServiceRestart,
		}

		/// <summary>
		/// Numbered 1 to 7 and stored in the same header field as CommandCodes, so a raw value such
		/// as 1 alone does not tell TaskInfo command from TaskInfo notify; the reader must already
		/// know which kind of buffer it holds.
		/// </summary>
		public enum NotifyCodes
		{
			TaskInfo = 1,
			TaskCondition,
			TaskRemoved,
			Configuration,
			DownloadNotify,
			StartService,
			StopService,
		}

		/// <summary>
		/// OK is 0, NG is 1 and NOSERVER is 2; because OK is 0, a ResponceData whose code was never
		/// set reads as OK.
		/// </summary>
		public enum ResponceCodes
		{
			OK = 0,
			NG,
			NOSERVER,
		}
		/// <summary>
		/// Size in bytes of the length field that opens every header.
		/// </summary>
		public const int BUFFERLENGTHSIZE = 4;
		/// <summary>
		/// Header size of three 4-byte fields; a message with no payload is exactly this long.
		/// </summary>
		public const int CommandLength = 12;
		/// <summary>
		/// The payload begins right after the header, so this equals CommandLength.
		/// </summary>
		public const int OptDataOffset = 12;
		/// <summary>
		/// Written only by subclass constructors through the protected setter.
		/// </summary>
		public byte[] DataBuffer { get; protected set; }

		//bufのnOffsetからの4byteにUInt32値を保存
		public static void SetUInt32(byte[] buf, uint n)
		{
			// Always writes bytes 0 to 3, low byte first: 0x12345678 becomes 78 56 34 12.
			buf[0] = (byte)(n & 0x000000ff);
			buf[1] = (byte)((n & 0x0000ff00) >> 8);
			buf[2] = (byte)((n & 0x00ff0000) >> 16);
			buf[3] = (byte)((n & 0xff000000) >> 24);
		}
		/// <summary>
		/// Advances nOffset by 4 per call, so the constructors below start at 0 and after three
		/// calls sit at 12, where the payload copy begins.
		/// </summary>
		public static void SetUInt32(byte[] buf, ref int nOffset, uint n)
		{
			buf[nOffset++] = (byte)(n & 0x000000ff);
			buf[nOffset++] = (byte)((n & 0x0000ff00) >> 8);
			buf[nOffset++] = (byte)((n & 0x00ff0000) >> 16);
			buf[nOffset++] = (byte)((n & 0xff000000) >> 24);
		}

		//bufのnOffsetからの4byteからUInt32値を取得
		public static uint GetUInt32Value(byte[] buf, int nOffset = 0 )
		{
			// The top byte is shifted as an int and may turn negative, but the cast to uint keeps
			// the bits, so FF FF FF FF reads as 4294967295; fewer than four bytes after nOffset
			// throws IndexOutOfRangeException.
			return (uint)((buf[nOffset + 0] << 0) | (buf[nOffset + 1] << 8) | (buf[nOffset + 2] << 16) | (buf[nOffset + 3] << 24));
		}
		//コマンドバッファのデータ部情報を取得
		public static int GetDataLength(byte[] buf)
		{
			// Returns the first field, which every constructor here sets to the whole buffer
			// length including the header; the payload length is this minus CommandLength, e.g. 44
			// - 12 = 32 for a token update.
			return (int)GetUInt32Value(buf, 0);
		}
		//コマンドバッファのコマンド番号を取得
		public static CommandCodes GetCommandCode(byte[] buf)
		{
			// The cast is unchecked, so a value outside the enum still yields a CommandCodes
			// holding that number.
			return (CommandCodes)GetUInt32Value(buf, 4);
		}
		//コマンドバッファのNotify番号を取得
		public static NotifyCodes GetNotifyCode(byte[] buf)
		{
			return (NotifyCodes)GetUInt32Value(buf, 4);
		}
		//コマンドバッファのタスクIDを取得
		public static int GetTaskID(byte[] buf)
		{
			// A negative ID written as (uint)-1, i.e. 0xFFFFFFFF, comes back here as -1.
			return (int)GetUInt32Value(buf, 8);
		}
	}

	//逆シリアル化で許可する型の制限
	internal sealed class CommDataBinder : SerializationBinder
	{
		/// <summary>
		/// Called by BinaryFormatter for each type named in the stream; the returned type is the
		/// one it instantiates.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			Assembly own = typeof(CommDataBinder).Assembly;
			// A name whose simple assembly name matches this assembly is looked up there, ignoring
			// version and key; any other goes to Type.GetType with the full assembly-qualified
			// name, which returns null when the type is not found.
			Type type = new AssemblyName(assemblyName).Name == own.GetName().Name ? own.GetType(typeName) : Type.GetType(typeName + ", " + assemblyName);
			// Accepts types from this assembly, primitives, enums from any assembly, string and
			// DateTime.
			if (type != null && (type.Assembly == own || type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime)))
			{
				return type;
			}
			// Unresolved names and every other type end here, and the exception aborts the whole
			// Deserialize call.
			throw new SerializationException("Unexpected type: " + typeName);
		}
	}

	/*==========================================================
	 * コマンド生成用クラス
	 ==========================================================*/
	//タスク情報要求
	public class TaskInfoCmd : CommCommand
	{
		/// <summary>
		/// With taskid 5 the buffer is 0C 00 00 00 | 01 00 00 00 | 05 00 00 00.
		/// </summary>
		public TaskInfoCmd(int taskid)
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.TaskInfo);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)taskid);
		}
	}
	//タスク登録
	public class TaskRegistCmd : CommCommand
	{
		/// <summary>
		/// The task ID sits in the header as well as inside the serialized payload, and the length
		/// field covers both: 12 plus the payload size.
		/// </summary>
		public TaskRegistCmd(TaskData task)
		{
			byte[] ser_task = task.Serialization();

			int datasize = CommCommand.CommandLength + ser_task.Length;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.TaskRegist);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)task.TaskID);
			// Copies the payload starting at offset 12, the position reached after the three
			// header writes.
			Buffer.BlockCopy(ser_task, 0, DataBuffer, offset, ser_task.Length);
		}
	}
	//タスク削除
	public class TaskRemoveCmd : CommCommand
	{
		public TaskRemoveCmd(int taskid)
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.TaskRemove);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)taskid);
		}
	}
	//タスク開始
	public class TaskStartCmd : CommCommand
	{
		/// <summary>
		/// Takes a uint, so the ID goes into the header without a cast, unlike the int-based
		/// constructors.
		/// </summary>
		public TaskStartCmd(uint taskid)
		{
			int datasize = CommCommand.CommandLength;
			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.TaskStart);
			CommCommand.SetUInt32(DataBuffer, ref offset, taskid);
		}
	}
	//タスク停止
	public class TaskStopCmd : CommCommand
	{
		public TaskStopCmd(int taskid)
		{
			int datasize = CommCommand.CommandLength;
			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.TaskStop);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)taskid);
		}
	}
	//実行中タスク数要求
	public class GetRunningTaskCmd : CommCommand
	{
		public GetRunningTaskCmd()
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.GetRunningTask);
			// Commands without a target write 0 in the ID field to keep the header at its fixed 12
			// bytes.
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
		}
	}
	//実行待ちタスク数要求
	public class GetReadyTaskNumsCmd : CommCommand
	{
		public GetReadyTaskNumsCmd()
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.GetReadyTaskNums);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
		}
	}
	//サービスバージョン要求
	public class GetServiceVersionCmd : CommCommand
	{
		public GetServiceVersionCmd()
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.GetServiceVersion);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
		}
	}
	//共通設定値
	public class SetCommonSettingsCmd : CommCommand
	{
		public SetCommonSettingsCmd(CommonSettings settings)
		{
			// The settings travel as the payload, and the ID field is 0.
			byte[] ser = settings.Serialization();

			int datasize = CommCommand.CommandLength + ser.Length;
			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.SetCommonSettings);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
			Buffer.BlockCopy(ser, 0, DataBuffer, offset, ser.Length);
		}
	}
	//Configuration
	public class GetConfigurationCmd : CommCommand
	{
		public GetConfigurationCmd()
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.GetConfiguration);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
		}
	}
	//Tokenupdate通知
	public class TokenUpdateNotifyCmd : CommCommand
	{
		public TokenUpdateNotifyCmd(Guid guid)
		{
			// The "N" format gives 32 hex digits with no hyphens, one ASCII byte each, so the
			// payload is 32 bytes and datasize is 44.
			byte[] guidBytes = Encoding.ASCII.GetBytes(guid.ToString("N"));
			int datasize = CommCommand.CommandLength + guidBytes.Length;
			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.TokenUpdateNotify);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
			Buffer.BlockCopy(guidBytes, 0, DataBuffer, offset, guidBytes.Length);
		}
	}
	//サーバーログデータ要求
	public class ReportFileDownloadCmd : CommCommand
	{
		public ReportFileDownloadCmd(int taskid, string downloadFilePath)
		{
			// Encoding.Unicode is UTF-16 little-endian at 2 bytes per character with no BOM from
			// GetBytes: "C:\a.txt" has 8 characters, giving 16 bytes and datasize 28; a null path
			// throws ArgumentNullException.
			byte[] bFilePath = Encoding.Unicode.GetBytes(downloadFilePath);
			int datasize = CommCommand.CommandLength + bFilePath.Length;
			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.ReportFileDownload);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)taskid);
			Buffer.BlockCopy(bFilePath, 0, DataBuffer, offset, bFilePath.Length);
		}
	}
	//アプリログデータ要求
	public class AppLogFileDownloadCmd : CommCommand
	{
		/// <summary>
		/// Same layout as ReportFileDownloadCmd, but the ID field is 0.
		/// </summary>
		public AppLogFileDownloadCmd(string downloadFilePath)
		{
			byte[] bFilePath = Encoding.Unicode.GetBytes(downloadFilePath);
			int datasize = CommCommand.CommandLength + bFilePath.Length;
			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.AppLogFileDownload);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
			Buffer.BlockCopy(bFilePath, 0, DataBuffer, offset, bFilePath.Length);
		}
	}
	//ダウンロード中止
	public class DownloadStopCmd : CommCommand
	{
		public DownloadStopCmd(int downloadID)
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.DownloadStop);
			// The third header field here carries a download ID, not a task ID; GetTaskID still
			// reads it from the same place.
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)downloadID);
		}
	}
	//サービス再起動
	public class ServiceRestartCmd : CommCommand
	{
		public ServiceRestartCmd()
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)CommandCodes.ServiceRestart);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
		}
	}
	/*==========================================================
	 * 通知コマンド生成用クラス
	 ==========================================================*/
	//タスク情報
	//＊サービスプロセスでタスクの内容に変更があったとき
	public class TaskInfoNotify : CommCommand
	{
		/// <summary>
		/// Same layout as TaskRegistCmd, but the code field holds NotifyCodes.TaskInfo.
		/// </summary>
		public TaskInfoNotify(TaskData task)
		{
			byte[] ser_task = task.Serialization();
			TaskData.Deserialization(ser_task);
			int datasize = CommCommand.CommandLength + ser_task.Length;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)NotifyCodes.TaskInfo);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)task.TaskID);
			Buffer.BlockCopy(ser_task, 0, DataBuffer, offset, ser_task.Length);
		}
	}
	//タスクの状態
	//＊サービスプロセスでタスクの状態に変更があったとき
	public class TaskConditionNotify : CommCommand
	{
		public TaskConditionNotify(TaskData task)
		{
			// Only the seven status and time fields copied into TaskConditionData are sent, not
			// the whole task.
			byte[] ser_condition = (new TaskConditionData(task)).Serialization();
			int datasize = CommCommand.CommandLength + ser_condition.Length;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)NotifyCodes.TaskCondition);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)task.TaskID);
			Buffer.BlockCopy(ser_condition, 0, DataBuffer, offset, ser_condition.Length);
		}
	}

	//タスクの状態情報
	[Serializable()]
	public class TaskConditionData
	{
		/// <summary>
		/// Values are copied from a TaskData in the constructor; the private setters leave a
		/// received instance read-only to callers, and BinaryFormatter restores the backing fields
		/// directly without running the constructor.
		/// </summary>
		public Statuses Status { get; private set; }
		public Warnings Warning { get; private set; }
		public DateTime BackupBeginTime { get; private set; }
		public DateTime LastBackupStartTime { get; private set; }
		public DateTime LastBackupEndTime { get; private set; }
		public DateTime MaintenanceBeginTime { get; private set; }
		public bool IsTargetOnlyFileMark { get; private set; }

		public TaskConditionData(TaskData task)
		{
			this.Status = task.Status;
			this.Warning = task.Warning;
			this.BackupBeginTime = task.BackupBeginTime;
			this.LastBackupStartTime = task.LastBackupStartTime;
			this.LastBackupEndTime = task.LastBackupEndTime;
			this.MaintenanceBeginTime = task.MaintenanceBeginTime;
			this.IsTargetOnlyFileMark = task.IsTargetOnlyFileMark;
		}

		//シリアル化
		public byte[] Serialization()
		{
			byte[] ser = null;
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				// Writing needs no binder; type checks apply only when reading.
				bf.Serialize(ms, this);
				ser = ms.ToArray();
			}
			return ser;
		}

		//逆シリアル化（Staticメソッド)
		public static TaskConditionData Deserialization(byte[] buffer)
		{
			TaskConditionData conditionData = null;
			using (MemoryStream ms = new MemoryStream(buffer))
			{
				BinaryFormatter bf = new BinaryFormatter();
				// The binder must be in place before Deserialize runs, so every type in the stream
				// passes CommDataBinder.
				bf.Binder = new CommDataBinder();
				// If the payload holds another allowed type, this cast throws
				// InvalidCastException.
				conditionData = (TaskConditionData)bf.Deserialize(ms);
			}
			return conditionData;
		}
	};

	//タスクの削除
	public class TaskRemovedNotify : CommCommand
	{
		/// <summary>
		/// Carries only the removed task's ID in the header.
		/// </summary>
		public TaskRemovedNotify(int taskid)
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)NotifyCodes.TaskRemoved);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)taskid);
		}
	}

	//通知データ
	public class ConfigurationNotify : CommCommand
	{
		public ConfigurationNotify()
		{
			// Reads the BoxAccount values at the moment the notify is built.
			byte[] ser = (new ConfigurationData()).Serialization();
			int datasize = CommCommand.CommandLength + ser.Length;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)NotifyCodes.Configuration);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
			Buffer.BlockCopy(ser, 0, DataBuffer, offset, ser.Length);
		}
	}


	[Serializable()]
	public class ConfigurationData
	{
		/// <summary>
		/// These private auto-properties hold the Functions.Encrypt output, and BinaryFormatter
		/// serializes their backing fields, so the payload carries those encrypted strings.
		/// </summary>
		private string _Box_ClientID { get; set; }
		private string _Box_ClientSecret { get; set; }
		/// <summary>
		/// Runs Functions.Decrypt on every read; nothing decrypted is cached.
		/// </summary>
		public string Box_ClientID { get { return Functions.Decrypt(_Box_ClientID); } }
		public string Box_ClientSecret { get { return Functions.Decrypt(_Box_ClientSecret); } }

		public ConfigurationData()
		{
			_Box_ClientID = Functions.Encrypt(BoxAccount.ClientID);
			_Box_ClientSecret = Functions.Encrypt(BoxAccount.ClientSecret);
		}

		//シリアル化
		public byte[] Serialization()
		{
			byte[] ser = null;
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, this);
				ser = ms.ToArray();
			}
			return ser;
		}

		//逆シリアル化（Staticメソッド)
		public static ConfigurationData Deserialization(byte[] buffer)
		{
			ConfigurationData configurationData = null;
			using (MemoryStream ms = new MemoryStream(buffer))
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new CommDataBinder();
				configurationData = (ConfigurationData)bf.Deserialize(ms);
			}
			return configurationData;
		}
	};


	//ダウンロードの途中経過
	public class DownloadNotify : CommCommand
	{
		/// <summary>
		/// As in DownloadStopCmd, the ID field holds the download ID.
		/// </summary>
		public DownloadNotify(int downloadID, DownloadNotifyData data)
		{
			byte[] ser = data.Serialization();

			int datasize = CommCommand.CommandLength + ser.Length;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)NotifyCodes.DownloadNotify);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)downloadID);
			Buffer.BlockCopy(ser, 0, DataBuffer, offset, ser.Length);
		}
	}

	//サービスプロセスの起動
	public class StartServiceNotify : CommCommand
	{
		public StartServiceNotify()
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)NotifyCodes.StartService);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
		}
	}

	//サービスプロセスの終了
	public class StopServiceNotify : CommCommand
	{
		public StopServiceNotify()
		{
			int datasize = CommCommand.CommandLength;

			DataBuffer = new byte[datasize];
			int offset = 0;
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)datasize);
			CommCommand.SetUInt32(DataBuffer, ref offset, (uint)NotifyCodes.StopService);
			CommCommand.SetUInt32(DataBuffer, ref offset, 0);
		}
	}

	//サービスからクライアントへのダウンロードデータ通知
	[Serializable()]
	public class DownloadNotifyData
	{
		/// <summary>
		/// Numbered Ongoing 0, Complate 1, Abort 2, Error 3, and serialized as those numbers.
		/// </summary>
		public enum DownloadNotifyStatus
		{
			Ongoing = 0,
			Complate,
			Abort,
			Error,
		}

		public DownloadNotifyStatus Status { get; private set; }
		public int ProgressValue { get; private set; }
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// ProgressValue is stored as given, with no range check.
		/// </summary>
		public DownloadNotifyData(DownloadNotifyStatus status, int progress, string errMessage = "")
		{
			this.Status = status;
			this.ProgressValue = progress;
			this.ErrorMessage = errMessage;
		}

		//シリアル化
		public byte[] Serialization()
		{
			byte[] ser = null;
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, this);
				ser = ms.ToArray();
			}
			return ser;
		}

		//逆シリアル化（Staticメソッド)
		public static DownloadNotifyData Deserialization(byte[] buffer)
		{
			DownloadNotifyData notifyData = null;
			using (MemoryStream ms = new MemoryStream(buffer))
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new CommDataBinder();
				notifyData = (DownloadNotifyData)bf.Deserialize(ms);
			}
			return notifyData;
		}
	}

	//レスポンスデータ
	[Serializable()]
	public class ResponceData
	{
		/// <summary>
		/// There is no constructor, so a new instance has code OK (0), Value 0 and Message null
		/// until a caller sets them.
		/// </summary>
		public CommCommand.ResponceCodes ResponceCode { get; set; }
		public UInt32	Value	 { get; set; }
		public String Message { get; set; }

		//シリアル化
		public byte[] Serialization()
		{
			byte[] ser = null;
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, this);
				ser = ms.ToArray();
			}
			return ser;
		}

		//逆シリアル化（Staticメソッド)
		public static ResponceData Deserialization(byte[] buffer)
		{
			ResponceData responce = null;
			using (MemoryStream ms = new MemoryStream(buffer))
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new CommDataBinder();
				responce = (ResponceData)bf.Deserialize(ms);
			}
			return responce;
		}
	}

	//機能設定データ
	[Serializable()]
	public class CommonSettings
	{
		/// <summary>
		/// These defaults stay in force when LoadData finds no registry key, and are passed again
		/// as fallbacks for each missing entry.
		/// </summary>
		public int BackupServiceProcessPriority { get; set; } = 2;
		public int UploadsNumber { get; set; } = 5;

		public int RetryCount { get; set; } = 30;
		public int RetryWaitTime { get; set; } = 300;

		public bool ProxyEnable { get; set; } = false;
		public string ProxyAddress { get; set; } = "";
		public int ProxyPort { get; set; } = -1;
		public bool ProxyAuthEnable { get; set; } = false;
		public string ProxyUser { get; set; } = "";
		public string ProxyPassword { get; set; } = "";

		public void LoadData()
		{
			// Config.IsUseLocalMachineKey picks the hive; SaveData makes the same choice, so both
			// work on one key.
			Microsoft.Win32.RegistryKey bkHiveKey = Config.IsUseLocalMachineKey ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
			Microsoft.Win32.RegistryKey key = null;
			key = bkHiveKey.OpenSubKey("SOFTWARE\\SYTEMEX\\MiveLor\\Settings");
			// When the subkey is missing, every property keeps its current value.
			if (key != null)
			{
				this.BackupServiceProcessPriority = GetValue<int>(key, "BackupServiceProcessPriority", 2);
				// Only the priority is clamped: 7 or -1 becomes 2, while 0 through 4 are kept.
				if (this.BackupServiceProcessPriority < 0 || this.BackupServiceProcessPriority > 4)
				{
					this.BackupServiceProcessPriority = 2;
				}
				// UploadsNumber, RetryCount, RetryWaitTime and ProxyPort are taken as read, with
				// no range check.
				this.UploadsNumber = GetValue<int>(key, "UploadsNumber", 5);
				this.RetryCount = GetValue<int>(key, "RetryCount", 30);
				this.RetryWaitTime = GetValue<int>(key, "RetryWaitTime", 300);
				// Flags are stored as integers; any nonzero value reads as true.
				this.ProxyEnable = GetValue<int>(key, "ProxyEnable", 0) != 0;
				this.ProxyAddress = GetValue<String>(key, "ProxyAddress", "");
				this.ProxyPort = GetValue<int>(key, "ProxyPort", -1);
				this.ProxyAuthEnable = GetValue<int>(key, "ProxyAuthEnable", 0) != 0;	
				this.ProxyUser = GetValue<String>(key, "ProxyUser", "");
				// The stored password passes through Functions.Decrypt, matching the Encrypt call
				// in SaveData.
				this.ProxyPassword = Functions.Decrypt(GetValue<String>(key, "ProxyPassword", ""));
				key.Close();
			}
		}

		private T GetValue<T>(Microsoft.Win32.RegistryKey key, string entry, T def)
		{
			try
			{
				// RegistryKey.GetValue returns def when the entry is missing; a DWORD comes back
				// as a boxed int, and a stored value of another kind fails the cast and falls to
				// def, so a ProxyPort saved as the string "8080" reads as -1.
				return (T)key.GetValue(entry, def);
			}
			catch (Exception)
			{
				return def;
			}
		}

		public bool SaveData()
		{
			Microsoft.Win32.RegistryKey key = null;

			try
			{
				Microsoft.Win32.RegistryKey bkHiveKey = Config.IsUseLocalMachineKey ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
				// CreateSubKey opens the key for writing, or creates it if absent.
				key = bkHiveKey.CreateSubKey("SOFTWARE\\SYTEMEX\\MiveLor\\Settings");
				if (key != null)
				{
					key.SetValue("BackupServiceProcessPriority", this.BackupServiceProcessPriority);
					key.SetValue("UploadsNumber", this.UploadsNumber);
					key.SetValue("RetryCount", this.RetryCount);
					key.SetValue("RetryWaitTime", this.RetryWaitTime);
					// Flags are written as 1 or 0 so LoadData's nonzero test reads them back
					// correctly.
					key.SetValue("ProxyEnable", (this.ProxyEnable)?1:0);
					key.SetValue("ProxyAddress", this.ProxyAddress);
					key.SetValue("ProxyPort", this.ProxyPort);
					key.SetValue("ProxyAuthEnable", (this.ProxyAuthEnable)?1:0);
					key.SetValue("ProxyUser", this.ProxyUser);
					// Written through Functions.Encrypt, so LoadData must decrypt it.
					key.SetValue("ProxyPassword", Functions.Encrypt(this.ProxyPassword));

					// The finally block still closes the key after this return.
					return true;
				}
			}
			catch (Exception ex) { Functions.TraceLog(ex.Message, "CommonSettings.SaveData"); }
			finally
			{
				// Runs on success, on a logged exception and on a null key alike.
				if (key != null) key.Close();
			}
			// Reached when CreateSubKey gave null or any write threw; values written before a
			// throw stay in the registry.
			return false;
		}

		//シリアル化
		public byte[] Serialization()
		{
			byte[] ser = null;
			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, this);
				ser = ms.ToArray();
			}
			return ser;
		}

		//逆シリアル化（Staticメソッド)
		public static CommonSettings Deserialization(byte[] buffer)
		{
			CommonSettings settings = null;
			using (MemoryStream ms = new MemoryStream(buffer))
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new CommDataBinder();
				// Set before Deserialize so the settings graph passes the same type filter as the
				// other payloads.
				settings = (CommonSettings)bf.Deserialize(ms);
			}
			return settings;
		}
	}
}
