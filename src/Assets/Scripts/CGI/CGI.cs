using UnityEngine;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CGI_CSharpClient
{
    /// <summary>
    /// This class can serve as comprehensive interpretation of the CGI server-client
    /// messages. It helps parsing recieving message, constructing messages from programmers or
    /// whatever object you provide. Depends on Newtonsoft.Json package available on NuGet.
    /// </summary>
    public static class CGI
    {
        /// <summary>
        /// This struct fill with variables defining shot environment.
        /// </summary>
        public struct ShotEnvironment
        {
            /// <summary>
            /// Wind speed in m/s
            /// </summary>
            public float windSpeedMs;

            /// <summary>
            /// Wind direction angle in degrees
            /// </summary>
            public float windDirAngleDeg;

            /// <summary>
            /// Center of green height level from sea level - elevation in meters
            /// </summary>
            public float elevationM;

            /// <summary>
            /// Ball surface condition -> 0 = green, 1 = fairway, 2 = rough,
            /// 3 = sand, 4 = synthGreen
            /// </summary>
            public int ballSurface;

            /// <summary>
            /// Whether the ball is played from a tee.
            /// </summary>
            public bool useTee;

            /// <summary>
            /// Club that is used if known -> 0 = Driver, 1 = Iron, 2 = Wedge,
            /// 3 = Putter
            /// </summary>
            public int club;
            
            /// <summary>
            /// Right handed golfer or not.
            /// </summary>
            public bool rightHanded;

            /// <summary>
            /// Initial distance to target that user can set before starting
            /// to define number of meters that caddy will measure.
            /// </summary>
            public float distanceToTarget;

            public override string ToString()
            {
                // ParseRecievingMessage returns this string as its info text on success.
                return $"ShotEnvironment -> " +
                    $"WindSpeed: {this.windSpeedMs}, " +
                    $"WindDir: {this.windDirAngleDeg}, " +
                    $"Elevation: {this.elevationM}, " +
                    $"BallSurface: {this.ballSurface}, " +
                    $"UseTee: {this.useTee}, " +
                    $"Club: {this.club}, " +
                    $"RightHand: {this.rightHanded}, " +
                    $"DistanceToTarget: {this.distanceToTarget}";
            }
        }
        
        /// <summary>
        /// Ball data of a shot consisting all essential variables.
        /// </summary>
        public struct BallData
        {
            /// <summary>
            /// Either shot type is putt or not.
            /// </summary>
            public bool isPutt;

            /// <summary>
            /// Ball speed in m/s
            /// </summary>
            public float ballSpeedMs;

            /// <summary>
            /// Launch angle in degrees.
            /// </summary>
            public float launchAngleDeg;
            /// <summary>
            /// Azimuth angle in degrees.
            /// </summary>
            public float azimuthAngleDeg;
            /// <summary>
            /// Backspin in rpm.
            /// </summary>
            public float backspinRpm;
            /// <summary>
            /// Sidespin in rpm.
            /// </summary>
            public float sidespinRpm;
            /// <summary>
            /// An ID that is a number from 0 to 255 given by caddy. Valid answer includes the same ID
            /// with wind speed and direction included.
            /// </summary>
            public int shotId;

            public override string ToString()
            {
                return $"BallData -> " +
                    $"IsPutt: {this.isPutt}, " +
                    $"BallSpeedMs: {this.ballSpeedMs}, " +
                    $"LaunchAngle: {this.launchAngleDeg}, " +
                    $"AzimuthAngle: {this.azimuthAngleDeg}, " +
                    $"Backspin: {this.backspinRpm}, " +
                    $"Sidespin: {this.sidespinRpm}, " +
                    $"ShotId: {this.shotId}";
            }
        }
        
        /// <summary>
        /// Club data of a shot consisting all essential club related variables.
        /// </summary>
        public struct ClubData
        {
            /// <summary>
            /// Club speed in m/s.
            /// </summary>
            public float clubSpeedMs;
            /// <summary>
            /// Club face angle in degrees
            /// </summary>
            public float clubFaceDeg;
            /// <summary>
            /// Club path in degrees
            /// </summary>
            public float clubPathDeg;
            /// <summary>
            /// Attack angle in degrees
            /// </summary>
            public float attackAngleDeg;
            /// <summary>
            /// Dynamic loft in degrees
            /// </summary>
            public float dynamicLofDeg;

            public override string ToString()
            {
                return $"ClubData -> " +
                    $"ClubSpeed: {this.clubSpeedMs}, " +
                    $"ClubFace: {this.clubFaceDeg}, " +
                    $"ClubPath: {this.clubPathDeg}, " +
                    $"AttackAngle: {this.attackAngleDeg}, " +
                    $"DynamicLof: {this.dynamicLofDeg}";
            }
        }
        
        /// <summary>
        /// This struct holds the shot trajectory data points.
        /// </summary>
        public struct TrajectoryData
        {
            /// <summary>
            /// Time interval between each trajectory data points.
            /// </summary>
            public double timeStep;
            /// <summary>
            /// Trajectory points in xyz format but are separated by points.
            /// </summary>
            public TrajectoryPoint[] points;
        }

        /// <summary>
        /// This struct includes x, y, z coordinates are
        /// calculated and sent in meters.
        /// </summary>
        public struct TrajectoryPoint
        {
            /// <summary>
            /// x, y, z derived from trajectory data.
            /// </summary>
            public float x;
            public float y;
            public float z;
        }

        /// <summary>
        /// This function aims to parse the message properly
        /// </summary>
        /// <param name="jsonMessage"> Message recieved from the server </param>
        /// <returns> A boolean result and a string for view that includes variables exist in the JObject </returns>
        public static (bool resultState, string info) ParseRecievingMessage(string jsonMessage)
        {
            try
            {
                // With dynamic, the member lookups below are resolved at runtime without a fixed
                // schema. A JSON null literal comes back as null here rather than throwing.
                var root = JsonConvert.DeserializeObject<dynamic>(jsonMessage);
                if (root == null)
                {
                    return (false, "Error in parsing: Root object is null");
                }

                ShotEnvironment shotEnv = new ShotEnvironment();
                // A missing SHOT_ENV object, a missing field, or a value that cannot convert
                // throws at runtime. The catch below turns that into a false result, so a
                // half-filled struct is never reported.
                shotEnv.windSpeedMs = (float)root.SHOT_ENV.WindSpeed;
                shotEnv.windDirAngleDeg = (float)root.SHOT_ENV.WindDirAngle;
                shotEnv.elevationM = (float)root.SHOT_ENV.Elevation;
                shotEnv.ballSurface = (int)root.SHOT_ENV.BallSurface;
                shotEnv.useTee = (bool)root.SHOT_ENV.UseTee;
                shotEnv.club = (int)root.SHOT_ENV.Club;
                shotEnv.rightHanded = (bool)root.SHOT_ENV.RightHand;
                shotEnv.distanceToTarget = (float)root.SHOT_ENV.DistanceToTarget;

                // Only the text form of the parsed values leaves this method.
                return (true, shotEnv.ToString());
            }
            catch (Exception e)
            {
                // Parse and conversion failures come back as false with the exception message, and
                // the caller receives no exception.
                return (false, $"JSON Parsing Error: {e.Message}");
            }
        }

        /// <summary>
        /// Authentication JSON message to connect to the server
        /// </summary>
        /// <param name="appKey"></param>
        /// <param name="sensorName"></param>
        /// <returns> Formatted authentication JSON message </returns>
        public static string CreateJSONForAuthentication(string appKey, string sensorName)
        {
            // Every outgoing message carries protocol set to CLIENT next to one payload key such
            // as AUTH, BALLDATA or STATUS.
            JObject root = new JObject
            {
                ["protocol"] = "CLIENT",
                ["AUTH"] = new JObject
                {
                    ["AppKey"] = appKey,
                    ["SensorName"] = sensorName,
                }
            };

            // Formatting.None writes the whole object on one line with no whitespace. Every
            // builder here ends the same way.
            return root.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Function that constructs a JSON string that can be send to CGI server. It requires only ball data
        /// to be instantiated but club and trajectory data can be also appended.
        /// </summary>
        /// <param name="ballData"></param>
        /// <param name="clubData"></param>
        /// <param name="trajData"></param>
        /// <returns> The fully constructed JSON string that can be send CGI server </returns>
        public static string CreateJSONForShot(BallData ballData, ClubData? clubData = null, TrajectoryData? trajData = null)
        {
            JObject root = new JObject
            {
                ["protocol"] = "CLIENT",
                ["BALLDATA"] = new JObject
                {
                    ["BallSpeedMs"] = Math.Round(ballData.ballSpeedMs, 2),
                    ["LaunchAngle"] = Math.Round(ballData.launchAngleDeg, 2),
                    ["AzimuthAngle"] = Math.Round(ballData.azimuthAngleDeg, 2),
                    ["Backspin"] = Math.Round(ballData.backspinRpm, 2),
                    ["Sidespin"] = Math.Round(ballData.sidespinRpm, 2),
                    ["Id"] = ballData.shotId
                }
            };

            if (clubData != null)
            {
                // A club field left at the struct default is sent as 0. Only float.NaN keeps a key
                // out, and if all five are NaN the message still carries an empty CLUBDATA object.
                JObject clubDataJsonObj = new JObject();
                if(!float.IsNaN(clubData.Value.clubSpeedMs))
                {
                    clubDataJsonObj.Add("ClubSpeedMs", Math.Round(clubData.Value.clubSpeedMs, 2));
                }
                if(!float.IsNaN(clubData.Value.clubFaceDeg))
                {
                    clubDataJsonObj.Add("ClubFace", Math.Round(clubData.Value.clubFaceDeg, 2));
                }
                if(!float.IsNaN(clubData.Value.clubPathDeg))
                {
                    clubDataJsonObj.Add("ClubPath", Math.Round(clubData.Value.clubPathDeg, 2));
                }
                if(!float.IsNaN(clubData.Value.attackAngleDeg))
                {
                    clubDataJsonObj.Add("AttackAngle", Math.Round(clubData.Value.attackAngleDeg, 2));
                }
                if(!float.IsNaN(clubData.Value.dynamicLofDeg))
                {
                    clubDataJsonObj.Add("DynamicLoft", Math.Round(clubData.Value.dynamicLofDeg, 2));
                }

                // CLUBDATA is added after BALLDATA, and the serialized key order follows insertion
                // order.
                root.Add("CLUBDATA", clubDataJsonObj);
            }

            if(trajData != null)
            {
                JObject trajDataJObj = new JObject
                {
                    ["TimeStep"] = trajData.Value.timeStep
                };
                JArray xyzPoints = new JArray();
                // Points are flattened in x, y, z order, so two points give the six-element array
                // [x0, y0, z0, x1, y1, z1] and the array is read back in threes. The points array
                // must not be null. An empty array yields an empty Points list.
                foreach (TrajectoryPoint trajPoint in trajData.Value.points)
                {
                    xyzPoints.Add(trajPoint.x);
                    xyzPoints.Add(trajPoint.y);
                    xyzPoints.Add(trajPoint.z);
                }

                trajDataJObj.Add("Points", xyzPoints);
                root.Add("TRAJDATA", trajDataJObj);
            }

            return root.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Function that constructs delayed club data as JSON string. Clubdata is calculated after
        /// estimation so it can be send few hundredth of milliseconds after (1-5) that is too late for
        /// the moment.
        /// </summary>
        /// <param name="clubData"></param>
        /// <returns> The fully constructed JSON string that can be send CGI server </returns>
        public static string CreateJSONForDelayedClubData(ClubData clubData)
        {
            JObject root = new JObject
            {
                ["protocol"] = "CLIENT"
            };

            JObject clubDataJsonObj = new JObject();
            if(!float.IsNaN(clubData.clubSpeedMs))
            {
                clubDataJsonObj.Add("ClubSpeedMs", Math.Round(clubData.clubSpeedMs, 2));
            }
            if(!float.IsNaN(clubData.clubFaceDeg))
            {
                clubDataJsonObj.Add("ClubFace", Math.Round(clubData.clubFaceDeg, 2));
            }
            if(!float.IsNaN(clubData.clubPathDeg))
            {
                clubDataJsonObj.Add("ClubPath", Math.Round(clubData.clubPathDeg, 2));
            }
            if(!float.IsNaN(clubData.attackAngleDeg))
            {
                clubDataJsonObj.Add("AttackAngle", Math.Round(clubData.attackAngleDeg, 2));
            }
            if(!float.IsNaN(clubData.dynamicLofDeg))
            {
                clubDataJsonObj.Add("DynamicLoft", Math.Round(clubData.dynamicLofDeg, 2));
            }

            // Delayed club data goes under its own key, DELAYED_CLUBDATA, not CLUBDATA. It follows
            // the same NaN omission and two-decimal rounding as CreateJSONForShot.
            root.Add("DELAYED_CLUBDATA", clubDataJsonObj);

            return root.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Function that constructs ball state as JSON string.
        /// </summary>
        /// <param name="ballReady"></param>
        /// <returns> The fully constructed JSON string that can be send CGI server </returns>
        public static string CreateJSONForBallState(bool ballReady)
        {
            JObject root = new JObject
            {
                ["protocol"] = "CLIENT",
                ["STATUS"] = new JObject
                {
                    ["BallState"] = ballReady ? 1 : 0
                }
            };

            return root.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Function that constructs sensor state as JSON string.
        /// </summary>
        /// <param name="sensorState"></param>
        /// <returns> The fully constructed JSON string that can be send CGI server </returns>
        public static string CreateJSONForSensorState(int sensorState)
        {
            JObject root = new JObject
            {
                ["protocol"] = "CLIENT",
                ["STATUS"] = new JObject
                {
                    ["SensorState"] = sensorState
                }
            };

            return root.ToString(Newtonsoft.Json.Formatting.None);
        }
    }

}
