using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Velsalio.Services;
using Xunit;

public partial class GSProTests
{
    static GSProManager Manager => EnginePlayer.Find<GSProManager>("GSProManager");

    static string PlayerInfo(string handed, string club, int distance) =>
        $"{{\"Code\":201,\"Message\":\"Player info\",\"Player\":{{\"Handed\":\"{handed}\",\"Club\":\"{club}\",\"DistanceToTarget\":{distance}}}}}";

    static bool Option(JObject message, string name) => (bool)message["ShotDataOptions"][name];

    List<JObject> ReadyMessages => gspro.Messages.Where(m => !Option(m, "ContainsBallData") && !Option(m, "ContainsClubData")).ToList();

    int Sounds => Regex.Matches(Log, "AudioSource.Play: ready").Count;

    /// <summary>Connects the monitor, waits for the status message, then GSPro names the player's club.</summary>
    void ConnectMonitorThenPlayer()
    {
        ConnectMonitor();
        Assert.True(Until(() => gspro.Messages.Count > 0));
        gspro.Send(PlayerInfo("RH", "I7", 150));
    }

    [Fact]
    public void ReadyStateGoesToGSProWithOneReadySound()
    {
        StartWithGSPro(Current.Concat(new[] { "wait 1182", Ready(1, 1), "sleep 300", Ready(1, 0), "sleep 300", Ready(0, 0) }).ToArray());
        ConnectMonitor();
        gspro.Send(PlayerInfo("RH", "I7", 150));
        Assert.True(Until(() => ReadyMessages.Count == 3));
        Assert.Equal(new[] { true, true, false }, ReadyMessages.Select(m => Option(m, "LaunchMonitorIsReady")));
        Assert.Equal(new[] { true, false, false }, ReadyMessages.Select(m => Option(m, "LaunchMonitorBallDetected")));
        Assert.Equal(1, Sounds);
    }

    [Fact]
    public void ReadyRulesFollowTheClubClass()
    {
        StartWithGSPro();
        Do("toggle SwingStickDRIRToggle on");
        Manager.OnPlayerInfoMessage(new GSPro.Player { Handed = "RH", Club = "DR", DistanceToTarget = 300 });
        foreach (var state in new[] { 1, 2, 2, 0 }) Manager.OnReadyData(1, state);
        Do("toggle SwingStickDRIRToggle off");
        foreach (var state in new[] { 2, 1 }) Manager.OnReadyData(1, state);
        Assert.True(Until(() => ReadyMessages.Count == 6));
        Assert.Equal(new[] { false, true, true, false, false, true }, ReadyMessages.Select(m => Option(m, "LaunchMonitorIsReady")));
        Assert.Equal(2, Sounds);
    }

    [Fact]
    public void ShotGoesToGSProThenClubDataIsAsked()
    {
        StartWithGSPro(Current.Concat(new[] { "wait 1182", Shot(0x37, 50.5f, 12.25f, -1.5f, 3000, 4.5f, 2900, -250), "wait 1187", Shot(0x08, 30, 10, 1, 2500, 2, 2400, 300) }).ToArray());
        ConnectMonitorThenPlayer();
        Assert.True(Until(() => Wrote("1187") && gspro.Messages.Any(m => (int)m["ShotNumber"] == 3)));
        var shot = gspro.Messages.Last(m => (int)m["ShotNumber"] == 3);
        var ball = shot["BallData"];
        Assert.Equal(112.965, (double)ball["Speed"], 3);
        Assert.Equal(new[] { 12.25, -1.5, 3000, -4.5, 2900, 250 }, new[] { "VLA", "HLA", "TotalSpin", "SpinAxis", "BackSpin", "SideSpin" }.Select(n => (double)ball[n]));
        Assert.True(Option(shot, "ContainsBallData"));
        // Values the device marks not valid are sent as 0.
        Assert.True(Until(() => gspro.Messages.Any(m => (int)m["ShotNumber"] == 4)));
        ball = gspro.Messages.Last(m => (int)m["ShotNumber"] == 4)["BallData"];
        Assert.Equal(new double[] { 0, 10, 1, 0, 0, 0, 0 }, new[] { "Speed", "VLA", "HLA", "TotalSpin", "SpinAxis", "BackSpin", "SideSpin" }.Select(n => (double)ball[n]));
    }

