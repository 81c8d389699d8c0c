/*
 * Drives the GSPro scene end to end against a scripted device and, in some tests, a local TCP Peer
 * listening as GSPro, then checks the log text, button labels, the screen dump and the bytes
 * written to the device. Each test writes the device script with Device before Load, then clicks
 * through scanning and connecting. StartWithGSPro also saves the peer's port under SavedPort
 * before loading, so the scene can reach the peer without any click.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class GSProTests : SceneTest
{
    /// <summary>
    /// Null in tests that never start a GSPro peer, which is why Dispose checks it.
    /// </summary>
    Peer gspro;

    /// <summary>GSPro listening at the port of the address settings, then the scene.</summary>
    void StartWithGSPro(params string[] device)
    {
        gspro = new Peer();
        // Saved before Load: the next steps wait for the GSPro connection without clicking
        // anything, so the scene must find this port on its own.
        PlayerPrefs.SetInt("SavedPort", gspro.Port);
        Device(device);
        Load("GSPro");
        Assert.True(Until(() => Text("LogText").Contains("Connected GSPro")));
    }

    public override void Dispose()
    {
        base.Dispose();
        // The base quits the player first; the peer is closed afterwards and only if one was
        // created.
        gspro?.Dispose();
    }

    [Fact]
    public void ScanListsEachMonitorOnceAndStopsWhenPressedAgain()
    {
        // Home appears twice in the script, yet the dropdown and the log must list it once, with
        // the first monitor found selected.
        Device(Home, "scan AA:BB:CC:DD:EE:02 DorvoRix-Omni 0130333030410A -70", Home);
        Load("GSPro");
        Do("click ScanButton");
        Assert.True(Until(() => Text("LogText").Contains("Scanned DorvoRix-Omni ...")));
        Assert.Equal("Stop", Text("ScanButtonText"));
        Assert.Contains("DeviceDropdown: options [DorvoRix-Home, DorvoRix-Omni]", Screen);
        Assert.Equal("DorvoRix-Home", Text("DeviceDropdownLabel"));
        Do("click ScanButton");
        // The spin-mode line is stripped because it can appear among the scan lines; what remains
        // pins the exact order from start to stop.
        Assert.Equal("Start scan ...\nScanned DorvoRix-Home ...\nScanned DorvoRix-Omni ...\nStop scan ...\n", Text("LogText").Replace("Current spin mode : Calculation\n", ""));
        Assert.Equal("Scan", Text("ScanButtonText"));
        // Connecting stops a running scan.
        var connector = EnginePlayer.Find<Velsalio.Services.SQGConnector>("SQGConnector");
        connector.StartScan();
        connector.Connect("DorvoRix-Home");
        Assert.False(connector.IsScanning);
    }

    [Fact]
    public void ScanThatFindsNothingStopsAfterTenSeconds()
    {
        Device();
        Load("GSPro");
        Do("click ScanButton");
        // Not within 9 seconds, then within the following 10: the give-up message is expected
        // close to the ten-second mark.
        Assert.False(Until(() => Text("LogText").Contains("Make sure Bluetooth"), 9));
        Assert.True(Until(() => Text("LogText").Contains("Make sure Bluetooth is available and the launch monitor is powered on.\nStop scan ...")));
        Assert.Equal("Scan", Text("ScanButtonText"));
    }

    [Fact]
    public void ConnectReadsFirmwareAsksOSVersionAndRequestsStatus()
    {
        // Current plus a battery notification after a pause; 913402 is the text Battery(52, 2)
        // builds, which is why 52% is expected below.
        Device(Current.Concat(new[] { "sleep 1500", Notify + "913402" }).ToArray());
        Load("GSPro");
        Do("click ScanButton");
        Assert.True(Until(() => Text("DeviceDropdownLabel") != ""));
        Do("click ConnectButton");
        Assert.Equal("Connecting", Text("ConnectButtonText"));
        Assert.True(Until(() => Text("LogText").Contains("Connected bluetooth")));
        Assert.Contains("BluetoothCircle: image green", Screen);
        Assert.Equal("Disconnect", Text("ConnectButtonText"));
        // The OS version answered in Current turns on all three features logged here.
        Assert.Contains("os:1.5, validFlag:True, clubState:True, spinMode:True", Log);
        Assert.True(Wrote("1192"));
        // The 1192 write must already be there once connected, while this later write gets up to 6
        // seconds.
        Assert.True(Until(() => Wrote("1183"), 6));
        Assert.True(Until(() => Screen.Contains("BatteryText: text \"52%\"")));
        Assert.Contains("BatteryImage: image white sprite battery-charging", Screen);
    }

    [Fact]
    public void EarlyFirmwareIsNotAskedItsOSVersion()
    {
        // Firmware with no launcher entry and 1.0.0 versions; the test expects no 1192 write and
        // every feature off.
        Device(Home, Firmware + "{\"mmi\":\"1.0.0\",\"lm\":\"1.0.0\"}");
        Load("GSPro");
        ConnectMonitor();
        Assert.Contains("os:1.0, validFlag:False, clubState:False, spinMode:False", Log);
        Assert.False(Wrote("1192"));
    }

    [Fact]
    public void ConnectFailsAfterTenSecondsWithoutFirmware()
    {
        Device(Home);
        Load("GSPro");
        Do("click ScanButton");
        Assert.True(Until(() => Text("DeviceDropdownLabel") != ""));
        Do("click ConnectButton");
        // A limit of 14 seconds leaves some margin over the ten-second timeout.
        Assert.True(Until(() => Text("LogText").Contains("Failed connecting bluetooth, Please try again in a moment."), 14));
        Assert.Equal("Connect", Text("ConnectButtonText"));
        Assert.Contains("BluetoothCircle: image red", Screen);
    }

    [Fact]
    public void DisconnectStopsDetectionFirst()
    {
        StartWithGSPro(Current);
        ConnectMonitor();
        // After this GSPro message with Code 202 the device must receive a write matching
        // 1181..01; on failure the log and all writes are shown.
        gspro.Send("{\"Code\":202}");
        Assert.True(Until(() => Wrote("1181..01")), Log + string.Join(",", Writes));
        // Clicking Connect while connected disconnects, and the command is expected to return an
        // empty string.
        Assert.Equal("", Do("click ConnectButton"));
        Assert.True(Until(() => Text("LogText").Contains("Disconnected bluetooth")), Log);
        // A write matching 1181..00 must also be among the writes after disconnecting.
        Assert.True(Wrote("1181..00"), Log);
        Assert.Equal("Connect", Text("ConnectButtonText"));
        Assert.Contains("BluetoothCircle: image red", Screen);
        Assert.Contains("BatteryText: text hidden", Screen);
    }

    [Fact]
    public void MonitorGoingAwayShowsDisconnected()
    {
        // The script ends in state 0 after a pause; the scene must notice the monitor leaving
        // without any click.
        Device(Current.Concat(new[] { Notify + "915000", "sleep 2500", "state 0" }).ToArray());
        Load("GSPro");
        ConnectMonitor();
        Assert.True(Until(() => Text("LogText").Contains("Disconnected bluetooth")));
        Assert.Contains("BluetoothCircle: image red", Screen);
        Assert.Equal("Connect", Text("ConnectButtonText"));
    }

    [Fact]
    public void GSProConnectButtonConnectsAndSendsStatusForConnectedMonitor()
    {
        // A free port with nothing listening yet, so the scene starts without GSPro and its circle
        // stays red.
        var port = FreePort();
        PlayerPrefs.SetInt("SavedPort", port);
        Device(Current);
        Load("GSPro");
        ConnectMonitor();
        Assert.Contains("GSProCircle: image red", Screen);
        // The peer opens on that same port only now, so the manual connect button is what makes
        // the connection.
        gspro = new Peer(port);
        Do("click GSProConnectButton");
        Assert.True(Until(() => Text("LogText").Contains("Connected GSPro")));
        Assert.Contains("GSProCircle: image green", Screen);
        // The button is removed while connected and must be found again after GSPro closes.
        Assert.Null(EnginePlayer.Find<Button>("GSProConnectButton"));
        // The status is the first JSON object the peer receives after connecting.
        Assert.True(Until(() => gspro.Messages.Count > 0));
        var status = gspro.Messages[0];
        Assert.Equal("DorvoRix", (string)status["DeviceID"]);
        Assert.Equal("Yards", (string)status["Units"]);
        Assert.True((bool)status["ShotDataOptions"]["ContainsBallData"]);
        // GSPro closing the connection shows it disconnected.
        gspro.Dispose();
        Assert.True(Until(() => Text("LogText").Contains("Disconnected from GSPro")));
        Assert.Contains("GSProCircle: image red", Screen);
        Assert.NotNull(EnginePlayer.Find<Button>("GSProConnectButton"));
    }
}
