/*
 * Exposes the global proxy section of a mutable help desk configuration to a page view. Most
 * properties read and write GlobalProxyConfiguration directly and raise change notifications so
 * bound controls refresh. The bypass list is the exception: it is kept as a semicolon-joined
 * string in a field, and each edit is split back into an array on the configuration. Turning
 * ProxyEnabled or AuthEnabled on or off re-notifies the fields whose RequiredIf rules depend on
 * those switches, so their validation runs again.
 */
using System.Collections.Generic;
using System.Linq;

using Prism.Events;

using Dratavo.DorriRo.Utility.Admin.Framework.Attributes;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Properties;

namespace Dratavo.DorriRo.Utility.Admin.Framework.ViewModels
{
    /// <summary>
    ///   View model for Global Proxy Settings.
    /// </summary>
    [ExportViewModel]
    public class GlobalProxyViewModel : PageViewModel
    {
        /// <summary>
        /// Edits are written to this configuration object as they happen; nothing here buffers them
        /// or needs a separate save step.
        /// </summary>
        private IMutableHelpDeskConfig _mutableConfig;
        /// <summary>
        /// Text form of the bypass list. It is set only in the constructor and in the
        /// DomainExceptions setter, so a BypassList changed directly on the configuration
        /// afterwards does not show up here.
        /// </summary>
        private string _domainExceptions;

        public GlobalProxyViewModel(
            IEventAggregator eventAggregator,
            IMutableHelpDeskConfig mutableConfig)
            : base(eventAggregator)
        {
            _mutableConfig = mutableConfig;
            // Example: a bypass list holding "a.local" and "b.local" becomes "a.local;b.local",
            // and a null list becomes an empty string.
            _domainExceptions = DomainExceptionsToString(_mutableConfig.GlobalProxyConfiguration.BypassList);
        }

        /// <summary>
        ///   Gets or sets a value indicating whether Global Proxy is enabled.
        /// </summary>
        public bool ProxyEnabled
        {
            get => _mutableConfig.GlobalProxyConfiguration.IsEnabled;

            set
            {
                // Without this equality check, rebinding the same value would raise seven change
                // events for nothing.
                if (_mutableConfig.GlobalProxyConfiguration.IsEnabled != value)
                {
                    _mutableConfig.GlobalProxyConfiguration.IsEnabled = value;
                    // The server, port and credential fields carry rules that only apply while the
                    // proxy is enabled, so each one is notified to revalidate.
                    NotifyPropertyChanged(nameof(ProxyEnabled));
                    NotifyPropertyChanged(nameof(ProxyServer));
                    NotifyPropertyChanged(nameof(ProxyPort));
                    NotifyPropertyChanged(nameof(DomainExceptions));
                    NotifyPropertyChanged(nameof(AuthEnabled));
                    NotifyPropertyChanged(nameof(UserName));
                    NotifyPropertyChanged(nameof(Password));
                }
            }
        }

        /// <summary>
        ///   Gets or sets the Global Proxy Server.
        /// </summary>
        [RequiredIf(
            PropertyName = nameof(ProxyEnabled),
            DesiredPropertyValue = true,
            ErrorMessageResourceType = typeof(Resources),
            ErrorMessageResourceName = nameof(Resources.DatabaseRequiredFieldError),
            AllowEmptyStrings = false)]
        public string ProxyServer
        {
            get => _mutableConfig.GlobalProxyConfiguration.ProxyAddress;

            set
            {
                if (_mutableConfig.GlobalProxyConfiguration.ProxyAddress != value)
                {
                    _mutableConfig.GlobalProxyConfiguration.ProxyAddress = value;
                    NotifyPropertyChanged(nameof(ProxyServer));
                }
            }
        }