    [Fact]
    public void ClubDataGoesToGSProWithTheClubsImpactOffset()
    {
        StartWithGSPro(Current.Concat(new[] { "wait 1182", Shot(0x37, 50, 12, 0, 3000, 0, 3000, 0), "wait 1187", Club(2.5f, -1.2f, -3.4f, 18.5f, 0.8f, -0.6f, 40.1f, 1.42f) }).ToArray());
        ConnectMonitor();
        gspro.Send(PlayerInfo("RH", "I7", 150));
        Assert.True(Until(() => gspro.Messages.Any(m => Option(m, "ContainsClubData"))));
        var club = gspro.Messages.Last(m => Option(m, "ContainsClubData"))["ClubData"];
        Assert.Equal(new[] { 2.5, -1.2, -3.4, 18.5, 0.8 }, new[] { "Path", "FaceToTarget", "AngleOfAttack", "Loft", "HorizontalFaceImpact" }.Select(n => (double)club[n]));
        Assert.Equal(89.701, (double)club["Speed"], 3);
        Assert.Equal(0, (double)club["VerticalFaceImpact"]);
        // The device's impact is not marked valid; when it is, the club's offset is added.
        Manager.OnClubData(0, 0, 0, 0, 0, -0.6f, 40, 1.4f, true, true, true, true, true, true, true, true);
        Assert.True(Until(() => (double)gspro.Messages.Last()["ClubData"]["VerticalFaceImpact"] != 0));
        Assert.Equal(14.3375, (double)gspro.Messages.Last()["ClubData"]["VerticalFaceImpact"], 4);
    }

    [Fact]
    public void EarlyFirmwareShotAndShortClubDataLeaveOutWhatIsNotValid()
    {
        StartWithGSPro(Home, Firmware + "{\"mmi\":\"1.0.0\",\"lm\":\"1.0.0\"}", "wait 1182", Shot(0, 30, 10, 1, 2500, -2, 2400, 300), "wait 1187", Club(1.5f, 0.5f, -2, 20));
        ConnectMonitorThenPlayer();
        Assert.True(Until(() => gspro.Messages.Any(m => Option(m, "ContainsClubData"))));
        var ball = gspro.Messages.Last(m => (int)m["ShotNumber"] == 3)["BallData"];
        Assert.Equal(67.108, (double)ball["Speed"], 3);
        Assert.Equal(new double[] { 10, 1, 2500, 2, 2400, -300 }, new[] { "VLA", "HLA", "TotalSpin", "SpinAxis", "BackSpin", "SideSpin" }.Select(n => (double)ball[n]));
        var club = gspro.Messages.Last(m => Option(m, "ContainsClubData"))["ClubData"];
        Assert.Equal(new double[] { 1.5, 0.5, -2, 20, 0, 0 }, new[] { "Path", "FaceToTarget", "AngleOfAttack", "Loft", "Speed", "VerticalFaceImpact" }.Select(n => (double)club[n]));
    }

    [Fact]
    public void ServerErrorBeforeTheShotIsReceivedResendsIt()
    {
        StartWithGSPro();
        Manager.OnShotData(40, 10, 0, 3000, 0, 3000, 0, true, true, true, true, true);
        List<JObject> Resent() => gspro.Messages.Where(m => (int)m["ShotNumber"] == 2 && Option(m, "IsHeartBeat")).ToList();
        gspro.Send("{\"Code\":501,\"Message\":\"Server error\"}");
        Assert.True(Until(() => Resent().Count == 1));
        Assert.Equal(89.478, (double)Resent()[0]["BallData"]["Speed"], 3);
        gspro.Send("{\"Code\":200,\"Message\":\"Ball Data received\"}");
        Wait(0.5);
        gspro.Send("{\"Code\":501,\"Message\":\"Server error\"}");
        Wait(1);
        Assert.Single(Resent());
    }

