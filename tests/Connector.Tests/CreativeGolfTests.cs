using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CreativeGolfTests : SceneTest
{
    static readonly Type Utils = typeof(CGConnector).Assembly.GetType("CGI_CSharpClient.Utils");
    Peer creativeGolf;

    static string Encode(string json) => (string)Utils.GetMethod("EncodeText").Invoke(null, new object[] { json }) + "\n";

    static string ShotEnvironment(int club, bool rightHand) =>
        Encode($"{{\"SHOT_ENV\":{{\"WindSpeed\":1.5,\"WindDirAngle\":90,\"Elevation\":0,\"BallSurface\":1,\"UseTee\":true,\"Club\":{club},\"RightHand\":{rightHand.ToString().ToLower()},\"DistanceToTarget\":120}}}}");

    /// <summary>What Creative Golf received: each line decoded with the key in Utils.</summary>
    List<JObject> Received => creativeGolf.Received.Split('\n').Where(l => l.Length > 0)
        .Select(l => ((bool, string))Utils.GetMethod("DecodeText").Invoke(null, new object[] { l }))
        .Select(d => JObject.Parse(d.Item2)).ToList();

    /// <summary>Creative Golf listening at the port of the address settings, then the start scene.</summary>
    void StartWithCreativeGolf(params string[] device)
    {
        creativeGolf = new Peer();
        PlayerPrefs.SetInt("SavedPort", creativeGolf.Port);
        Device(device);
        Load("Initializer");
        Assert.True(Until(() => Text("LogText")?.Contains("Connected Creative Golf") == true));
    }

    public override void Dispose()
    {
        base.Dispose();
        creativeGolf?.Dispose();
    }

    [Fact]
    public void InitializerLoadsTheCreativeGolfScene()
    {
        Device();
        Load("Initializer");
        Assert.NotNull(EnginePlayer.Find<Initializer>("Initializer"));
        Assert.True(Until(() => EnginePlayer.Find<CGManager>("CGManager") != null));
        Assert.Null(EnginePlayer.Find<Initializer>("Initializer"));
    }

    [Fact]
    public void ConnectsAndAuthenticatesThenDisconnects()
    {
        StartWithCreativeGolf();
        Assert.Contains("CreativeGolfCircle: image green", Screen);
        Assert.Null(EnginePlayer.Find<Button>("CreativeGolfConnectButton"));
        Assert.True(Until(() => Received.Count == 1));
        Assert.Equal("{\"protocol\":\"CLIENT\",\"AUTH\":{\"AppKey\":\"YOUR_AUTHENTICATION_KEY\",\"SensorName\":\"YOUR_DEVICE_ID\"}}", Received[0].ToString(Newtonsoft.Json.Formatting.None));
        Assert.DoesNotContain("YOUR_AUTHENTICATION_KEY", creativeGolf.Received);

        var button = (Button)typeof(CGManager).GetField("_creativeGolfConnectButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .GetValue(EnginePlayer.Find<CGManager>("CGManager"));
        button.onClick.Invoke();
        Assert.True(Until(() => Text("LogText").Contains("Disconnected from Creative Golf")));
        Assert.Contains("CreativeGolfCircle: image red", Screen);
        Assert.Contains("CreativeGolfConnectButton: button", Screen);
    }

    [Fact]
    public void ShotEnvironmentSetsTheClubAndStartsDetection()
    {
        StartWithCreativeGolf(Current);
        ConnectMonitor();
        var line = ShotEnvironment(2, false);
        creativeGolf.Send(line.Substring(0, 20));
        Wait(0.3);
        creativeGolf.Send(line.Substring(20) + "@@not base64@@\n" + Encode("{\"AUTH\":{\"Result\":\"OK\"}}") + Encode("not json") + ShotEnvironment(1, true));
        Assert.True(Until(() => Wrote("1182..010400")));
        Assert.True(Wrote("1182..030701"));
        Assert.True(Until(() => Writes.Count(w => Regex.IsMatch(w, "^1181..01")) == 2));
        Assert.Contains("Error: Error: ", Log);
    }

    [Fact]
    public void ShotEnvironmentWithoutMonitorSendsNothing()
    {
        StartWithCreativeGolf();
        creativeGolf.Send(ShotEnvironment(1, true));
        Assert.True(Until(() => Log.Contains("RECIEVED MESSAGE: {\"SHOT_ENV\"")));
        Wait(0.3);
        Assert.Empty(Writes);
    }

    [Fact]
    public void BallStateGoesToCreativeGolfWithOneReadySound()
    {
        StartWithCreativeGolf(Current.Concat(new[] { "sleep 2500", Ready(1, 1), "sleep 200", Ready(1, 0), "sleep 200", Ready(0, 0) }).ToArray());
        ConnectMonitor();
        Assert.True(Until(() => Received.Count(m => m["STATUS"] != null) == 3));
        Assert.Equal(new[] { 1, 1, 0 }, Received.Where(m => m["STATUS"] != null).Select(m => (int)m["STATUS"]["BallState"]));
        Assert.Single(Regex.Matches(Log, "AudioSource.Play: ready"));
    }

    [Fact]
    public void ShotsGoToCreativeGolfWithCountingIds()
    {
        StartWithCreativeGolf(Current.Concat(new[] { "sleep 2500", Shot(0x37, 50.5f, 12.25f, -1.5f, 3000, 4.5f, 2900, -250), "wait 1187", Shot(0x37, 30, 10, 1, 2500, 0, 2500, 0), "wait 1187", Shot(0x06, 30, 10, 1, 2500, 0, 2500, 0) }).ToArray());
        ConnectMonitor();
        Assert.True(Until(() => Received.Count(m => m["BALLDATA"] != null) == 3));
        var shots = Received.Where(m => m["BALLDATA"] != null).Select(m => m["BALLDATA"]).ToList();
        Assert.Equal("{\"BallSpeedMs\":50.5,\"LaunchAngle\":12.25,\"AzimuthAngle\":-1.5,\"Backspin\":2900.0,\"Sidespin\":-250.0,\"Id\":1}", shots[0].ToString(Newtonsoft.Json.Formatting.None));
        Assert.Equal(2, (int)shots[1]["Id"]);
        // Speed and spins that the device marks not valid are sent as missing.
        Assert.Equal("{\"BallSpeedMs\":\"NaN\",\"LaunchAngle\":10.0,\"AzimuthAngle\":1.0,\"Backspin\":\"NaN\",\"Sidespin\":\"NaN\",\"Id\":3}", shots[2].ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public void ClubDataGoesToCreativeGolfWithOnlyValidFields()
    {
        StartWithCreativeGolf(Current.Concat(new[] { "sleep 2500", Club(2.5f, -1.2f, -3.4f, 18.5f, 0.8f, -0.6f, 40.1f, 1.42f), "sleep 200", Club(1.5f, 0.5f, -2, 20) }).ToArray());
        ConnectMonitor();
        Assert.True(Until(() => Received.Count(m => m["DELAYED_CLUBDATA"] != null) == 2));
        var clubs = Received.Where(m => m["DELAYED_CLUBDATA"] != null).Select(m => m["DELAYED_CLUBDATA"].ToString(Newtonsoft.Json.Formatting.None)).ToList();
        Assert.Equal("{\"ClubSpeedMs\":40.1,\"ClubFace\":-1.2,\"ClubPath\":2.5,\"AttackAngle\":-3.4,\"DynamicLoft\":18.5}", clubs[0]);
        Assert.Equal("{\"ClubFace\":0.5,\"ClubPath\":1.5,\"AttackAngle\":-2.0,\"DynamicLoft\":20.0}", clubs[1]);
    }

    [Fact]
    public void ScanConnectBatteryAndDisconnectWorkInThisScene()
    {
        Device(Current.Concat(new[] { "sleep 2500", Battery(20, 0) }).ToArray());
        Load("Initializer");
        Assert.True(Until(() => EnginePlayer.Find<CGManager>("CGManager") != null));
        ConnectMonitor();
        Assert.Contains("DeviceDropdown: options [DorvoRix-Home]", Screen);
        Assert.Contains("BluetoothCircle: image green", Screen);
        Assert.True(Until(() => Screen.Contains("BatteryText: text \"20%\"")));
        Assert.Contains("BatteryCover: image black fill 0.75", Screen);
        Do("click ConnectButton");
        Assert.True(Until(() => Text("LogText").Contains("Disconnected bluetooth")));
        Assert.Equal("Connect", Text("ConnectButtonText"));
        Assert.Contains("BatteryText: text hidden", Screen);
    }
}
