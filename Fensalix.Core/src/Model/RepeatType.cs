namespace Fensalix.Core.Model
{
    /// <summary>
    /// Values of AppSettings.RepeatFlag as the now playing page's repeat button cycles them
    /// (1 repeats all).
    /// </summary>
    public static class RepeatType
    {
        public const int NoRepeat = 0;
        public const int RepeatingOneSong = 2;
    }
}
