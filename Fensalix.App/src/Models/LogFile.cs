/*
 * Plain data holder that pairs a log file's name with its full name.
 */
namespace Fensalix.App.Models
{
    public class LogFile
    {
        public string Name { get; set; }

        public string Fullname { get; set; }
    }
}
