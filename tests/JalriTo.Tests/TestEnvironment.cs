/*
 * Init runs once when the test assembly loads, before any test. It points XDG_CONFIG_HOME and
 * APPDATA at a unique temporary folder, so the application's files land there. RepoRoot and
 * FreePort support StubProcess, which runs Python scripts from the stubs folder and polls them
 * until they are ready.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace JalriTo.Tests;

/// <summary>
/// Points the application-data folder (XDG_CONFIG_HOME on Linux) at a temporary one before any
/// test runs, and starts the stand-in devices that the communication tests talk to.
/// </summary>
internal static class TestEnvironment
{
    /// <summary>
    /// The GUID in "N" format gives each test run its own folder, so leftover files from an earlier
    /// run are never seen.
    /// </summary>
    public static readonly string AppDataRoot = Path.Combine(Path.GetTempPath(), "jalrito-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// This is evaluated on each access, after Init has set the variables; on Linux, .NET reads
    /// XDG_CONFIG_HOME for this folder.
    /// </summary>
    public static string AppDataDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "JalriTo");

    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(AppDataRoot);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppDataRoot);
        Environment.SetEnvironmentVariable("APPDATA", AppDataRoot);
    }

    public static string RepoRoot
    {
        get
        {
            // Walks up from the output folder until a folder holds JalriTo.sln, and throws once
            // the file-system root is passed.
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "JalriTo.sln"))) dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("JalriTo.sln not found above the test folder.");
        }
    }

    public static int FreePort()
    {
        // Port 0 lets the operating system pick an unused port, which is read back and released
        // for the stub to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts a stand-in from stubs/ and kills it (and what it started) on Dispose.</summary>
    public sealed class StubProcess : IDisposable
    {
        private readonly Process _process;

        public StubProcess(string fileName, params string[] args)
        {
            // Both outputs are redirected and read asynchronously so the pipes are drained and a
            // talkative stub does not block.
            var info = new ProcessStartInfo(fileName) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            foreach (var arg in args) info.ArgumentList.Add(arg);
            _process = Process.Start(info)!;
            _process.BeginErrorReadLine();
            _process.BeginOutputReadLine();
        }

        public int Id => _process.Id;

        /// <summary>
        /// Adds -u for unbuffered Python output. Only the first argument, the script name, is
        /// resolved inside the stubs folder, and the rest pass through unchanged.
        /// </summary>
        public static StubProcess Python(params string[] args) =>
            new("/usr/bin/python3", new[] { "-u" }.Concat(args.Select((a, i) => i == 0 ? Path.Combine(RepoRoot, "stubs", a) : a)).ToArray());

        /// <summary>Waits until the condition holds, failing after ten seconds.</summary>
        public void WaitUntil(Func<bool> ready)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!ready())
            {
                // Checking for exit first reports a crashed stub with its exit code instead of
                // waiting out the ten seconds.
                if (_process.HasExited) throw new InvalidOperationException($"Stand-in exited with code {_process.ExitCode}.");
                if (DateTime.UtcNow > deadline) throw new TimeoutException("Stand-in did not become ready.");
                Thread.Sleep(100);
            }
        }

        public void WaitForPort(int port) => WaitUntil(() =>
        {
            // The port counts as ready once a loopback TCP connect succeeds; a SocketException
            // means the stub is not listening yet.
            try { using var c = new TcpClient(); c.Connect(IPAddress.Loopback, port); return true; }
            catch (SocketException) { return false; }
        });

        public void Dispose()
        {
            // Kills the whole process tree and waits up to five seconds. Errors, such as the
            // process having already exited, are ignored so the handle is still released.
            try { _process.Kill(entireProcessTree: true); _process.WaitForExit(5000); } catch { }
            _process.Dispose();
        }
    }
}
