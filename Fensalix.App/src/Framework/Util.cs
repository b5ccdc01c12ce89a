namespace Fensalix.App.Framework {
    public static class Util {
        /// <summary>
        /// The app assembly's version, e.g. "1.0.0.0"; a change makes the next start rebuild the
        /// database.
        /// </summary>
        public static string GetVersionNumber() {
            return typeof(Util).Assembly.GetName().Version.ToString();
        }
    }
}
