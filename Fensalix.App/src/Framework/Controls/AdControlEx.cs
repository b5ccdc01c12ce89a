/*
 * Extends the advertising AdControl with two string dependency properties. Each property's change
 * callback copies the new value into the base control's ApplicationId or AdUnitId. Because they
 * are dependency properties, values set from XAML bindings or styles still reach the base control,
 * since the callbacks run even when the CLR setters are bypassed. The constructor fixes an 480 by
 * 80 size and turns on auto-collapse and auto-refresh.
 */
namespace Fensalix.App.Framework.Controls
{
    using System;
    using System.Windows;

    using Microsoft.Advertising.Mobile.UI;

    public class AdControlEx : AdControl
    {
        #region Constants and Fields

        /// <summary>
        /// The default is an empty string, so the callback runs only once a different value is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty MyApplicationIdProperty = DependencyProperty.Register(
            MyApplicationIdPropertyName,
            typeof(string),
            typeof(AdControlEx),
            new PropertyMetadata(string.Empty, OnMyApplicationIdPropertyChanged));

        public static readonly DependencyProperty MyAdUnitIdProperty = DependencyProperty.Register(
            MyAdUnitIdPropertyName,
            typeof(string),
            typeof(AdControlEx),
            new PropertyMetadata(string.Empty, OnMyAdUnitIdPropertyChanged));

        public const string MyApplicationIdPropertyName = "MyApplicationId";
        public const string MyAdUnitIdPropertyName = "MyAdUnitId";

        #endregion

        #region Constructors and Destructors

        public AdControlEx()
        {
            Width = 480;
            Height = 80;

            IsAutoCollapseEnabled = true;
            IsAutoRefreshEnabled = true;
        }

        #endregion

        #region Public Properties

        public string MyApplicationId
        {
            get
            {
                return (string)GetValue(MyApplicationIdProperty);
            }

            set
            {
                SetValue(MyApplicationIdProperty, value);
            }
        }

        public string MyAdUnitId
        {
            get
            {
                return (string)GetValue(MyAdUnitIdProperty);
            }

            set
            {
                SetValue(MyAdUnitIdProperty, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The cast holds because the callback is registered only for AdControlEx instances. If the
        /// new value is not a string, as gives null instead of throwing.
        /// </summary>
        private static void OnMyApplicationIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AdControl)d).ApplicationId = e.NewValue as string;
        }
        
        private static void OnMyAdUnitIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AdControl)d).AdUnitId = e.NewValue as string;
        }

        #endregion
    }
}
