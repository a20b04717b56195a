namespace DORREZO
{
    /// <summary>
    /// One polish profile's inspection limits, per zone (core, cladding, adhesive, contact), as
    /// iecProfileClass.loadIECLimits fills them; 999999 stands for no limit.
    /// </summary>
    public struct iecLimitsStruct
    {
        public int coreAllowedNumberOfScratchesLessThanMaxWidth;
        public int coreAllowedNumberOfScratchesGreaterThanMaxWidth;
        public int coreMaximumScratchWidth;
        public int coreLowerLimitDefectSize;
        public int coreUpperLimitDefectSize;
        public int coreLowerLimitDefectCount;
        public int coreUpperLimitDefectCount;
        public int coreWithinWindowLimitDefectCount;

        public int claddingAllowedNumberOfScratchesLessThanMaxWidth;
        public int claddingAllowedNumberOfScratchesGreaterThanMaxWidth;
        public int claddingMaximumScratchWidth;
        public int claddingLowerLimitDefectSize;
        public int claddingUpperLimitDefectSize;
        public int claddingLowerLimitDefectCount;
        public int claddingUpperLimitDefectCount;
        public int claddingWithinWindowLimitDefectCount;

        public int adhesiveAllowedNumberOfScratchesLessThanMaxWidth;
        public int adhesiveAllowedNumberOfScratchesGreaterThanMaxWidth;
        public int adhesiveMaximumScratchWidth;
        public int adhesiveLowerLimitDefectSize;
        public int adhesiveUpperLimitDefectSize;
        public int adhesiveLowerLimitDefectCount;
        public int adhesiveUpperLimitDefectCount;
        public int adhesiveWithinWindowLimitDefectCount;

        public int contactAllowedNumberOfScratchesLessThanMaxWidth;
        public int contactAllowedNumberOfScratchesGreaterThanMaxWidth;
        public int contactMaximumScratchWidth;
        public int contactLowerLimitDefectSize;
        public int contactUpperLimitDefectSize;
        public int contactLowerLimitDefectCount;
        public int contactUpperLimitDefectCount;
        public int contactWithinWindowLimitDefectCount;
    }
}
