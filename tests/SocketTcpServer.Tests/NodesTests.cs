using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SocketTcpServer.Tests
{
    // Runs the built program as separate nodes, as a user would in separate windows.
    // All tests share the default ports 8005, 8007 and 8009, so they stay in this one class.
    public class NodesTests
    {
        const string Ready = "Ожидание подключений...";
        const string Reply = "ответ сервера: ";

        class Node : IDisposable
        {
            readonly Process process;
            readonly StringBuilder output = new StringBuilder();

            public Node()
            {
                string dir = AppContext.BaseDirectory;
                // Walks up from the test output folder until the source folder holding config.txt
                // is found, so each node starts where it reads its config. If none is found, dir
                // becomes null at the root and Path.Combine throws.
                while (!File.Exists(Path.Combine(dir, "src", "SocketTcpServer", "config.txt")))
                    dir = Path.GetDirectoryName(dir);
                var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "SocketTcpServer.dll"))
                {
                    WorkingDirectory = Path.Combine(dir, "src", "SocketTcpServer"),
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    StandardOutputEncoding = Encoding.UTF8,
                };
                process = Process.Start(info);
                // Background, so a node still writing cannot keep the test host alive.
                new Thread(() =>
                {
                    int c;
                    // Reads single chars, not lines, so prompts without a newline show up at once.
                    // Read returns -1 when the process closes its output, which ends the thread.
                    while ((c = process.StandardOutput.Read()) >= 0)
                        lock (output) output.Append((char)c);
                }) { IsBackground = true }.Start();
            }

            /// <summary>
            /// Locked because the reader thread appends while tests read.
            /// </summary>
            public string Output { get { lock (output) return output.ToString(); } }

            // Types lines at the prompts; returns where the output stood before them.
            public int Send(params string[] lines)
            {
                // Taken before writing, so nothing printed earlier can be mistaken for the answer
                // to these lines.
                int from = Output.Length;
                foreach (string line in lines) process.StandardInput.WriteLine(line);
                return from;
            }

            // Waits for a whole line holding "text" after position "from"; returns the rest of that line, '\0' removed.
            public string WaitFor(string text, int from = 0)
            {
                var watch = Stopwatch.StartNew();
                int at, end;
                // Output is read again on each test, so a match is taken only once its line has
                // ended with '\n'.
                while ((at = Output.IndexOf(text, from)) < 0 || (end = Output.IndexOf('\n', at)) < 0)
                {
                    // Fails after 20 seconds and shows all output seen so far.
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "no \"" + text + "\" in:\n" + Output);
                    Thread.Sleep(20);
                }
                at += text.Length;
                return Output.Substring(at, end - at).Replace("\0", "").Trim();
            }

            // Sends one client command, with the answers to its prompts, and returns the server's reply.
            public string Command(params string[] lines)
            {
                return WaitFor(Reply, Send(lines));
            }

            public void Exit()
            {
                process.StandardInput.WriteLine("exit");
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(20000), "the client did not end:\n" + Output);
            }

            public void Dispose()
            {
                // Kills the whole tree, since "dotnet" hosts the program as a child.
                if (!process.HasExited) process.Kill(true);
                process.Dispose();
            }
        }

        static Node Server(params string[] answers)
        {
            var node = new Node();
            node.WaitFor(Ready, node.Send(answers));
            return node;
        }

        // Sends one datagram as another program would, with no client waiting for the reply.
        static void Datagram(int port, string text)
        {
            using (var udp = new UdpClient())
                udp.Send(Encoding.Unicode.GetBytes(text), "127.0.0.1", port);
        }

        static Node Client()
        {
            var node = new Node();
            node.Send("c", "", "", "", "");
            return node;
        }

        [Fact]
        public void TokenGetAndHelp()
        {
            using (Node nameNode = Server("n", "", ""))
            using (Node client = Client())
            {
                // A first command that no handler knows must not be answered by the nameNode to itself
                // (it looped, and its reply later reached the client as the answer to the next command);
                // a token without mip:/mp: must not stop the nameNode.
                Datagram(8005, "list");
                Datagram(8005, "token");
                string token = client.Command("token mip:127.0.0.1 mp:8009");
                Assert.Matches(@"^IP:порт 127\.0\.0\.1:8005 \d{3}$", token);
                // The token is the last three digits, as the pattern above requires.
                token = token.Substring(token.Length - 3);

                Assert.EndsWith("  n1 f1 n2 f2 n3 f3 n4 f1 n5 n6 f2", client.Command("get a " + token + " mip:127.0.0.1 mp:8009"));
                Assert.EndsWith("токен неверный", client.Command("get a 999 mip:127.0.0.1 mp:8009"));

                Assert.Contains("get a 123 mip:127.0.0.1 mp:8009", client.WaitFor("Примеры:", client.Send("help")));
            }
        }

        [Fact]
        public void DoInOneClientSession()
        {
            using (Node nameNode = Server("n", "", ""))
            using (Node dataNode = Server("d", "", "1", ""))
            using (Node client = Client())
            {
                string token = client.Command("token mip:127.0.0.1 mp:8009");
                token = token.Substring(token.Length - 3);
                string rest = " ip:127.0.0.1 port:8005 mip:127.0.0.1 mp:8009";

                // A file name too short to hold the dataNode's number must not stop the dataNode. Wait for its
                // access reply: it reads that from the port the client's do also comes to.
                Datagram(8007, "do a tkn:" + token + rest);
                dataNode.WaitFor(Reply);

                Assert.Equal("IP:порт 127.0.0.1:8007 3:2", client.Command("do fs1/a1.txt tkn:" + token + rest, "", ""));
                Assert.EndsWith("File does not exist.", client.Command("do fs2/a2.txt tkn:" + token + rest, "", ""));
                Assert.Equal("IP:порт 127.0.0.1:8007 fs1/a1.txt", client.Command("do fs1/a1.txt tkn:999" + rest, "", ""));
                Assert.Contains("denied", dataNode.Output);

                // Marks the output before exit, so only what follows it is checked; the command
                // prompt alone may appear there.
                int from = client.Output.Length;
                client.Exit();
                Assert.Equal("", client.Output.Substring(from).Replace("Введите команду (token, get, do, help, exit):", "").Trim());
            }
        }
    }
}