    [Fact]
    public void ShotIsSentAgainUntilGSProAcknowledgesIt()
    {
        StartWithGSPro();
        Manager.OnShotData(40, 10, 0, 3000, 0, 3000, 0, true, true, true, true, true);
        Manager.OnShotData(20, 10, 0, 3000, 0, 3000, 0, true, true, true, true, true);
        List<JObject> Shots(int number) => gspro.Messages.Where(m => (int)m["ShotNumber"] == number && !Option(m, "IsHeartBeat")).ToList();
        int Sent() => Shots(2).Count + Shots(3).Count;
        Assert.True(Until(() => Shots(2).Count >= 3 && Shots(3).Count >= 3, 2));
        gspro.Send("{\"Code\":200,\"Message\":\"Ball Data received\"}");
        Wait(0.6);
        var acknowledged = Sent();
        Wait(1);
        Assert.Equal(acknowledged, Sent());
        Assert.All(Shots(2), m => Assert.Equal(40 * 2.23694, (double)m["BallData"]["Speed"], 1));
        Assert.Contains("Couldn't get a ack message from GSPro", Log);
        // A shot still waiting is no longer sent once GSPro has gone.
        Manager.OnShotData(30, 10, 0, 3000, 0, 3000, 0, true, true, true, true, true);
        gspro.Dispose();
        Assert.True(Until(() => Text("LogText").Contains("Disconnected from GSPro")));
        Wait(0.5);
        int Retries() => Regex.Matches(Log, "Couldn't get a ack").Count;
        var retries = Retries();
        Wait(1);
        Assert.Equal(retries, Retries());
    }

    [Fact]
    public void PlayerInfoSetsTheClubAndDetectionStartsThreeSecondsLater()
    {
        StartWithGSPro(Current);
        ConnectMonitor();
        gspro.Send(PlayerInfo("LH", "I7", 150));
        Assert.True(Until(() => Wrote("1182..070601")));
        Assert.False(Until(() => Wrote("1181"), 2.5));
        Assert.True(Until(() => Wrote("1181..01"), 2));
    }

    [Fact]
    public void ClubTableGivesNumberAndSelWithTheSwingStickOptions()
    {
        StartWithGSPro(Current);
        ConnectMonitor();
        void Club(string handed, string club, int distance) => Manager.OnPlayerInfoMessage(new GSPro.Player { Handed = handed, Club = club, DistanceToTarget = distance });
        Club("RH", "DR", 300);
        Club("RH", "LW", 80);
        Club("RH", "PT", 5);
        Do("toggle SwingStickPTToggle on");
        Club("RH", "PT", 5);
        Do("toggle SwingStickDRIRToggle on");
        Club("LH", "I5", 150);
        Club("RH", null, 150);
        Club("RH", "I9", 0);
        Wait(1);
        Assert.Equal(new[] { "010400", "110600", "010700", "010300", "050001" }, Writes.Where(w => w.StartsWith("1182")).Select(w => w.Substring(6, 6)));
    }

    [Fact]
    public void GSProReadyStartsDetectionAndRoundEndStopsIt()
    {
        StartWithGSPro(Current);
        ConnectMonitor();
        gspro.Send("{\"Code\":202}");
        Assert.False(Until(() => Wrote("1181"), 1.2));
        Assert.True(Until(() => Wrote("1181..0110"), 2));
        gspro.Send("{\"Code\":200,\"Message\":\"Ball Data received\"}{\"Code\":203}");
        Assert.True(Until(() => Wrote("1181..00")));
    }

    [Fact]
    public void BatteryShowsLevelBandAndCharging()
    {
        Device(Current.Concat(new[] { "sleep 2500", Battery(60, 0) }).ToArray());
        Load("GSPro");
        ConnectMonitor();
        Assert.True(Until(() => Screen.Contains("BatteryText: text \"60%\"")));
        Assert.Contains("BatteryCover: image black fill 0.25", Screen);
        var bands = new[] { (75u, "fill 0\n"), (74u, "fill 0.25"), (50u, "fill 0.25"), (49u, "fill 0.5"), (25u, "fill 0.5"), (24u, "fill 0.75") };
        foreach (var (level, fill) in bands)
        {
            Manager.OnBatteryLevel(level, 0);
            Assert.Contains($"BatteryCover: image black {fill}", Screen);
        }
        Manager.OnBatteryLevel(10, 2);
        Assert.Contains("BatteryImage: image white sprite battery-charging", Screen);
        Assert.Contains("BatteryCover: image black fill 0\n", Screen);
    }

    [Fact]
    public void LowDeviceStatusTwiceWhileDetectingSendsDetectAgain()
    {
        StartWithGSPro(Current.Concat(new[] { "wait 1181", State(1, 2, 6, 7, 0, 1), "sleep 100", State(2, 2, 6, 7, 0, 1) }).ToArray());
        ConnectMonitor();
        gspro.Send("{\"Code\":202}");
        Assert.True(Until(() => Writes.Count(w => Regex.IsMatch(w, "^1181..01")) == 2));
        Assert.Contains("Get Status:: status:2, sel:6, num:7, handed:0, sensor:1", Log);
    }

