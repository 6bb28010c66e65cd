/*
 * Checks that a message the client gets in two parts, written 300 ms apart, is still read as one
 * message. There are two cases. First, the test connects to "MiveLorClientPipe" as the service
 * would and sends a configuration notification in parts, and the client's handler must get it.
 * Second, the test plays the service on "MiveLorServerPipe" and answers a command with a split
 * reply, which SendCommand must put back together before it returns.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using CalmeLix;
using Xunit;

namespace MiveLor.Tests.Client
{
    public class CommClientTests
    {
        /// <summary>Writes a buffer in two pieces, a moment apart, as a pipe may deliver it.</summary>
        internal static void WriteInPieces(PipeStream pipe, byte[] data, int first)
        {
            pipe.Write(data, 0, first);
            // The pause lets the reader see the first part before the rest arrives.
            Thread.Sleep(300);
            pipe.Write(data, first, data.Length - first);
        }

        [Fact]
        public void ANotificationAndAnAnswerThatArriveInPiecesAreReadWhole()
        {
            // The notification is expected to carry this value back in Box_ClientID.
            BoxAccount.ClientID = "pieces";
            ConfigurationData received = null;
            // Only the fourth handler is given, and it stores the configuration that arrives.
            var client = new CommClient(null, null, null, (s, e) => received = e.Configuration, null, null, null);
            try
            {
                using (var service = new NamedPipeClientStream(".", "MiveLorClientPipe", PipeDirection.Out))
                {
                    service.Connect(5000);
                    WriteInPieces(service, new ConfigurationNotify().DataBuffer, 20);
                }
                // Waits at most 50 × 100 ms, which is 5 s.
                for (int i = 0; i < 50 && received == null; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal("pieces", received?.Box_ClientID);
            }
            finally
            {
                // Reset in finally, so a failed assertion does not leave the value set for other
                // tests.
                BoxAccount.ClientID = "";
                client.Dispose();
            }

            // The service's answer, in pieces.
            using (var server = new NamedPipeServerStream("MiveLorServerPipe", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var answer = Task.Run(() =>
                {
                    server.WaitForConnection();
                    // Only the command's fixed length is read, and its content is ignored.
                    server.Read(new byte[CommCommand.CommandLength], 0, CommCommand.CommandLength);
                    byte[] body = new ResponceData { Message = "1.2.3" }.Serialization();
                    byte[] data = new byte[CommCommand.BUFFERLENGTHSIZE + body.Length];
                    // The length header holds the total size, header included: BUFFERLENGTHSIZE +
                    // body.Length.
                    CommCommand.SetUInt32(data, (uint)data.Length);
                    Buffer.BlockCopy(body, 0, data, CommCommand.BUFFERLENGTHSIZE, body.Length);
                    WriteInPieces(server, data, 20);
                });
                var responce = CommClient.SendCommand(new GetServiceVersionCmd(), false);
                // Wait rethrows any failure from the server side.
                answer.Wait();
                Assert.Equal(CommCommand.ResponceCodes.OK, responce.ResponceCode);
                Assert.Equal("1.2.3", responce.Message);
            }
        }
    }
}
