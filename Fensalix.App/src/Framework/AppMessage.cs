/*
 * Holds one AppMessageType value, which is set at construction and can be changed later through
 * its property.
 */
namespace Fensalix.App.Framework
{
    public class AppMessage
    {
        public AppMessage(AppMessageType appMessageType)
        {
            AppMessageType = appMessageType;
        }

        public AppMessageType AppMessageType { get; set; }
    }
}
