/*
 * Base for scene tests: each test gets a reset player, cleared static fields and environment
 * variables, and its own temporary data folder, and sees only the log and device writes produced
 * since it began. Standard error is captured into one shared StringWriter, and standard output is
 * redirected into one shared temp file, whose lines starting with write give the bytes sent to the
 * device. Helpers build hex notify lines for device scripts, run the player until a condition
 * holds, and offer a local web server and a TCP Peer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Builds a scene of the host on a fresh player, with a device file for the plugin stand-in, and
/// plays the peers: the device's writes come from the plugin's standard output.
/// </summary>
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// Prefix of device-script lines that deliver a notification; the helpers below append their
    /// hex payload to it.
    /// </summary>
    public const string Notify = "notify 86602102-6b7e-439a-bdd1-489a3213e9bb ";
    public const string Firmware = "read 86602003-6b7e-439a-bdd1-489a3213e9bb ";
    /// <summary>
    /// Scan line of the monitor that ConnectMonitor selects when the script lists it first.
    /// </summary>
    public const string Home = "scan AA:BB:CC:DD:EE:01 DorvoRix-Home 4452 -60";
    // A current device: firmware, OS version 1.5 answered.
    public static readonly string[] Current = { Home, Firmware + "{\"launcher\":\"1.0.1\",\"mmi\":\"1.4.0\",\"lm\":\"1.5.8\"}", "wait 1192", Notify + "1110000105" };

    // Device messages, as hex (shared/DESIGN.md section 3).
    static string I16(float value) => Hex(BitConverter.GetBytes((short)Math.Round(value)));
    /// <summary>
    /// Values are rounded, then written in BitConverter's byte order, little-endian on usual hosts:
    /// 45.5 scaled by 100 is 4550, hex 11C6, and I16 yields C611. Scaled values must fit the
    /// integer type.
    /// </summary>
    static string I32(float value) => Hex(BitConverter.GetBytes((int)Math.Round(value)));
    /// <summary>
    /// Dashes from BitConverter.ToString are dropped, leaving two upper-case hex digits per byte.
    /// </summary>
    static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");
    /// <summary>
    /// State and ball flag take one byte each, padded with 24 zero digits.
    /// </summary>
    public static string Ready(int state, int ballFound) => Notify + $"110100{state:X2}{ballFound:X2}" + new string('0', 24);
    /// <summary>
    /// Speed, launch, direction and axis are scaled by 100; spin, back and side are used as given,
    /// each in two bytes.
    /// </summary>
    public static string Shot(int flags, float speed, float launch, float direction, float spin, float axis, float back, float side) =>
        Notify + $"1102{flags:X2}" + I16(speed * 100) + I16(launch * 100) + I16(direction * 100) + I16(spin) + I16(axis * 100) + I16(back) + I16(side);
    public static string Club(params float[] values) => Notify + "110700" + string.Concat(values.Select(v => I16(v * 100)));
    public static string State(int id, int status, int sel, int num, int handed, int sensor) => Notify + $"1103{id:X2}{status:X2}00{sel:X2}{num:X2}{handed:X2}{sensor:X2}";
    /// <summary>
    /// The angle takes four bytes scaled by 100, followed by three zero ints.
    /// </summary>
    public static string Stick(int status, float angle) => Notify + $"110400{status:X2}00" + I32(angle * 100) + I32(0) + I32(0) + I32(0);
    /// <summary>
    /// Level and flags take one byte each: Battery(52, 2) gives 913402 after the prefix.
    /// </summary>
    public static string Battery(int level, int flags) => Notify + $"91{level:X2}{flags:X2}";

    /// <summary>
    /// Shared by all tests; each test reads only past its logStart offset.
    /// </summary>
    static readonly StringWriter log = new StringWriter();
    /// <summary>
    /// One file for the whole run; Writes skips the lines already counted when a test began.
    /// </summary>
    static readonly string writesFile = Path.GetTempFileName();
    static readonly FileStream writesStream;

    [DllImport("libc")]
    static extern int dup2(int oldfd, int newfd);

    static SceneTest()
    {
        // Standard error lands in log; Synchronized serializes writes coming from several threads.
        Console.SetError(TextWriter.Synchronized(log));
        // Opened with ReadWrite sharing so AllWrites can read the file while this stream keeps it
        // open.
        writesStream = new FileStream(writesFile, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        // dup2 points file descriptor 1, standard output, at this file, so output of native code
        // in the process lands there too; it depends on libc, so a Unix-like host.
        dup2((int)writesStream.SafeFileHandle.DangerousGetHandle(), 1);
        Scenes.Register();
    }

    /// <summary>
    /// A new folder name per test instance; Dispose deletes it.
    /// </summary>
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "connector-test-" + Guid.NewGuid().ToString("N"));
    readonly int logStart, writesStart;

    protected SceneTest()
    {
        EnginePlayer.Reset();
        ResetStatics();
        EnginePlayer.DataPath = Dir;
        Application.version = Program.Version;
        // Clearing these keeps a device path or config set by an earlier test from reaching this
        // one.
        foreach (var variable in new[] { "DORVORIX_DEVICE", Scenes.VersionConfigVariable, Scenes.SpinConfigVariable })
            Environment.SetEnvironmentVariable(variable, null);
        // Both offsets are taken after the resets, so Log and Writes start empty for this test.
        logStart = log.ToString().Length;
        writesStart = AllWrites().Count;
    }

    public virtual void Dispose()
    {
        EnginePlayer.Quit();
        if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
    }

    /// <summary>Puts the scripts' static state back as at start, as a new Unity player has it.</summary>
    static void ResetStatics()
    {
        // Closed generic singletons are added by hand: GetTypes returns only their open
        // definitions, which the filter below skips.
        var types = typeof(GSProManager).Assembly.GetTypes().Concat(new[] { typeof(SingletonMonoBehaviour<Velsalio.Services.SocketManager>), typeof(SingletonMonoBehaviour<ResolutionScaler>) });
        foreach (var type in types.Where(t => !t.ContainsGenericParameters))
        {
            // Literal constants cannot be set; every other static field is nulled, value types
            // going to their default.
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral))
                field.SetValue(null, null);
            // Rerunning the static constructor puts back the field initializers that the nulling
            // cleared.
            type.TypeInitializer?.Invoke(null, null);
        }
    }

    protected void Device(params string[] lines)
    {
        // Each call overwrites device.txt in this test's folder and points DORVORIX_DEVICE at it;
        // tests call it before Load.
        var path = Path.Combine(Dir, "device.txt");
        Directory.CreateDirectory(Dir);
        File.WriteAllLines(path, lines);
        Environment.SetEnvironmentVariable("DORVORIX_DEVICE", path);
    }

    protected void Load(string scene) => EnginePlayer.LoadScene(scene);

    /// <summary>Quits and starts the scene again, with the settings kept.</summary>
    protected static void Restart(string scene)
    {
        // Unlike the constructor, the environment variables are not cleared, and half a second is
        // run after loading.
        EnginePlayer.Reset();
        ResetStatics();
        EnginePlayer.LoadScene(scene);
        Wait(0.5);
    }

    /// <summary>
    /// Returns whether the condition held within the limit, ten seconds by default.
    /// </summary>
    protected static bool Until(Func<bool> condition, double seconds = 10) => EnginePlayer.RunUntil(condition, seconds);

    /// <summary>
    /// A condition that never holds makes RunUntil run the full time.
    /// </summary>
    protected static void Wait(double seconds) => EnginePlayer.RunUntil(() => false, seconds);

    protected static string Do(string command) => EnginePlayer.Command(command);

    /// <summary>
    /// Null when no TMP_Text of that name exists.
    /// </summary>
    protected static string Text(string name) => EnginePlayer.Find<TMP_Text>(name)?.text;

    protected static string Screen => EnginePlayer.Screen();

    /// <summary>
    /// Only the part of the shared log written since this test started.
    /// </summary>
    protected string Log => log.ToString().Substring(logStart);

    static List<string> AllWrites()
    {
        // Opened anew on each call, with ReadWrite sharing since writesStream keeps the file open
        // for writing.
        using (var reader = new StreamReader(new FileStream(writesFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return reader.ReadToEnd().Split('\n').Where(l => l.StartsWith("write ")).Select(l => l.Split(' ')[2].Trim()).ToList();
    }

    /// <summary>The bytes that the device received in this test, as hex.</summary>
    protected List<string> Writes => AllWrites().Skip(writesStart).ToList();

    protected static int FreePort()
    {
        // Port 0 lets the system choose; the port is released before returning, so callers bind it
        // afterwards.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Whether the device received a command matching the pattern (hex, . for any digit).</summary>
    protected bool Wrote(string pattern) => Writes.Any(w => System.Text.RegularExpressions.Regex.IsMatch(w, "^" + pattern));

    /// <summary>Scans, connects to the first monitor found and waits until the screen says so.</summary>
    protected void ConnectMonitor()
    {
        Do("click ScanButton");
        // An empty label means no monitor has been found yet.
        Assert.True(Until(() => Text("DeviceDropdownLabel") != ""));
        Do("click ConnectButton");
        Assert.True(Until(() => Text("LogText").Contains("Connected bluetooth")));
    }

    /// <summary>A web server on this machine: answers each path with its body, else 404.</summary>
    protected sealed class WebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public WebServer(Dictionary<string, byte[]> files)
        {
            // HttpListener prefixes must end with a slash.
            Url = $"http://127.0.0.1:{FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread, so it does not keep the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Blocks until a request arrives; once Dispose closes the listener this
                        // throws and the catch ends the thread.
                        var context = listener.GetContext();
                        // Matched on the path alone, so a query string does not affect the lookup.
                        if (files.TryGetValue(context.Request.Url.AbsolutePath, out var body))
                            context.Response.OutputStream.Write(body, 0, body.Length);
                        else
                            context.Response.StatusCode = 404;
                        // Closing the response sends it to the client.
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public void Dispose() => listener.Close();
    }

    /// <summary>A simulator on this machine: a TCP listener that keeps what it receives.</summary>
    protected sealed class Peer : IDisposable
    {
        readonly TcpListener listener;
        readonly StringBuilder received = new StringBuilder();
        /// <summary>
        /// Set by the accept thread once the scene connects.
        /// </summary>
        TcpClient client;

        public Peer(int port = 0)
        {
            // Port 0 means the system picks one, read back through Port.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // Only the first connection is accepted; reading goes on until the other side
                    // closes or Dispose closes the client.
                    client = listener.AcceptTcpClient();
                    var buffer = new byte[4096];
                    int n;
                    // Appends under a lock because Received and Messages read from the test
                    // thread.
                    while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                        lock (received) received.Append(Encoding.UTF8.GetString(buffer, 0, n));
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public string Received { get { lock (received) return received.ToString(); } }

        /// <summary>GSPro's messages so far: JSON objects one after another.</summary>
        public List<JObject> Messages
        {
            get
            {
                // SupportMultipleContent lets one reader walk JSON objects written back to back
                // with nothing between them.
                var reader = new JsonTextReader(new StringReader(Received)) { SupportMultipleContent = true };
                var messages = new List<JObject>();
                try
                {
                    while (reader.Read()) messages.Add(JObject.Load(reader));
                }
                catch (JsonReaderException) { } // the last one is still arriving
                // The text is parsed again from the start on each call, so earlier indexes keep
                // their message as more arrive.
                return messages;
            }
        }

        public void Send(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            // Needs a connected client, so call it only after the scene has connected.
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            // Closing the client ends the reading loop; client is null if nothing ever connected.
            client?.Close();
            listener.Stop();
        }
    }
}
