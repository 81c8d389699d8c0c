/*
 * Unit tests for the CGI message builders and parser and for FirmwareVersion, run without any
 * scene. They pin the exact JSON each builder produces, the rounding and omission rules for shot
 * values, the result tuples the parser returns on good and bad input, and which firmware features
 * each pair of version strings turns on.
 */
using CGI_CSharpClient;
using Newtonsoft.Json.Linq;
using Velsalio.Models;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void CGIBuildsEachClientMessage()
    {
        Assert.Equal("{\"protocol\":\"CLIENT\",\"AUTH\":{\"AppKey\":\"key\",\"SensorName\":\"sensor\"}}", CGI.CreateJSONForAuthentication("key", "sensor"));
        Assert.Equal("{\"protocol\":\"CLIENT\",\"STATUS\":{\"BallState\":1}}", CGI.CreateJSONForBallState(true));
        Assert.Equal("{\"protocol\":\"CLIENT\",\"STATUS\":{\"SensorState\":3}}", CGI.CreateJSONForSensorState(3));

        // Speeds come out rounded to two decimals: 55.556 is expected as 55.56 and 40.111 as
        // 40.11.
        var ball = new CGI.BallData { ballSpeedMs = 55.556f, launchAngleDeg = 12.3f, azimuthAngleDeg = -1.5f, backspinRpm = 3000, sidespinRpm = -250, shotId = 7 };
        // The two NaN fields are left out of CLUBDATA, which keeps only speed, path and loft.
        var club = new CGI.ClubData { clubSpeedMs = 40.111f, clubFaceDeg = float.NaN, clubPathDeg = 2.5f, attackAngleDeg = float.NaN, dynamicLofDeg = 15 };
        // One point with x 1, y 2 and z 3 comes out as the flat array [1.0,2.0,3.0].
        var trajectory = new CGI.TrajectoryData { timeStep = 0.5, points = new[] { new CGI.TrajectoryPoint { x = 1, y = 2, z = 3 } } };
        var shot = JObject.Parse(CGI.CreateJSONForShot(ball, club, trajectory));
        Assert.Equal(55.56, (double)shot["BALLDATA"]["BallSpeedMs"]);
        Assert.Equal(7, (int)shot["BALLDATA"]["Id"]);
        Assert.Equal("{\"ClubSpeedMs\":40.11,\"ClubPath\":2.5,\"DynamicLoft\":15.0}", shot["CLUBDATA"].ToString(Newtonsoft.Json.Formatting.None));
        Assert.Equal("[1.0,2.0,3.0]", shot["TRAJDATA"]["Points"].ToString(Newtonsoft.Json.Formatting.None));
        // Without club data the shot has no CLUBDATA key at all.
        Assert.Null(JObject.Parse(CGI.CreateJSONForShot(ball))["CLUBDATA"]);

        // Delayed club data follows the same rounding and NaN rules under its own key.
        var delayed = JObject.Parse(CGI.CreateJSONForDelayedClubData(club));
        Assert.Equal("{\"ClubSpeedMs\":40.11,\"ClubPath\":2.5,\"DynamicLoft\":15.0}", delayed["DELAYED_CLUBDATA"].ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public void CGIParsesTheShotEnvironmentAndReportsBadJson()
    {
        var (ok, info) = CGI.ParseRecievingMessage("{\"SHOT_ENV\":{\"WindSpeed\":2.5,\"WindDirAngle\":90,\"Elevation\":10,\"BallSurface\":1,\"UseTee\":true,\"Club\":2,\"RightHand\":false,\"DistanceToTarget\":120}}");
        Assert.True(ok);
        Assert.Equal("ShotEnvironment -> WindSpeed: 2.5, WindDir: 90, Elevation: 10, BallSurface: 1, UseTee: True, Club: 2, RightHand: False, DistanceToTarget: 120", info);

        (ok, info) = CGI.ParseRecievingMessage("{\"SHOT_ENV\":");
        // Truncated JSON is reported through the tuple rather than thrown.
        Assert.False(ok);
        Assert.StartsWith("JSON Parsing Error:", info);

        (ok, info) = CGI.ParseRecievingMessage("{\"STATUS\":{}}");
        // A STATUS object with no fields also counts as a parsing error.
        Assert.False(ok);
        Assert.StartsWith("JSON Parsing Error:", info);

        // Empty input gets its own message instead of the parsing-error prefix.
        Assert.Equal((false, "Error in parsing: Root object is null"), CGI.ParseRecievingMessage(""));
    }

    [Fact]
    public void FirmwareFeaturesFollowTheVersions()
    {
        // The version pair of the Current device script; spin mode stays off until an OS version
        // is set.
        var current = new FirmwareVersion("1.4.0", "1.5.8");
        Assert.True(current.UseValidFlag);
        Assert.True(current.UseClubState);
        Assert.False(current.UseSpinMode);
        current.SetOSVersion("1.5");
        Assert.True(current.UseSpinMode);
        Assert.Contains("os:1.5", current.ToString());
        // Reset clears the OS version and spin mode with it.
        current.Reset();
        Assert.Null(current.OS);
        Assert.False(current.UseSpinMode);

        // 1.0 on every part leaves all three features off even once the OS version is set.
        var early = new FirmwareVersion("1.0.0", "1.0.0");
        early.SetOSVersion("1.0");
        Assert.False(early.UseValidFlag);
        Assert.False(early.UseClubState);
        Assert.False(early.UseSpinMode);

        // Part by part as numbers, not as text.
        Assert.True(new FirmwareVersion("1.10.0", "1.10").UseClubState);
        Assert.True(new FirmwareVersion("1.10.0", "1.10").UseValidFlag);
        // As text 1.4.99 would sort after 1.10, but as numbers it is lower, so these stay off
        // while 1.10 turns them on.
        Assert.False(new FirmwareVersion("1.2.9", "1.4.99").UseClubState);
        Assert.False(new FirmwareVersion("1.2.9", "1.4.99").UseValidFlag);
    }
}
