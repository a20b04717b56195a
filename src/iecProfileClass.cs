using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;      // For Android Bitmap class.
using Android.Media;
using Android.Hardware;
using Java.Lang;
using Java.IO;
using Exception = System.Exception;
using Math = System.Math;
using Emgu.CV.CvEnum;

using Android.Util;

namespace DORREZO
{
    /// <summary>
    /// Per-polish inspection limits. Each table is indexed by the constants below, and
    /// selectedProfile is expected to hold one of them.
    /// </summary>
    public struct iecProfileClass
    {
        public iecLimitsStruct[] iecLimits;
        public int selectedProfile;


        //IEC_Limits enums selections
        const int PC_POLISH_SM_RL45 = 0;
        /// <summary>
        /// Indices 0 to 3 must stay below the array length of 4 set in loadIECLimits.
        /// </summary>
        const int PC_POLISH_MM = 1;
        const int APC_POLISH_SM = 2;
        const int PC_POLISH_SM_RL26 = 3;

        /// <summary>
        /// Rebuilds all four tables each time it runs; any edits made to the previous array are
        /// lost.
        /// </summary>
        public void loadIECLimits()
        {
            this.iecLimits = new iecLimitsStruct[4];
            // PC_POLISH_SM_RL45
            iecLimits[PC_POLISH_SM_RL45].coreAllowedNumberOfScratchesLessThanMaxWidth = 0;
            iecLimits[PC_POLISH_SM_RL45].coreAllowedNumberOfScratchesGreaterThanMaxWidth = 0;
            iecLimits[PC_POLISH_SM_RL45].coreMaximumScratchWidth = 0;
            iecLimits[PC_POLISH_SM_RL45].coreLowerLimitDefectSize = 0;
            iecLimits[PC_POLISH_SM_RL45].coreUpperLimitDefectSize = 0;
            iecLimits[PC_POLISH_SM_RL45].coreLowerLimitDefectCount = 0;
            iecLimits[PC_POLISH_SM_RL45].coreUpperLimitDefectCount = 0;
            iecLimits[PC_POLISH_SM_RL45].coreWithinWindowLimitDefectCount = 0;

            // 999999 works as no limit: any realistic count or size stays under it.
            iecLimits[PC_POLISH_SM_RL45].claddingAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[PC_POLISH_SM_RL45].claddingAllowedNumberOfScratchesGreaterThanMaxWidth = 0;
            iecLimits[PC_POLISH_SM_RL45].claddingMaximumScratchWidth = 3;
            iecLimits[PC_POLISH_SM_RL45].claddingLowerLimitDefectSize = 2;
            iecLimits[PC_POLISH_SM_RL45].claddingUpperLimitDefectSize = 5;
            // A lower-limit count of 999999 with an upper-limit count of 0 allows any number of
            // small defects and none of the large ones.
            iecLimits[PC_POLISH_SM_RL45].claddingLowerLimitDefectCount = 999999;
            iecLimits[PC_POLISH_SM_RL45].claddingUpperLimitDefectCount = 0;
            // Cladding allows 5 defects between the lower and upper size limits, 2 and 5.
            iecLimits[PC_POLISH_SM_RL45].claddingWithinWindowLimitDefectCount = 5;

            // Every adhesive field is 999999, so the adhesive zone places no limit in this
            // profile.
            iecLimits[PC_POLISH_SM_RL45].adhesiveAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[PC_POLISH_SM_RL45].adhesiveAllowedNumberOfScratchesGreaterThanMaxWidth = 999999;
            iecLimits[PC_POLISH_SM_RL45].adhesiveMaximumScratchWidth = 999999;
            iecLimits[PC_POLISH_SM_RL45].adhesiveLowerLimitDefectSize = 999999;
            iecLimits[PC_POLISH_SM_RL45].adhesiveUpperLimitDefectSize = 999999;
            iecLimits[PC_POLISH_SM_RL45].adhesiveLowerLimitDefectCount = 999999;
            iecLimits[PC_POLISH_SM_RL45].adhesiveUpperLimitDefectCount = 999999;
            iecLimits[PC_POLISH_SM_RL45].adhesiveWithinWindowLimitDefectCount = 999999;

            iecLimits[PC_POLISH_SM_RL45].contactAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[PC_POLISH_SM_RL45].contactAllowedNumberOfScratchesGreaterThanMaxWidth = 999999;
            iecLimits[PC_POLISH_SM_RL45].contactMaximumScratchWidth = 999999;
            iecLimits[PC_POLISH_SM_RL45].contactLowerLimitDefectSize = 0;
            // Contact zone: defects of size 10 or more are counted, and an upper count of 0
            // rejects any of them.
            iecLimits[PC_POLISH_SM_RL45].contactUpperLimitDefectSize = 10;
            iecLimits[PC_POLISH_SM_RL45].contactLowerLimitDefectCount = 0;
            iecLimits[PC_POLISH_SM_RL45].contactUpperLimitDefectCount = 0;
            iecLimits[PC_POLISH_SM_RL45].contactWithinWindowLimitDefectCount = 0;

            // APC_POLISH_SM
            iecLimits[APC_POLISH_SM].coreAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[APC_POLISH_SM].coreAllowedNumberOfScratchesGreaterThanMaxWidth = 0;
            iecLimits[APC_POLISH_SM].coreMaximumScratchWidth = 4;
            iecLimits[APC_POLISH_SM].coreLowerLimitDefectSize = 0;
            iecLimits[APC_POLISH_SM].coreUpperLimitDefectSize = 0;
            iecLimits[APC_POLISH_SM].coreLowerLimitDefectCount = 0;
            iecLimits[APC_POLISH_SM].coreUpperLimitDefectCount = 0;
            iecLimits[APC_POLISH_SM].coreWithinWindowLimitDefectCount = 0;

            iecLimits[APC_POLISH_SM].claddingAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[APC_POLISH_SM].claddingAllowedNumberOfScratchesGreaterThanMaxWidth = 999999;
            iecLimits[APC_POLISH_SM].claddingMaximumScratchWidth = 999999;
            iecLimits[APC_POLISH_SM].claddingLowerLimitDefectSize = 2;
            iecLimits[APC_POLISH_SM].claddingUpperLimitDefectSize = 5;
            iecLimits[APC_POLISH_SM].claddingLowerLimitDefectCount = 999999;
            iecLimits[APC_POLISH_SM].claddingUpperLimitDefectCount = 0;
            iecLimits[APC_POLISH_SM].claddingWithinWindowLimitDefectCount = 5;

            iecLimits[APC_POLISH_SM].adhesiveAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[APC_POLISH_SM].adhesiveAllowedNumberOfScratchesGreaterThanMaxWidth = 999999;
            iecLimits[APC_POLISH_SM].adhesiveMaximumScratchWidth = 999999;
            iecLimits[APC_POLISH_SM].adhesiveUpperLimitDefectSize = 999999;
            iecLimits[APC_POLISH_SM].adhesiveLowerLimitDefectSize = 0;
            iecLimits[APC_POLISH_SM].adhesiveLowerLimitDefectCount = 999999;
            iecLimits[APC_POLISH_SM].adhesiveUpperLimitDefectCount = 999999;
            iecLimits[APC_POLISH_SM].adhesiveWithinWindowLimitDefectCount = 999999;

            iecLimits[APC_POLISH_SM].contactAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[APC_POLISH_SM].contactAllowedNumberOfScratchesGreaterThanMaxWidth = 999999;
            iecLimits[APC_POLISH_SM].contactMaximumScratchWidth = 999999;
            iecLimits[APC_POLISH_SM].contactLowerLimitDefectSize = 0;
            iecLimits[APC_POLISH_SM].contactUpperLimitDefectSize = 10;
            iecLimits[APC_POLISH_SM].contactLowerLimitDefectCount = 0;
            iecLimits[APC_POLISH_SM].contactUpperLimitDefectCount = 0;
            iecLimits[APC_POLISH_SM].contactWithinWindowLimitDefectCount = 0;

            // PC_POLISH_SM_RL26
            iecLimits[PC_POLISH_SM_RL26].coreAllowedNumberOfScratchesLessThanMaxWidth = 2;
            iecLimits[PC_POLISH_SM_RL26].coreAllowedNumberOfScratchesGreaterThanMaxWidth = 0;
            iecLimits[PC_POLISH_SM_RL26].coreMaximumScratchWidth = 3;
            iecLimits[PC_POLISH_SM_RL26].coreLowerLimitDefectSize = 0;
            iecLimits[PC_POLISH_SM_RL26].coreUpperLimitDefectSize = 3;
            iecLimits[PC_POLISH_SM_RL26].coreLowerLimitDefectCount = 2;
            iecLimits[PC_POLISH_SM_RL26].coreUpperLimitDefectCount = 0;
            iecLimits[PC_POLISH_SM_RL26].coreWithinWindowLimitDefectCount = 0;

            iecLimits[PC_POLISH_SM_RL26].claddingAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            // The only profile that allows wider cladding scratches, up to 3 of them.
            iecLimits[PC_POLISH_SM_RL26].claddingAllowedNumberOfScratchesGreaterThanMaxWidth = 3;
            iecLimits[PC_POLISH_SM_RL26].claddingMaximumScratchWidth = 3;
            iecLimits[PC_POLISH_SM_RL26].claddingLowerLimitDefectSize = 2;
            iecLimits[PC_POLISH_SM_RL26].claddingUpperLimitDefectSize = 5;
            iecLimits[PC_POLISH_SM_RL26].claddingLowerLimitDefectCount = 999999;
            iecLimits[PC_POLISH_SM_RL26].claddingUpperLimitDefectCount = 0;
            iecLimits[PC_POLISH_SM_RL26].claddingWithinWindowLimitDefectCount = 5;

            iecLimits[PC_POLISH_SM_RL26].adhesiveAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[PC_POLISH_SM_RL26].adhesiveAllowedNumberOfScratchesGreaterThanMaxWidth = 999999;
            iecLimits[PC_POLISH_SM_RL26].adhesiveMaximumScratchWidth = 999999;
            iecLimits[PC_POLISH_SM_RL26].adhesiveLowerLimitDefectSize = 0;
            iecLimits[PC_POLISH_SM_RL26].adhesiveUpperLimitDefectSize = 999999;
            iecLimits[PC_POLISH_SM_RL26].adhesiveLowerLimitDefectCount = 999999;
            iecLimits[PC_POLISH_SM_RL26].adhesiveUpperLimitDefectCount = 999999;
            iecLimits[PC_POLISH_SM_RL26].adhesiveWithinWindowLimitDefectCount = 999999;

            iecLimits[PC_POLISH_SM_RL26].contactAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[PC_POLISH_SM_RL26].contactAllowedNumberOfScratchesGreaterThanMaxWidth = 999999;
            iecLimits[PC_POLISH_SM_RL26].contactMaximumScratchWidth = 999999;
            iecLimits[PC_POLISH_SM_RL26].contactLowerLimitDefectSize = 0;
            iecLimits[PC_POLISH_SM_RL26].contactUpperLimitDefectSize = 10;
            iecLimits[PC_POLISH_SM_RL26].contactLowerLimitDefectCount = 0;
            iecLimits[PC_POLISH_SM_RL26].contactUpperLimitDefectCount = 0;
            iecLimits[PC_POLISH_SM_RL26].contactWithinWindowLimitDefectCount = 0;

            // PC Polish Multimode
            iecLimits[PC_POLISH_MM].coreAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[PC_POLISH_MM].coreAllowedNumberOfScratchesGreaterThanMaxWidth = 0;
            iecLimits[PC_POLISH_MM].coreMaximumScratchWidth = 5;
            iecLimits[PC_POLISH_MM].coreLowerLimitDefectSize = 0;
            iecLimits[PC_POLISH_MM].coreUpperLimitDefectSize = 5;
            iecLimits[PC_POLISH_MM].coreLowerLimitDefectCount = 0;
            iecLimits[PC_POLISH_MM].coreUpperLimitDefectCount = 4;
            iecLimits[PC_POLISH_MM].coreWithinWindowLimitDefectCount = 0;

            iecLimits[PC_POLISH_MM].claddingAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[PC_POLISH_MM].claddingAllowedNumberOfScratchesGreaterThanMaxWidth = 0;
            iecLimits[PC_POLISH_MM].claddingMaximumScratchWidth = 5;
            iecLimits[PC_POLISH_MM].claddingLowerLimitDefectSize = 2;
            iecLimits[PC_POLISH_MM].claddingUpperLimitDefectSize = 5;
            iecLimits[PC_POLISH_MM].claddingLowerLimitDefectCount = 999999;
            iecLimits[PC_POLISH_MM].claddingUpperLimitDefectCount = 0;
            iecLimits[PC_POLISH_MM].claddingWithinWindowLimitDefectCount = 5;

            iecLimits[PC_POLISH_MM].adhesiveAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[PC_POLISH_MM].adhesiveAllowedNumberOfScratchesGreaterThanMaxWidth = 999999;
            iecLimits[PC_POLISH_MM].adhesiveMaximumScratchWidth = 999999;
            iecLimits[PC_POLISH_MM].adhesiveLowerLimitDefectSize = 0;
            iecLimits[PC_POLISH_MM].adhesiveUpperLimitDefectSize = 999999;
            iecLimits[PC_POLISH_MM].adhesiveLowerLimitDefectCount = 999999;
            iecLimits[PC_POLISH_MM].adhesiveUpperLimitDefectCount = 999999;
            iecLimits[PC_POLISH_MM].adhesiveWithinWindowLimitDefectCount = 999999;

            iecLimits[PC_POLISH_MM].contactAllowedNumberOfScratchesLessThanMaxWidth = 999999;
            iecLimits[PC_POLISH_MM].contactAllowedNumberOfScratchesGreaterThanMaxWidth = 999999;
            iecLimits[PC_POLISH_MM].contactMaximumScratchWidth = 999999;
            iecLimits[PC_POLISH_MM].contactLowerLimitDefectSize = 0;
            iecLimits[PC_POLISH_MM].contactUpperLimitDefectSize = 10;
            iecLimits[PC_POLISH_MM].contactLowerLimitDefectCount = 0;
            iecLimits[PC_POLISH_MM].contactUpperLimitDefectCount = 0;
            iecLimits[PC_POLISH_MM].contactWithinWindowLimitDefectCount = 0;
        }
    }
}
