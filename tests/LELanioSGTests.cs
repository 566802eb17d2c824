using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// The native library holds one session per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENBERIO.Tests
{
    /// <summary>The gateway stand-in with the nodes of stubs/nodes.txt, on a free port and a COM3 link.</summary>
    public sealed class Gateway : IDisposable
    {
        public readonly int Port = FreePort();
        public readonly string ComFolder = Directory.CreateTempSubdirectory().FullName;
        private readonly Process process;

        public Gateway()
        {
            process = Process.Start(new ProcessStartInfo("python3", $"gateway.py nodes.txt --port {Port} --com {ComFolder}/COM3")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
            })!;
            process.StandardOutput.ReadLine();
        }

        public static int FreePort()
        {
            // Port 0 makes the OS assign a free port, which is read back before Stop releases it
            // for the caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Waiting for exit before deleting the folder keeps the removed process from still
            // holding its COM file.
            process.Kill();
            process.WaitForExit();
            Directory.Delete(ComFolder, true);
        }
    }

    public class LELanioSGTests : IClassFixture<Gateway>
    {
        private readonly Gateway gateway;

        public LELanioSGTests(Gateway gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>Runs the sample program with the menu input given and returns what it printed.</summary>
        private string Run(string input)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "LELanioSG_LIB_sampleCsharp.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["LELANIOSG_COM_PATH"] = gateway.ComFolder + "/COM%d";
            using var program = Process.Start(start)!;
            // Reading starts before input is written, so a full output pipe cannot stall the child
            // while this side writes.
            var output = program.StandardOutput.ReadToEndAsync();
            program.StandardInput.Write(input);
            // Closing stdin gives the program end of input; the second run of UsbSessionReadsNode
            // relies on how menus react to it.
            program.StandardInput.Close();
            // After 30 seconds the whole process tree is killed, and Result still returns whatever
            // was printed until then.
            if (!program.WaitForExit(30000))
            {
                program.Kill(true);
            }
            return output.Result;
        }

        [Fact]
        public void LanSessionWritesAndReadsNodes()
        {
            // Each newline-terminated token answers one prompt in order, so inserting a menu step
            // shifts every later answer.
            var output = Run($"1\n127.0.0.1\n{gateway.Port}\n2\n5\n3\n4\n1\n1\n5\n2\n6\n4\n");
            Assert.Contains("実行しました。", output);
            Assert.Contains("現在のDO出力の10進数数字（LSBからDO1、DO2…） : 5\n", output);
            Assert.Contains("現在のDIの10進数数字（LSBからDI1、DI2…） : 6\n", output);
            Assert.Contains("現在の通信ノード先 : 1\n", output);
            Assert.Contains("取得した値 : 7000\n", output);
            Assert.EndsWith("終了します\n", output);
        }

        [Fact]
        public void UsbSessionReadsNode()
        {
            var output = Run("2\n3\n4\n6\n4\n");
            Assert.Contains("現在のDIの10進数数字（LSBからDI1、DI2…） : 6\n", output);
            Assert.EndsWith("終了します\n", output);
            // At the end of input the node menu and then the main menu end as 6 and 4 do.
            output = Run("2\n3\n4\n");
            Assert.EndsWith("選択してください : 終了します\n1. LAN接続ゲートウェイを使用する\n2. USB接続ゲートウェイを使用する\n3. 通信タイムアウト時間を変更する\n4. 終了\n選択してください : 終了します\n", output);
        }

        [Fact]
        public void TimeoutAcceptsOnlyFiveToHundredTwentySeconds()
        {
            // 4 lies below the five-second minimum and yields error 3, then 30 falls inside the
            // range and is accepted.
            var output = Run("3\n4\n3\n30\n4\n");
            Assert.Contains("エラー: 3\n", output);
            Assert.Contains("変更しました。\n", output);
        }

        [Fact]
        public void ProgramReportsBadInputAndFailures()
        {
            // One run makes three connection attempts: a non-numeric port, a FreePort port with
            // nothing listening, and then the fixture's gateway, where later choices produce the
            // input error and error 5.
            var output = Run($"1\n127.0.0.1\nx\n1\n127.0.0.1\n{Gateway.FreePort()}\n9\n1\n127.0.0.1\n{gateway.Port}\n1\n7\n4\n6\n4\n");
            Assert.Contains("接続先ポート番号を入力してください : 不正な入力です。\n1. ", output);
            Assert.Contains("エラー: 2\n", output);
            Assert.Contains("入力エラー\n", output);
            Assert.Contains("エラー : 5\n", output);
        }

        [Fact]
        public void LibraryCallsReturnWhatTheGatewayHolds()
        {
            int value = 0, model = 0, id = 0, tcType = 0, j = 0, bd = 0, bf = 0;
            var ai = new int[3];
            // Sessions are process-wide, so the finally block must call End or later tests could
            // not start their own.
            Assert.Equal(1, LELanioSG.StartLAN("127.0.0.1", gateway.Port));
            try
            {
                // DOall sets value 1 (binary 001), then DO turns on output 3, giving 101, which is
                // 5 as GetDOall reports.
                Assert.Equal(1, LELanioSG.DOall(0, 1));
                Assert.Equal(1, LELanioSG.DO(0, 3, 1));
                Assert.Equal(1, LELanioSG.GetDOall(0, ref value));
                Assert.Equal(5, value);
                Assert.Equal(1, LELanioSG.AIall(1, ai));
                Assert.Equal(new[] { 250, -500, 7000 }, ai);
                Assert.Equal(1, LELanioSG.SetAIRange(1, 2, 10));
                Assert.Equal(1, LELanioSG.GetAIRange(1, 2, ref value));
                Assert.Equal(10, value);
                Assert.Equal(1, LELanioSG.SetTC(0, 1, 1, 2, 3, 4));
                Assert.Equal(1, LELanioSG.GetTC(0, 1, ref tcType, ref j, ref bd, ref bf));
                Assert.Equal((1, 2, 3, 4), (tcType, j, bd, bf));
                Assert.Equal(1, LELanioSG.GetModelId(1, ref model, ref id));
                Assert.Equal((4, 102), (model, id));
                Assert.Equal(0, LELanioSG.AI(0, 2, ref value));
                Assert.Equal(5, LELanioSG.GetLastError());
            }
            finally
            {
                LELanioSG.End();
            }
            // Once End has run, a call returns 0 and GetLastError reports 1.
            Assert.Equal(0, LELanioSG.DIall(0, ref value));
            Assert.Equal(1, LELanioSG.GetLastError());
        }
    }
}
