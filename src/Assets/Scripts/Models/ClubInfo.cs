/*
 * Describes one selectable club: its ClubType, a real and a virtual selection code, a number and a
 * vertical impact offset, all set through the constructor.
 */
namespace Velsalio.Models
{
    public class ClubInfo
    {
        /// <summary>
        /// Values follow declaration order from 0, so iron4 is 0 and aiming__stick is 14.
        /// </summary>
        public enum ClubType
        {
            iron4,
            iron5,
            iron6,
            iron7,
            iron8,
            iron9,
            P_Wedge,
            A_Wedge,
            S_Wedge,
            wood3,
            wood5,
            wood7,
            driver,
            putter,
            aiming__stick
        }
        public ClubType clubType;
        public int realSel;
        public int virtualSel;
        public int num;
        public float impactVerticalOffset;
        public ClubInfo(ClubType clubType, int realSel, int virtualSel, int num, float impactVerticalOffset)
        {
            this.clubType = clubType;
            this.realSel = realSel;
            this.virtualSel = virtualSel;
            this.num = num;
            this.impactVerticalOffset = impactVerticalOffset;
        }

    }
}
