namespace GPU.ATI
{
    /// <summary>
    /// Plain holder of per-adapter values. The fan minimum and maximum fields mean something only
    /// when the matching bSupportsFan flag is true. sName starts empty rather than null, so it can
    /// be printed without a check.
    /// </summary>
    public class AtiAdapterStaticInfo
    {
        /// <summary>
        /// Is adapter active
        /// </summary>
        public bool bActive;

        /// <summary>
        /// Does this adapter support percent based fan control
        /// </summary>
        public bool bSupportsFanPercent;

        /// <summary>
        /// Does this adapter support rpm based fan control
        /// </summary>
        public bool bSupportsFanRPM;

        /// <summary>
        /// The index reported by ADL
        /// </summary>
        public int iExist;

        /// <summary>
        /// Maximum Fan Percentage
        /// </summary>
        public int iMaxFanPercent;

        /// <summary>
        /// Maximum Fan RPM
        /// </summary>
        public int iMaxFanRPM;

        /// <summary>
        /// Minimum Fan Percentage
        /// </summary>
        public int iMinFanPercent;

        /// <summary>
        /// Minimum Fan RPM
        /// </summary>
        public int iMinFanRPM;

        /// <summary>
        /// The index reported by ADL
        /// </summary>
        public int iPresent;

        /// <summary>
        /// The human readable product name
        /// </summary>
        public string sName = "";
    }
}
