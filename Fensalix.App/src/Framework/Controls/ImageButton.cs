/*
 * Extends Button with an Image dependency property that holds an ImageSource, so styles, templates
 * and bindings can set the picture the button shows.
 */
namespace Fensalix.App.Framework.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// A button that shows an image instead of text.
    /// </summary>
    public class ImageButton : Button
    {
        /// <summary>
        /// Registered with null metadata, so Image starts as null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(
            "Image", typeof(ImageSource), typeof(ImageButton), null);

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