    [Fact]
    public void SwingStickOptionsResendTheClubAndAreKept()
    {
        StartWithGSPro(Current);
        ConnectMonitor();
        gspro.Send(PlayerInfo("RH", "I7", 150));
        Assert.True(Until(() => Wrote("1182..070600")));
        Do("toggle SwingStickDRIRToggle on");
        Assert.True(Until(() => Wrote("1182..070000")));
        Assert.Contains("Use swing stick for Driver/Wood/Hybrid/Iron/Wedge.", Text("LogText"));
        Do("toggle SwingStickPTToggle on");
        Assert.Contains("Use swing stick for Putter.", Text("LogText"));
        Do("toggle SwingStickDRIRToggle off");
        Assert.Contains("Use club for Driver/Wood/Hybrid/Iron/Wedge.", Text("LogText"));
        Restart("GSPro");
        Assert.Contains("SwingStickDRIRToggle: off", Screen);
        Assert.Contains("SwingStickPTToggle: on", Screen);
    }

    [Fact]
    public void MeasurementSpinModeResendsDetectionAndIsKept()
    {
        StartWithGSPro(Current);
        Assert.True(Until(() => Text("LogText").Contains("Current spin mode : Calculation")));
        ConnectMonitor();
        gspro.Send("{\"Code\":202}");
        Assert.True(Until(() => Wrote("1181..0110")));
        Do("toggle MeasurementToggle on");
        Assert.True(Until(() => Wrote("1181..0111")));
        Assert.True(Wrote("1181..00"));
        Assert.Contains("Current spin mode : Measurement", Text("LogText"));
        Assert.StartsWith("Measurement mode", Text("SpinModeText"));
        Restart("GSPro");
        Assert.True(Until(() => Screen.Contains("MeasurementToggle: on")));
    }

    [Fact]
    public void MeasurementSpinModeImageComesFromTheConfigServer()
    {
        var image = new byte[] { 0x89, 0x50, 0x4E, 0x47 };
        using (var server = new WebServer(new Dictionary<string, byte[]> { ["/spin.png"] = image }))
        using (var config = new WebServer(new Dictionary<string, byte[]>
        {
            ["/config"] = Encoding.UTF8.GetBytes("{\"image_resources\":{\"spin_measure_advanced_GSPRO\":\"" + server.Url + "spin.png\"}}"),
        }))
        {
            Environment.SetEnvironmentVariable(Scenes.SpinConfigVariable, config.Url + "config");
            Device(Home, Firmware + "{\"mmi\":\"1.0.0\",\"lm\":\"1.0.0\"}");
            Load("GSPro");
            Assert.True(Until(() => Screen.Contains("CalculationToggle: on")));
            ConnectMonitor();
            Do("toggle MeasurementToggle on");
            Assert.Contains("SpinModeImage: texture spin.png", Screen);
            Assert.Contains("You need to update device's OS for using Measurement mode.", Text("LogText"));
            Do("toggle CalculationToggle on");
            Assert.Contains("SpinModeImage: image hidden", Screen);
            Assert.StartsWith("Calcuation mode", Text("SpinModeText"));
        }
    }

    [Fact]
    public void TargetAlignmentNeedsAConnectedHomeMonitor()
    {
        Device("scan AA:BB:CC:DD:EE:02 DorvoRix-Omni 0130333030410A -70", Current[1], Current[2], Current[3]);
        Load("GSPro");
        Do("click TargetAlignmentButton");
        Assert.Contains("TargetAlignmentText: text \"No connected device.\" red", Screen);
        ConnectMonitor();
        Do("click TargetAlignmentButton");
        Assert.Contains("TargetAlignmentText: text \"Place the aiming stick in front of the launch  monitor.\" blue", Screen);
        Assert.Null(EnginePlayer.Find<IVAimingStickPopup>("AimingStickPopup"));
    }

