/*
 * Code-behind for the settings page. It takes its view model and the mediator from the app's
 * service container, announces page load through the mediator and steps back in the navigation
 * frame on the back button. It forwards the log level picked in the dropdown as a
 * SetLogLevelCommand, so both loading and level changes leave the page only as mediator messages.
 */
namespace PRIDARA.WinUI.Pages.Configuration
{
    using System;
    using System.Collections.Frozen;

    using MediatR;

    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;

    using Serilog.Events;

    using Windows.Foundation;

    public sealed partial class ConfigPage : Page
    {
        private readonly ConfigPageViewModel _vm;
        private readonly IMediator _mediator;
        /// <summary>
        /// Holds every value of Serilog's LogEventLevel enum.
        /// </summary>
        private readonly Array _logLevels = Enum.GetValues(typeof(LogEventLevel));


        public ConfigPage()
        {
            this.InitializeComponent();

            _vm = App.Services.GetRequiredService<ConfigPageViewModel>();
            _mediator = App.Services.GetRequiredService<IMediator>();
        }

        private async void ConfigPageLoaded(object sender, RoutedEventArgs e) =>
            await _mediator.Publish(new ConfigPageLoadedEvent());

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            Frame.GoBack();
        }

        private void log_dropdown_btn_SelectionChanged(object sender, string e)
        {
            string LogLevel = log_dropdown_btn.SelectedItem as string;
            // The level is read from the dropdown's selected item rather than the event argument,
            // and an empty selection sends no command.
            if (LogLevel != "")
            {
                _mediator.Send(new Requests.SetLogLevelCommand(){
                    LogLevel = LogLevel
                });
            }
        }
    }
}
