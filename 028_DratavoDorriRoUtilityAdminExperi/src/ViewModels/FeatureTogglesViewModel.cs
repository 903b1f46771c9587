/*
 * Exposes each feature toggle in the mutable config as a bindable item. Items keep only the toggle
 * id and look the toggle up in the config on every read and write, so they act on the config's
 * current element. Setting IsEnabled writes straight into the config and raises FeatureToggles on
 * the owning view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

namespace Dratavo.DorriRo.Utility.Admin.Experimental.ViewModels
{
    [ExportViewModel]
    public class FeatureTogglesViewModel : HelpDeskPageViewModel
    {
        public FeatureTogglesViewModel(IEventAggregator eventAggregator, IMutableHelpDeskConfig mutableConfig)
            : base(eventAggregator, mutableConfig)
        {
            if (mutableConfig is null)
            {
                throw new ArgumentNullException(nameof(mutableConfig));
            }

            // The item list is built once here; toggles added to the config later get no item.
            this.FeatureToggles = new List<FeatureToggleItem>();
            foreach (var toggle in mutableConfig.FeatureToggles.Toggles)
            {
                this.FeatureToggles.Add(new FeatureToggleItem(toggle, this, mutableConfig));
            }
        }

        public List<FeatureToggleItem> FeatureToggles { get; private set; }

        private bool featureTogglesChanged = false;
        /// <summary>
        /// Raises a notification on every set, even when the value is unchanged.
        /// </summary>
        public bool TogglesChanged
        {
            get => this.featureTogglesChanged;
            set
            {
                this.featureTogglesChanged = value;
                this.NotifyPropertyChanged("TogglesChanged");
            }
        }

        public class FeatureToggleItem
        {
            private readonly string id;
            private FeatureTogglesViewModel viewModel;
            private IMutableHelpDeskConfig config;

            public FeatureToggleItem(FeatureToggleConfigElement element, FeatureTogglesViewModel vm, IMutableHelpDeskConfig config)
            {
                this.id = element.Id;
                this.viewModel = vm;
                this.config = config;
            }

            public string Id => this.id;

            /// <summary>
            /// Looked up by id on each access; if the id is no longer present, IsEnabled reads
            /// false and writes are ignored.
            /// </summary>
            private FeatureToggleConfigElement? FeatureToggle => this.config.FeatureToggles.Toggles.FirstOrDefault(a => a.Id == this.id);

            public bool IsEnabled
            {
                get
                {
                    var ft = this.FeatureToggle;
                    return ft != null && ft.IsEnabled;
                }
                set
                {
                    var ft = this.FeatureToggle;
                    if (ft != null)
                    {
                        ft.IsEnabled = value;
                        // The items do not raise notifications themselves, so the change is
                        // announced through the owning view model's FeatureToggles property.
                        this.viewModel.NotifyPropertyChanged("FeatureToggles");
                    }
                }
            }
        }
    }
}
