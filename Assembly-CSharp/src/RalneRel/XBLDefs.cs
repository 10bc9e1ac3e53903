/*
 * Holds integer identifiers as compile-time constants: one for a stats view and twelve for
 * achievements, numbered 1 to 12 in sequence.
 */
using System;

namespace RalneRel
{
    public class XBLDefs
    {
        /// <summary>
        /// Value 1 is also used by ACHIEVEMENT_BUDDING_BUILDER, so an id alone does not tell which
        /// group it belongs to.
        /// </summary>
        public const Int32 STATS_VIEW_TOTAL_SCORE = 1;

        /// <summary>
        /// Because these are const, their values are copied into calling code at compile time, so
        /// renumbering requires rebuilding every user.
        /// </summary>
        public const Int32 ACHIEVEMENT_BUDDING_BUILDER = 1;
        public const Int32 ACHIEVEMENT_ACCREDITED_ARCHITECT = 2;
        public const Int32 ACHIEVEMENT_CERTIFIED_CONTRACTOR = 3;
        public const Int32 ACHIEVEMENT_SPEEDY_ENGINEERING = 4;
        public const Int32 ACHIEVEMENT_GARGLING = 5;
        public const Int32 ACHIEVEMENT_BY_THE_BOOK = 6;
        public const Int32 ACHIEVEMENT_JOIN_THE_CIRCUS = 7;
        public const Int32 ACHIEVEMENT_HOLEY_CATHEDRAL = 8;
        public const Int32 ACHIEVEMENT_LIGHT_MY_FIRE = 9;
        public const Int32 ACHIEVEMENT_A_HELPING_HAND = 10;
        public const Int32 ACHIEVEMENT_POSITIVE_REINFORCEMENT = 11;
        public const Int32 ACHIEVEMENT_SHODDY_FOUNDATION = 12;
    }
}
