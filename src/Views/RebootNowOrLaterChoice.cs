namespace SelraNia.Views
{
    /// <summary>
    /// Indicates whether user chose to reboot now, later or not at all
    /// </summary>
    public enum RebootNowOrLaterChoice
    {
        /// <summary>
        /// Cancel is the first member and therefore the default value.
        /// </summary>
        Cancel,
        RebootNow,
        RebootLater
    }
}
