/*
 * Drives the OK, Apply, Close and Help buttons of the bottom panel for whichever page module the
 * navigation service reports as current. OK and Apply are enabled together, only when that module
 * is dirty and its last reported validation result is not false. That state is recomputed on every
 * validation event, input-change event and module activation. Committing saves the current module;
 * on success both buttons are disabled, then OK closes the main window while Apply publishes
 * ModelReloadedEvent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;

using log4net;

using Prism.Commands;
using Prism.Events;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Utility.Admin.Application.Properties;
using Dratavo.DorriRo.Utility.Admin.Framework;
using Dratavo.DorriRo.Utility.Admin.Framework.Events;
using Dratavo.DorriRo.Utility.Admin.Framework.Services;
using Dratavo.DorriRo.Utility.Admin.Framework.ViewModels;

namespace Dratavo.DorriRo.Utility.Admin.Application.ViewModels
{
    using PagesModuleValidationDictionary = Dictionary<PagesModule, bool>;

    /// <summary>
    /// ViewModel related to MainView.xaml
    /// </summary>
    [ExportViewModelAttribute]
    public class BottomPanelViewModel : BaseViewModel
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BottomPanelViewModel));

        private bool isOkClicked;

        private bool isApplyEnabled;

        private bool isOkEnabled;

        /// <summary>
        /// Last validation result per module; a module with no entry counts as valid. Entries are
        /// kept after navigating away, so returning to a module reuses its last result.
        /// </summary>
        private PagesModuleValidationDictionary pageValidationList = new PagesModuleValidationDictionary();

        /// <summary>
        /// Initializes a new instance of the <see cref="BottomPanelViewModel"/> class.
        /// </summary>
        /// <param name="eventAggregator">Event aggregator.</param>
        /// <param name="navigationService">Navigation dervice.</param>
        public BottomPanelViewModel(IEventAggregator eventAggregator, INavigationService navigationService)
        {
            this.EventAggregator = eventAggregator;
            this.NavigationService = navigationService;
            this.HelpCommand = new DelegateCommand(this.OnHelp);
            this.ApplyCommand = new DelegateCommand(this.OnApply);
            this.CloseCommand = new DelegateCommand(this.OnClose);
            this.SaveCommand = new DelegateCommand(this.OnOk);
            eventAggregator.GetEvent<ValidationParameterEvent>().Subscribe(this.OnValidationParameter);
            eventAggregator.GetEvent<InputChangeEvent>().Subscribe(this.OnInputChange);
            navigationService.PageModuleActivated += this.OnPageModuleActivated;
            int? copyrightYear = Assembly.GetExecutingAssembly().GetCopyrightYear();
            this.Copyright = string.Format(
                CultureInfo.CurrentUICulture, 
                Application.Properties.Resources.Copyright, 
                copyrightYear ?? 2018);
        }

        /// <summary>
        /// Gets or sets a value indicating whether is apply enabled.
        /// </summary>
        public bool IsApplyEnabled
        {
            get
            {
                return this.isApplyEnabled;
            }
            
            set
            {
                if (this.isApplyEnabled != value)
                {
                    this.isApplyEnabled = value;
                    this.NotifyPropertyChanged("IsApplyEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is ok enabled.
        /// </summary>
        public bool IsOkEnabled
        {
            get
            {
                return this.isOkEnabled;
            }

            set
            {
                if (this.isOkEnabled != value)
                {
                    this.isOkEnabled = value;
                    this.NotifyPropertyChanged("IsOkEnabled");
                }
            }
        }

        /// <summary>
        /// Gets the copyright information.
        /// </summary>
        public string Copyright { get; private set; }

        /// <summary>
        /// Gets the ok command.
        /// </summary>
        public DelegateCommandBase SaveCommand { get; private set; }

        /// <summary>
        /// Gets the apply command.
        /// </summary>
        public DelegateCommandBase ApplyCommand { get; private set; }

        /// <summary>
        /// Gets the close command.
        /// </summary>
        public DelegateCommandBase CloseCommand { get; private set; }
        
        /// <summary>
        /// Gets the help command.
        /// </summary>
        public DelegateCommandBase HelpCommand { get; private set; }

        private IEventAggregator EventAggregator { get; set; }

        private INavigationService NavigationService { get; set; }

        private void OnOk()
        {
            try
            {
                // The flag must be set before CommitChanges, which reads it to choose between
                // closing the window and reloading.
                this.isOkClicked = true;
                this.CommitChanges();
            }
            catch (Exception exception)
            {
                // Exceptions from saving, closing or publishing are logged here and not rethrown.
                Logger.Error("ButtomPanelViewModel.OnOk error", exception);
            }
        }

        private void OnApply()
        {
            try
            {
                this.isOkClicked = false;
                this.CommitChanges();
            }
            catch (Exception exception)
            {
                Logger.Error("ButtomPanelViewModel.OnApply error", exception);
            }
        }

        private void OnClose()
        {
            // Closing the main window raises Shell's Closing handler, which publishes
            // OnApplicationCloseEvent.
            System.Windows.Application.Current.MainWindow.Close();
        }

        private void OnHelp()
        {
            PagesModule module = this.NavigationService.CurrentModule;
            // With no current module Help does nothing.
            module?.InvokeHelp();
        }

        private bool CommitChanges()
        {
            // When Save returns false the buttons stay enabled and the window stays open.
            if (!this.NavigationService.CurrentModule.Save())
            {
                return false;
            }

            // Disabled before closing or reloading; a later input-change or validation event
            // enables them again once the module is dirty.
            this.IsApplyEnabled = this.IsOkEnabled = false;

            if (this.isOkClicked)
            {
                this.OnClose();
            }
            else
            {
                this.EventAggregator.GetEvent<ModelReloadedEvent>().Publish(true);
            }

            return true;
        }

        private void OnValidationParameter(bool isValid)
        {
            PagesModule module = this.NavigationService.CurrentModule;
            if (module != null)
            {
                // The result is stored under whichever module is current when the event arrives.
                // With no current module it is dropped, but the button state is still refreshed.
                if (!this.pageValidationList.ContainsKey(module))
                {
                    this.pageValidationList.Add(module, isValid);
                }
                else
                {
                    this.pageValidationList[module] = isValid;
                }
            }

            UpdateUiState();
        }

        private void OnInputChange(bool input)
        {
            // The payload is ignored; the change only prompts a fresh check of the module's
            // IsDirty flag.
            UpdateUiState();
        }

        private void OnPageModuleActivated(PagesModule module)
        {
            UpdateUiState();
        }

        private void UpdateUiState()
        {
            var module = this.NavigationService.CurrentModule;
            if (module != null)
            {
                if (!pageValidationList.TryGetValue(module, out bool isValid))
                {
                    isValid = true;
                }
                
                // For example, a dirty module with no validation entry enables both buttons, while
                // one reported invalid, or valid but not dirty, disables both.
                IsApplyEnabled = IsOkEnabled = isValid && module.IsDirty;
            }
            else
            {
                // With no current module nothing can be saved, so both buttons are disabled.
                IsApplyEnabled = IsOkEnabled = false;
            }
        }
    }
}
