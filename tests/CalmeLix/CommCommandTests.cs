/*
 * Checks how each command and notification is laid out as bytes. The header holds the total
 * length, a command or notify code and a task ID, and the payload starts at OptDataOffset. The
 * payload is a serialized object, UTF-16 text or ASCII text, depending on the command.
 */
using System;
using System.Linq;
using System.Text;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.CalmeLix
{
    public class CommCommandTests
    {
        /// <summary>
        /// Strips the fixed header and leaves only the optional data.
        /// </summary>
        private static byte[] Payload(CommCommand cmd) => cmd.DataBuffer.Skip(CommCommand.OptDataOffset).ToArray();

        [Fact]
        public void BuffersCarryLengthCodeTaskIDAndPayload()
        {
            var start = new TaskStartCmd(42);
            // A command with no payload is exactly CommandLength bytes, and its header records
            // that same length.
            Assert.Equal(CommCommand.CommandLength, start.DataBuffer.Length);
            Assert.Equal(CommCommand.CommandLength, CommCommand.GetDataLength(start.DataBuffer));
            Assert.Equal(CommCommand.CommandCodes.TaskStart, CommCommand.GetCommandCode(start.DataBuffer));
            Assert.Equal(42, CommCommand.GetTaskID(start.DataBuffer));

            var task = new TaskData(new TaskData(), "regist", false, 0, "/src", null);
            var regist = new TaskRegistCmd(task);
            // With a payload the recorded length grows with the serialized task, so it is checked
            // against the buffer's actual length.
            Assert.Equal(regist.DataBuffer.Length, CommCommand.GetDataLength(regist.DataBuffer));
            Assert.Equal(CommCommand.CommandCodes.TaskRegist, CommCommand.GetCommandCode(regist.DataBuffer));
            Assert.Equal("regist", TaskData.Deserialization(Payload(regist)).Name);

            var report = new ReportFileDownloadCmd(3, "/tmp/レポート.txt");
            Assert.Equal(3, CommCommand.GetTaskID(report.DataBuffer));
            // The path is stored as UTF-16 (Encoding.Unicode), so non-ASCII characters survive.
            Assert.Equal("/tmp/レポート.txt", Encoding.Unicode.GetString(Payload(report)));

            var guid = Guid.NewGuid();
            var token = new TokenUpdateNotifyCmd(guid);
            Assert.Equal(CommCommand.CommandCodes.TokenUpdateNotify, CommCommand.GetCommandCode(token.DataBuffer));
            // The GUID travels as its ASCII string form and is parsed back with the Guid
            // constructor.
            Assert.Equal(guid, new Guid(Encoding.ASCII.GetString(Payload(token))));

            var notify = new DownloadNotify(5, new DownloadNotifyData(DownloadNotifyData.DownloadNotifyStatus.Error, 50, "e"));
            // Notifications carry a notify code where commands carry a command code.
            Assert.Equal(CommCommand.NotifyCodes.DownloadNotify, CommCommand.GetNotifyCode(notify.DataBuffer));
            var data = DownloadNotifyData.Deserialization(Payload(notify));
            Assert.Equal(50, data.ProgressValue);
            Assert.Equal("e", data.ErrorMessage);
        }

        [Fact]
        public void UInt32ValuesAreLittleEndian()
        {
            var buf = new byte[8];
            int offset = 4;
            // The write starts at offset 4 and moves the offset forward by 4, to 8.
            CommCommand.SetUInt32(buf, ref offset, 0x12345678);
            Assert.Equal(8, offset);
            // Little-endian: 0x12345678 is stored as 78 56 34 12.
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, buf.Skip(4));
            Assert.Equal(0x12345678u, CommCommand.GetUInt32Value(buf, 4));
        }
    }
}
