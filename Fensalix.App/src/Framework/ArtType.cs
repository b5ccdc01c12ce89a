/*
 * Declares two art kinds, Artist and Album, valued 0 and 1.
 */
namespace Fensalix.App.Framework {
    public enum ArtType{
       Artist,
       Album
    }    
}