        /// <summary>
        ///   Gets or sets the Global Proxy Port.
        /// </summary>
        [RequiredIf(
            PropertyName = nameof(ProxyEnabled),
            DesiredPropertyValue = true,
            ErrorMessageResourceType = typeof(Resources),
            ErrorMessageResourceName = nameof(Resources.Invalid_Port_Message),
            AllowEmptyStrings = false)]
        [RangeIf(
            nameof(ProxyEnabled),
            true,
            1,
            65535,
            ErrorMessageResourceName = nameof(Resources.Invalid_Port_Message),
            ErrorMessageResourceType = typeof(Resources))]
        public string ProxyPort
        {
            // The int port is shown as text so that RequiredIf and RangeIf can check the raw
            // entry.
            get => _mutableConfig.GlobalProxyConfiguration.Port.ToString();

            set
            {
                // Text that does not parse, including an empty string, is dropped silently: typing
                // "80a" keeps the old port and raises no event. The 1 to 65535 range comes only
                // from RangeIf, so a parsed 0 or 70000 is still stored.
                if (int.TryParse(value, out int valueAsInt))
                {
                    if (_mutableConfig.GlobalProxyConfiguration.Port != valueAsInt)
                    {
                        _mutableConfig.GlobalProxyConfiguration.Port = valueAsInt;
                        NotifyPropertyChanged(nameof(ProxyPort));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Domain Exceptions.
        /// </summary>
        public string DomainExceptions
        {
            get => _domainExceptions;

            set
            {
                if (_domainExceptions != value)
                {
                    _domainExceptions = value;
                    // The whole array is rebuilt on every edit. Example: "a;;b" gives three
                    // entries, one of them empty, because Split keeps empty pieces and nothing is
                    // trimmed.
                    _mutableConfig.GlobalProxyConfiguration.BypassList = StringToDomainExceptions(_domainExceptions).ToArray();

                    NotifyPropertyChanged(nameof(DomainExceptions));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether connection authentication is enabled.
        /// </summary>
        public bool AuthEnabled
        {
            get => _mutableConfig.GlobalProxyConfiguration.IsAuthenticationRequired;

            set
            {
                // Unlike the other setters, this one has no equality check, so it writes and
                // notifies even when the value has not changed.
                _mutableConfig.GlobalProxyConfiguration.IsAuthenticationRequired = value;

                NotifyPropertyChanged(nameof(AuthEnabled));
                // UserName and Password are required based on AuthParamsEnabled, which reads this
                // flag, so they are notified to revalidate.
                NotifyPropertyChanged(nameof(UserName));
                NotifyPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        ///   Gets or sets the user name.
        /// </summary>
        [RequiredIf(
            PropertyName = nameof(AuthParamsEnabled),
            DesiredPropertyValue = true,
            ErrorMessageResourceType = typeof(Resources),
            ErrorMessageResourceName = nameof(Resources.DatabaseRequiredFieldError),
            AllowEmptyStrings = false)]
        public string UserName
        {
            get => _mutableConfig.GlobalProxyConfiguration.UserName;

            set
            {
                if (_mutableConfig.GlobalProxyConfiguration.UserName != value)
                {
                    _mutableConfig.GlobalProxyConfiguration.UserName = value;
                    NotifyPropertyChanged(nameof(UserName));
                }
            }
        }

        /// <summary>
        ///   Gets or sets the password.
        /// </summary>
        [RequiredIf(
            PropertyName = nameof(AuthParamsEnabled),
            DesiredPropertyValue = true,
            ErrorMessageResourceType = typeof(Resources),
            ErrorMessageResourceName = nameof(Resources.DatabaseRequiredFieldError),
            AllowEmptyStrings = false)]
        public string Password
        {
            get => _mutableConfig.GlobalProxyConfiguration.Password;

            set
            {
                if (_mutableConfig.GlobalProxyConfiguration.Password != value)
                {
                    _mutableConfig.GlobalProxyConfiguration.Password = value;
                    NotifyPropertyChanged(nameof(Password));
                }
            }
        }

        /// <summary>
        ///   Gets a value indicating whether Authentication Parameters are Enabled.
        /// </summary>
        public bool AuthParamsEnabled =>
            _mutableConfig.GlobalProxyConfiguration.IsEnabled
            && _mutableConfig.GlobalProxyConfiguration.IsAuthenticationRequired;

        private static string DomainExceptionsToString(IEnumerable<string> domainExceptions)
        {
            // A null list gives an empty string, so the field never holds null.
            return domainExceptions != null
                ? string.Join(';', domainExceptions)
                : string.Empty;
        }

        private static List<string> StringToDomainExceptions(string domainExceptions)
        {
            // Null, empty or whitespace-only text clears the bypass list to an empty array instead
            // of storing one blank entry.
            if (string.IsNullOrWhiteSpace(domainExceptions))
            {
                return new List<string>();
            }

            return domainExceptions.Split(';').ToList();
        }
    }
}