    [Fact]
    public void TargetAlignmentPopupSendsTheStickAngleAndRestoresTheClub()
    {
        StartWithGSPro(Current.Concat(new[] { "wait 1181", "wait 1181", Stick(1, 2.5f), "sleep 200", Stick(1, -6), "sleep 200", Stick(1, -1.3f) }).ToArray());
        ConnectMonitor();
        gspro.Send(PlayerInfo("RH", "I7", 150));
        Assert.True(Until(() => Wrote("1181..01")));
        Do("click TargetAlignmentButton");
        Assert.True(Until(() => Wrote("1182..010700")));
        Do("toggle LHToggle on");
        Assert.True(Until(() => Wrote("1182..010701")));
        Assert.True(Until(() => Wrote("1181..02")));
        Assert.True(Until(() => Text("AngleText") == "R2.5"));
        Assert.Contains("AimingOKButton: button", Screen);
        Assert.True(Until(() => Text("AngleText") == "L6.0"));
        Assert.Equal("The target line must be aligned within -5° to 5°", Text("AimingMessageText"));
        Assert.DoesNotContain("AimingOKButton", Screen);
        Assert.True(Until(() => Text("AngleText") == "L1.3"));
        Do("click AimingOKButton");
        Assert.True(Until(() => Wrote("1185..017EFFFFFF")));
        Assert.True(Until(() => Writes.Count(w => Regex.IsMatch(w, "^1182..070600")) == 2));
        Assert.True(Until(() => EnginePlayer.Find<IVAimingStickPopup>("AimingStickPopup") == null));

        Do("click TargetAlignmentButton");
        Assert.True(Until(() => EnginePlayer.Find<IVAimingStickPopup>("AimingStickPopup") != null));
        Do("click AimingCancelButton");
        Assert.True(Until(() => Wrote("1185..0000000000")));
    }

    [Fact]
    public void AddressAndPortFallBackWhenBadAndAreKept()
    {
        StartWithGSPro();
        var connector = EnginePlayer.Find<GSProConnector>("GSProConnector");
        Do("type IPField4 300");
        Assert.Contains("IPField4Text: text \"300\" red", Screen);
        Assert.Equal("127.0.0.1", connector._host);
        Do("type IPField4 5");
        Assert.Contains("IPField4Text: text \"5\" black", Screen);
        Assert.Equal("127.0.0.5", connector._host);
        Do("type PortField 70000");
        Assert.Contains("PortFieldText: text \"70000\" red", Screen);
        Assert.Equal(921, connector._port);
        Do("type PortField 6000");
        Assert.Equal(6000, connector._port);
        Do("toggle UseCustomIPToggle on");
        Restart("GSPro");
        connector = EnginePlayer.Find<GSProConnector>("GSProConnector");
        Assert.Equal(("127.0.0.5", 6000), (connector._host, connector._port));
        Assert.Contains("IPField4: input \"5\"", Screen);
        Assert.Contains("UseCustomIPToggle: on", Screen);
        Do("click ResetIPButton");
        Do("click ResetPortButton");
        Assert.Equal(("127.0.0.1", 921), (connector._host, connector._port));
        Assert.Contains("PortField: input \"921\"", Screen);
    }

    /// <summary>The GSPro scene with the version check reading this JSON from a server on this machine.</summary>
    WebServer LoadWithVersionConfig(string json)
    {
        var config = new WebServer(new Dictionary<string, byte[]> { ["/config.json"] = Encoding.UTF8.GetBytes(json) });
        Environment.SetEnvironmentVariable(Scenes.VersionConfigVariable, config.Url + "config.json");
        Device();
        Load("GSPro");
        Assert.True(Until(() => Text("VersionText") != ""));
        return config;
    }

    [Fact]
    public void NewerVersionOffersTheInstaller()
    {
        using (var server = new WebServer(new Dictionary<string, byte[]> { ["/setup.exe"] = Encoding.UTF8.GetBytes("installer") }))
        using (LoadWithVersionConfig("{\"CGConnectorVersion\":\"1.0.10\",\"CGConnectorInstallerURL\":\"" + server.Url + "setup.exe\"}"))
        {
            Assert.Contains("VersionText: text \"The new version available!!   v1.0.0\" blue", Screen);
            Assert.Equal("", Do("click VersionButton"));
            Assert.True(Until(() => Log.Contains("인스톨러 실행 중 오류 발생")));
            Assert.Equal("installer", File.ReadAllText(Path.Combine(Dir, "setup.exe")));
        }
    }

