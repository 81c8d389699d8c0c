// GSPro Open Connect v1 messages: the JSON names are these member names.
namespace GSPro
{
    /// <summary>
    /// One shot message: device and units strings, a shot counter and API version, and the ball,
    /// club and option parts as nested objects that stay null until assigned.
    /// </summary>
    public class ShotData
    {
        public string DeviceID { get; set; }
        public string Units { get; set; }
        public int ShotNumber { get; set; }
        public string APIversion { get; set; }
        public BallData BallData { get; set; }
        public ClubData ClubData { get; set; }
        public ShotDataOptions ShotDataOptions { get; set; }
    }

    /// <summary>
    /// Ball values as floats: speed, spin axis, total, back and side spin, and the HLA and VLA
    /// angles.
    /// </summary>
    public class BallData
    {
        public float Speed { get; set; }
        public float SpinAxis { get; set; }
        public float TotalSpin { get; set; }
        public float BackSpin { get; set; }
        public float SideSpin { get; set; }
        public float HLA { get; set; }
        public float VLA { get; set; }
    }

    public class ClubData
    {
        public float Speed { get; set; }
        public float AngleOfAttack { get; set; }
        public float FaceToTarget { get; set; }
        public float Loft { get; set; }
        public float Path { get; set; }
        public float HorizontalFaceImpact { get; set; }
        public float VerticalFaceImpact { get; set; }
    }

    public class ShotDataOptions
    {
        /// <summary>
        /// Flags telling whether BallData and ClubData are filled, the launch monitor's ready and
        /// ball-detected state, and whether the message is only a heartbeat.
        /// </summary>
        public bool ContainsBallData { get; set; }
        public bool ContainsClubData { get; set; }
        public bool LaunchMonitorIsReady { get; set; }
        public bool LaunchMonitorBallDetected { get; set; }
        public bool IsHeartBeat { get; set; }
    }

    public class Player
    {
        public string Handed { get; set; }
        public string Club { get; set; }
        public float DistanceToTarget { get; set; }
        public string Surface { get; set; }
    }

    /// <summary>
    /// A reply: a numeric code, message text and a Player object with hand, club, distance to
    /// target and surface.
    /// </summary>
    public class ResponseData
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public Player Player { get; set; }
    }
}
