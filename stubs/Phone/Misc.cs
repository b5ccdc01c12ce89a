// Stand-in for the Windows Phone SDK's Microsoft.Phone.Marketplace.LicenseInformation,
// Microsoft.Phone.Net.NetworkInformation, Microsoft.Phone.Tasks.EmailComposeTask,
// Microsoft.Phone.Data.Linq.Mapping.IndexAttribute and the ad SDK's AdControl.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

[assembly: InternalsVisibleTo("Fensalix.App.Tests")]
[assembly: InternalsVisibleTo("Fensalix.Tests")]

namespace Microsoft.Phone.Marketplace
{
    public sealed partial class LicenseInformation
    {
        /// <summary>The app is unpaid; only a test may change this.</summary>
        internal static bool Trial = true;

        public bool IsTrial()
        {
            return Trial;
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None, Ethernet, Wireless80211, MobileBroadbandGsm, MobileBroadbandCdma }

    /// <summary>The phone is on Wi-Fi.</summary>
    public partial class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get { return NetworkInterfaceType.Wireless80211; }
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>Opens a mail to send; here the shown mails are kept in Shown.</summary>
    public sealed partial class EmailComposeTask
    {
        public static readonly List<EmailComposeTask> Shown = new List<EmailComposeTask>();

        public string To { get; set; }
        public string Cc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Show()
        {
            lock (Shown) Shown.Add(this);
        }
    }
}

namespace Microsoft.Phone.Data.Linq.Mapping
{
    /// <summary>An index the phone's LINQ to SQL creates with the table.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class IndexAttribute : Attribute
    {
        public string Name { get; set; }
        public string Columns { get; set; }
        public bool IsUnique { get; set; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    /// <summary>An ad banner; no ads are fetched.</summary>
    public partial class AdControl : Control
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public bool IsAutoCollapseEnabled { get; set; }
        public bool IsAutoRefreshEnabled { get; set; }
    }
}