    [Fact]
    public void VersionWithoutInstallerOpensTheStorePage()
    {
        using (LoadWithVersionConfig("{\"CGConnectorVersion\":\"2.0\"}"))
        {
            Do("click VersionButton");
            Assert.Contains("Application.OpenURL: https://www.store.example", Log);
        }
        var checker = EnginePlayer.Find<VersionChecker>("VersionChecker");
        Assert.True(checker.NeedUpdate("1.9.9", "1.10.0"));
        Assert.False(checker.NeedUpdate("1.10.0", "1.9.9"));
        Assert.False(checker.NeedUpdate("1.0", "1.0.0"));
        Assert.True(checker.NeedUpdate("1.0", "1.0.1"));
        Assert.False(checker.NeedUpdate("1.0.0", ""));
    }

    [Fact]
    public void SameVersionIsShownPlain()
    {
        using (LoadWithVersionConfig("{\"CGConnectorVersion\":\"1.0.0\"}"))
        {
            Assert.Contains("VersionText: text \"v1.0.0\" black", Screen);
            Assert.Contains("VersionButton: button disabled", Screen);
        }
    }

    [Fact]
    public void ReadySoundSettingsAreKeptAndOffMeansSilent()
    {
        StartWithGSPro();
        Do("toggle ReadySoundToggle off");
        Do("slide VolumeSlider 0.3");
        Manager.OnPlayerInfoMessage(new GSPro.Player { Handed = "RH", Club = "I7", DistanceToTarget = 150 });
        Manager.OnReadyData(1, 1);
        Assert.Equal(0, Sounds);
        Restart("GSPro");
        Assert.Contains("ReadySoundToggle: off", Screen);
        Assert.Contains("VolumeSlider: slider 0.3", Screen);
        Do("toggle ReadySoundToggle on");
        Manager.OnPlayerInfoMessage(new GSPro.Player { Handed = "RH", Club = "I7", DistanceToTarget = 150 });
        Manager.OnReadyData(1, 1);
        Assert.Contains("AudioSource.Play: ready at volume 0.3", Log);
    }

    [Fact]
    public void ScreenHelpersWork()
    {
        Device();
        Load("GSPro");
        Assert.True(Until(() => Text("LogText").Contains("Current spin mode : Calculation")));
        Assert.DoesNotContain("InformationText", Screen);
        Do("hover InformationIcon");
        Assert.Contains("InformationText: text", Screen);
        Assert.DoesNotContain("InformationImage", Screen);
        Assert.DoesNotContain("InformationDescription", Screen);
        Do("leave InformationIcon");
        Assert.DoesNotContain("InformationText", Screen);
        Assert.Contains("InformationDescription: text \"Options\"", Screen);

        Do("toggle FAQToggle on");
        Assert.Contains("FAQItem: size 400x100", Screen);
        Assert.Contains("FAQText: text \"Scan,", Screen);
        Do("toggle FAQToggle off");
        Assert.Contains("FAQItem: size 400x50", Screen);
        Assert.Contains("FAQText: text hidden", Screen);

        Do("click ScanButton");
        Do("click ScanButton");
        Wait(0.2);
        Assert.Equal("Start scan ...\nStop scan ...\n", Text("LogText").Replace("Current spin mode : Calculation\n", ""));
        Assert.Contains($"LogContent: size 0x{Text("LogText").Split('\n').Length * 24 + 20}", Screen);
        Do("click ClearLogButton");
        Assert.Equal("", Text("LogText"));

        EnginePlayer.Dpi = 0;
        Wait(0.2);
        var resized = Regex.Matches(Log, "Screen.SetResolution").Count;
        Wait(0.3);
        Assert.Equal(resized, Regex.Matches(Log, "Screen.SetResolution").Count);
        EnginePlayer.Dpi = 144;
        Wait(0.2);
        EnginePlayer.Dpi = 96;
        Assert.Contains("Screen.SetResolution: 1629x780 Windowed", Log);
    }

    [Fact]
    public void DeviceSerialIsRead()
    {
        Device(Current.Concat(new[] { "read 86602001-6b7e-439a-bdd1-489a3213e9bb DRX-0001234" }).ToArray());
        Load("GSPro");
        ConnectMonitor();
        Assert.Equal("DRX-0001234", EnginePlayer.Find<Velsalio.Services.SQGConnector>("SQGConnector").GetDeviceUuid());
    }
}
