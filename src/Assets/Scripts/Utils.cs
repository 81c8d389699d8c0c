/*
 * Declares the callback interfaces through which launch monitor, socket and Bluetooth components
 * report events, P/Invoke bindings to a native "plugin" library for Bluetooth LE, and a few text
 * and file helpers. The native library calls back into managed code through delegates registered
 * with the _set...Handler functions, while commands such as scanning, connecting and writing go
 * the other way through the extern methods. Utils converts text to and from a UTF-8, XOR and
 * Base64 form, splits streamed text into finished lines, parses floats that may be "NaN", and
 * loads trajectory points from semicolon-separated files.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using UnityEngine;
using Velsalio.Services;
using GSPro;
using static Velsalio.Services.SQGConnector;
using static CGI_CSharpClient.CGI;
using Newtonsoft.Json;

// 各プラグインからコールバックを受け取るインターフェース

public interface ICGMessageHandler
{
    public void OnShotEnvironmentMessage(ShotEnvironment environment);

    public void OnTCPCOnnectionStateChanged(bool isConnected);
}

public interface IDorvoRixMessageHandler
{
    /// <summary>
    /// Handedness and club type arrive as raw strings; this interface does not define their allowed
    /// values.
    /// </summary>
    public void OnPlayerDataMessage(string handed, string clubType);

    public void OnArmMessage(bool isArm);

    public void OnShotCompleteMessage();

    public void OnDisconnectMessage();

    public void OnGetDeviceInfoMessage();

    public void OnAckMessage(string received, string status);

    /// <summary>
    /// This method has the same signature as the one on ICGMessageHandler and IGSProMessageHandler,
    /// so one class implementing several of these interfaces can satisfy all of them with a single
    /// public method.
    /// </summary>
    public void OnTCPCOnnectionStateChanged(bool isConnected);
}

/// <summary>
/// Lets a component receive the two swing stick flags without depending on the class that stores
/// them.
/// </summary>
public interface ISwingStickOptionSetter
{
    public void SetSwingStickDRIR(bool isSwingStickDRIR);
    public void SetSwingStickPT(bool isSwingStickPT);
}

namespace Velsalio.Services
{

    public interface IGSProMessageHandler
    {
        public void OnPlayerInfoMessage(Player player);
        public void OnReadySignal();
        public void OnRoundEndedSignal();
        public void OnTCPCOnnectionStateChanged(bool isConnected);
        public void OnResponseMessage(int code, string message);
    }

    /// <summary>
    /// The host and port are set through separate calls, and message bytes always travel with an
    /// explicit length rather than relying on the array size alone.
    /// </summary>
    public interface ISocketMessageHandler
    {
        public bool IsConnected { get; }

        public void SetIP(string ip);
        public void SetPort(int port);
        public void OnTCPConnectStateChanged(bool isConnected);
        public void OnRecievedMessage(byte[] message, int length);
        public void OnSendMessage(byte[] message, int length);
    }

    public interface IDorvoRixBLEMessageHandler
    {
        /// <summary>
        /// The string lengths are passed alongside the strings, mirroring the native
        /// ScanResultHandler delegate.
        /// </summary>
        public void OnScanResult(LaunchMonitorType type, string addr, int addrLength, string name, int nameLength, int rssi);
        public void OnBluetoothConnected();
        public void OnBluetoothDisconnected();
        public void OnReadyData(int bfind, int state);
        /// <summary>
        /// Each measured value has a matching isValid flag, so an implementer should check the flag
        /// before using the value.
        /// </summary>
        public void OnShotData(float speed, float angle, float dir, float srate, float saxis, float sback, float sside, bool isValidSpeed, bool isValidSpinRate, bool isValidSpinAxis, bool isValidBackSpin, bool isValidSideSpin);
        /// <summary>
        /// Club values follow the same convention: the eight floats correspond in order to the
        /// eight validity flags.
        /// </summary>
        public void OnClubData(float path, float faceAngle, float attackAngle, float dynamicLoft, float impactHorizontal, float impactVertical, float clubSpeed, float smashFactor, bool isValidPath, bool isValidFaceAngle, bool isValidAttackAngle, bool isValidDynamicLoft, bool isValidImplactHorizontal, bool isValidImpactVertical, bool isValidClubSpeed, bool isValidSamashFactor);
        public void OnBatteryLevel(uint level, uint state);
        public void OnDeviceState(int state, int clubSel, int clubNum, int handed, int sensor);
        public void OnStickData(int status, float angle, float x, float y, float z);
    }

    /// <summary>
    /// Managed declarations for the native Bluetooth LE library. All strings are marshalled as
    /// UTF-16 (LPWStr) with their lengths passed separately, and every call uses the Cdecl
    /// convention.
    /// </summary>
    public static class DorvoRixBluetooth {
        public delegate void ScanStateChangedHandler(int state);
        public delegate void ScanResultHandler(
            [MarshalAs(UnmanagedType.LPWStr)] string addr,
            int addrLength,
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            int nameLength,
            [MarshalAs(UnmanagedType.LPWStr)] string manufacturerData,
            int manufacturerDataLength,
            int rssi
        );
        public delegate void ConnectionStateChangedHandler(int state);
        public delegate void ServiceDiscoveredHandler(int type, [MarshalAs(UnmanagedType.LPWStr)] string uuid, int uuidLength);
        public delegate void CharacteristicValueChangedHandler(
            [MarshalAs(UnmanagedType.LPWStr)] string uuid,
            int uuidLength,
            [MarshalAs(UnmanagedType.LPWStr)] string value,
            int valueLength
        );
        public delegate void NotificationHandler(
            [MarshalAs(UnmanagedType.LPWStr)] string uuid,
            int uuidLength,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] value,
            int valueLength
        );
        public delegate void DownloadProgressHandler(int state, int total, int current);
        /// <summary>
        /// A delegate passed to native code must stay referenced on the managed side for as long as
        /// the library may call it, or the garbage collector can reclaim it.
        /// </summary>
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _setScanStateChangedHandler(ScanStateChangedHandler cbHandler);
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _setScanResultHandler(ScanResultHandler cbHandler);
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _setConnectionStateChangedHandler(ConnectionStateChangedHandler cbHandler);
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _setServiceDiscoveredHandler(ServiceDiscoveredHandler cbHandler);
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _setCharacteristicValueChangedHandler(CharacteristicValueChangedHandler cbHandler);
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _setNotificationHandler(NotificationHandler cbHandler);
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _open();
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _close();
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _startScan(bool enableFilter);
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _stopScan();
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool _isConnected();
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _connect(
            [MarshalAs(UnmanagedType.LPWStr)] string addr,
            int addrLength
        );
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _disconnect();
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _discoverServices();
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _enableNotification(
            [MarshalAs(UnmanagedType.LPWStr)] string uuid,
            int uuidLength
        );
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _disableNotification(
            [MarshalAs(UnmanagedType.LPWStr)] string uuid,
            int uuidLength
        );
        /// <summary>
        /// These parameterless overloads sit beside the per-UUID versions and differ from them only
        /// in taking no characteristic.
        /// </summary>
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _enableNotification();
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _disableNotification();
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _read(
            [MarshalAs(UnmanagedType.LPWStr)] string uuid,
            int uuidLength,
            [MarshalAs(UnmanagedType.LPArray)] ref byte[] value,
            ref int valueLength
        );
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _write(
            [MarshalAs(UnmanagedType.LPWStr)] string uuid,
            int uuidLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] value,
            int valueLength
        );
        /// <summary>
        /// Unlike _write, this call also takes a file name and a progress callback, which receives
        /// a state together with total and current counts.
        /// </summary>
        [DllImport("plugin", CallingConvention = CallingConvention.Cdecl)]
        public static extern int _writeChunk(
            [MarshalAs(UnmanagedType.LPWStr)] string uuid,
            int uuidLength,
            [MarshalAs(UnmanagedType.LPArray)] byte[] value,
            int valueLength,
            [MarshalAs(UnmanagedType.LPWStr)] string filename,
            int filenameLength,
            DownloadProgressHandler cbHandler
        );
    }
}

namespace CGI_CSharpClient
{
    /// <summary>
    /// Stateless helpers. The XOR step is its own inverse, so DecodeText undoes EncodeText when
    /// both use the same key.
    /// </summary>
    internal static class Utils
    {
        // Constants

        // Placeholder key bytes; supply the real key.
        private static readonly byte[] xorKey = new byte[] {0x00 /* XOR_KEY_PLACEHOLDER */};

        // Public Methods

        public static string EncodeText(string text)
        {
            var array = Encoding.UTF8.GetBytes(text);
            // The XOR is applied to the UTF-8 bytes before Base64 encoding, so the result is
            // always plain ASCII.
            XorData(ref array);
            return Convert.ToBase64String(array);
        }

        public static (bool, string) DecodeText(string encodedText)
        {
            try
            {
                // Invalid Base64 throws a FormatException here. The catch turns it into a false
                // flag, so callers must check the first tuple item before using the text.
                var array = Convert.FromBase64String(encodedText);
                XorData(ref array);
                return (true, Encoding.UTF8.GetString(array));
            }
            catch (Exception e)
            {
                // On failure, the second item holds an error message, not decoded text.
                return (false, "Error: " + e.Message);
            }
        }

        public static (string[], string) SplitToCompletedLines(string input)
        {
            // Environment.NewLine is "\r\n" on Windows and "\n" elsewhere. On Windows, input
            // separated only by "\n" therefore has no completed lines.
            var lastIndexOfNewLine = input.LastIndexOf(Environment.NewLine);            
            if (lastIndexOfNewLine < 0)
            {
                // With no separator, the whole input is returned as the unfinished remainder so
                // the caller can prepend it to the next chunk.
                return (new string[]{}, input);
            }
            // Example with "\n": "a\n\nb\nc" gives a last index of 4. The lines are ["a","b"]
            // because empty entries are dropped, and the remainder is "c". Note that "x\n" gives
            // ["x"] and an empty remainder, and the remainder is trimmed.
            return (input.Substring(0, lastIndexOfNewLine).Split(new[]{Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries), input.Substring(lastIndexOfNewLine + Environment.NewLine.Length, input.Length - (lastIndexOfNewLine + Environment.NewLine.Length)).Trim());
        }

        public static bool ParseToFloatOrNaN(string input, out float output)
        {
            // Any casing of "NaN" is accepted and reported as a successful parse.
            if (input.Equals("NaN", StringComparison.OrdinalIgnoreCase))
            {
                output = float.NaN;
                return true;
            }
            // This uses the invariant culture with thousands separators allowed, so "1,234.5"
            // yields 1234.5. On failure it returns false and output is 0.
            return float.TryParse(input, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out output);
        }

        public static (string, List<TrajectoryPoint>) ReadPointsFromCSVFile(string file)
        {
            var points = new List<TrajectoryPoint>();
            try {
                foreach (var line in File.ReadAllLines(file))
                {
                    var s = line.Split(";");
                    // Only lines with exactly three fields are used; other lines, such as headers
                    // or blanks, are skipped silently.
                    if (s.Length == 3)
                    {
                        // Unlike TryParse, float.Parse throws on a bad number, which ends the loop
                        // and jumps to the catch.
                        var x = float.Parse(s[0], CultureInfo.InvariantCulture);
                        var y = float.Parse(s[1], CultureInfo.InvariantCulture);
                        var z = float.Parse(s[2], CultureInfo.InvariantCulture);
                        points.Add(new TrajectoryPoint{x = x, y = y, z = z});
                    }
                }
                // An empty string as the first item signals success.
                return ("", points);
            } catch(Exception e)
            {
                // On error, the points read before the failing line are still returned alongside
                // the message.
                return (e.Message, points);
            }
        }

        // Private Methods

        private static void XorData(ref byte[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // The key repeats cyclically. With a three-byte key, byte 4 is combined with
                // key[1] because 4 % 3 = 1.
                array[i] ^= xorKey[i % xorKey.Length];
            }
        }
    }
}
