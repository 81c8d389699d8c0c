/*
 * Turns the MMI, LM and OS version strings into feature switches, each true once its version
 * reaches the first version for that feature. MMI and LM come from the constructor. OS stays null
 * until SetOSVersion is called, and Reset nulls it again, so UseSpinMode reads false until an OS
 * version is set.
 */
using System;

namespace Velsalio.Models
{
    public class FirmwareVersion
    {
        // First versions with each feature.
        private const string k_ValidFlagLM = "1.5.0";
        private const string k_ClubStateMMI = "1.3.0";
        private const string k_SpinModeOS = "1.5";

        public string MMI { get; private set; }
        public string LM { get; private set; }
        public string OS { get; private set; }

        public bool UseValidFlag => IsAtLeast(LM, k_ValidFlagLM);
        public bool UseClubState => IsAtLeast(MMI, k_ClubStateMMI);
        public bool UseSpinMode => IsAtLeast(OS, k_SpinModeOS);

        public FirmwareVersion(string mmi, string lm)
        {
            MMI = mmi;
            LM = lm;
        }

        public void SetOSVersion(string os)
        {
            OS = os;
        }

        public void Reset()
        {
            OS = null;
        }

        public override string ToString()
        {
            return string.Format("FirmwareVersion:: mmi:{0}, lm:{1}, os:{2}, validFlag:{3}, clubState:{4}, spinMode:{5}",
                MMI, LM, OS, UseValidFlag, UseClubState, UseSpinMode);
        }

        /// <summary>
        /// Compares dot-separated integer parts from the left, counts a missing part as 0, and
        /// decides at the first part that differs. For example, "1.4.9" against "1.5.0" is false at
        /// the second part, and "1.5" against "1.5.0" is true. A null or empty version gives false,
        /// and a part that is not an integer makes int.Parse throw.
        /// </summary>
        private static bool IsAtLeast(string version, string first)
        {
            if (string.IsNullOrEmpty(version)) return false;

            string[] parts = version.Split('.');
            string[] firstParts = first.Split('.');

            for (int i = 0; i < Math.Max(parts.Length, firstParts.Length); i++)
            {
                int part = i < parts.Length ? int.Parse(parts[i]) : 0;
                int firstPart = i < firstParts.Length ? int.Parse(firstParts[i]) : 0;

                if (part != firstPart)
                    return part > firstPart;
            }

            return true;
        }
    }
}
