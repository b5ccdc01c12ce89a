/*
 * Declares two message kinds: Play, valued 0, and Error, valued 1.
 */
namespace Fensalix.App.Framework {
   public enum AppMessageType {
        Play,
        Error
   }
}
