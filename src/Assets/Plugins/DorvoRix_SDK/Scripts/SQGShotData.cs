/*
 * Bundles GSPro ball data with club data into a message whose Command is SendShot. ClubData holds
 * club speed, attack angle, club path and dynamic loft as settable floats.
 */
using BallData = GSPro.BallData;

namespace Velsalio
{
    public class ClubData
    {
        public ClubData(float clubSpeed, float attackAngle, float clubPath, float dynamicLoft)
        {
            ClubSpeed = clubSpeed;
            AttackAngle = attackAngle;
            ClubPath = clubPath;
            DynamicLoft = dynamicLoft;
        }
        public float ClubSpeed { get; set; }
        public float AttackAngle { get; set; }
        public float ClubPath { get; set; }
        public float DynamicLoft { get; set; }
    }

    public class SQGShotData : SQGMessage
    {
        /// <summary>
        /// Both references are stored as given, with no null checks.
        /// </summary>
        public SQGShotData(BallData ballData, ClubData clubData)
        {
            Command = "SendShot";
            this.BallData = ballData;
            this.ClubData = clubData;
        }
        public BallData BallData { get; set; }
        public ClubData ClubData { get; set; }
    }
}
