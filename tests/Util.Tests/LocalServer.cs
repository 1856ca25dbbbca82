/*
 * Test plumbing shared by the other test classes. LocalServer runs an HttpListener on a loopback
 * port chosen by FreePort and serves each request on a background thread with a handler the caller
 * supplies. The static helpers write and read bodies, find the folder holding Util.sln, and start
 * external programs while collecting their standard output into the shared Output buffer. They
 * also compile C# source through CSharpCodeProvider.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Util.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that answers each request with the handler the test gives.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public readonly string Url;

        public LocalServer(Action<HttpListenerContext> handle)
        {
            // HttpListener prefixes must end with a slash.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, which ends the thread.
                    try { context = _listener.GetContext(); } catch { return; }
                    // A failing handler becomes a 599 response carrying the exception text, so the
                    // client sees the error instead of waiting.
                    try { handle(context); } catch (Exception ex) { Write(context, ex.ToString(), status: 599); }
                    // Closing the response sends it, whether the handler or the error path filled
                    // it.
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public static void Write(HttpListenerContext context, string text, string contentType = "text/html; charset=utf-8", Encoding encoding = null, int status = 200)
        {
            Write(context, (encoding ?? Encoding.UTF8).GetBytes(text), contentType, status);
        }

        public static void Write(HttpListenerContext context, byte[] body, string contentType, int status = 200)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            // HttpListener needs the length set before anything is written to OutputStream.
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        public static byte[] ReadBody(HttpListenerContext context)
        {
            MemoryStream body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            return body.ToArray();
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // caller can bind that number itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The checkout's root, where Util.sln stands.</summary>
        public static string RepoRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder until one contains Util.sln.
            while (!File.Exists(Path.Combine(dir.FullName, "Util.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>Starts a program with its output read into Output, and waits until it listens on port when one is given.</summary>
        public static Process Start(string file, string arguments, int port = 0)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Lines arrive on other threads, hence the lock, which readers of Output take too; the
            // final null Data at end of stream appends an empty line.
            process.OutputDataReceived += (sender, e) => { lock (Output) Output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // When a port is given, tries to connect every 100 ms, up to about ten seconds, until
            // the program accepts; the process is returned either way.
            for (int i = 0; port > 0 && i < 100; i++, Thread.Sleep(100))
                try { new TcpClient("127.0.0.1", port).Close(); break; } catch (SocketException) { }
            return process;
        }

        /// <summary>
        /// One buffer shared by every started process, so tests search it for their own output.
        /// </summary>
        public static readonly StringBuilder Output = new StringBuilder();

        /// <summary>Compiles C# source into an assembly at path (a .dll, or an .exe with a Main).</summary>
        public static string Compile(string source, string path, params string[] references)
        {
            // A path ending in .exe produces an executable with an entry point; System.dll and
            // System.Core.dll are always referenced after the caller's references.
            CompilerParameters parameters = new CompilerParameters(references.Concat(new[] { "System.dll", "System.Core.dll" }).ToArray(), path) { GenerateExecutable = path.EndsWith(".exe") };
            CompilerResults results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(parameters, source);
            // Any compiler error fails the test, with every error listed in the message.
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));
            return path;
        }
    }
}
