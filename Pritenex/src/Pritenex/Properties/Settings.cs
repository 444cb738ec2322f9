using System;
using System.Configuration;

namespace Pritenex.Properties
{
    /// <summary>
    /// Application settings of the Lax client. User-scoped values are kept in the user's
    /// configuration file when Save is called.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings _default = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Install id of this device; an empty Guid until one is made.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public Guid LaxClientInstallId
        {
            get { return (Guid)this["LaxClientInstallId"]; }
            set { this["LaxClientInstallId"] = value; }
        }
    }
}
