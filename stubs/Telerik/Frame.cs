// Stand-in for Telerik's RadPhoneApplicationFrame and InteractionEffectManager.
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace Telerik.Windows.Controls {
    public class RadPhoneApplicationFrame : PhoneApplicationFrame {
    }

    /// <summary>The control types the tilt effect acts on.</summary>
    public static class InteractionEffectManager {
        public static readonly IList<Type> AllowedTypes = new List<Type>();
    }
}
