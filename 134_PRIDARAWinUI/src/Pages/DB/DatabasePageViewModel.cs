/*
 * Backs the database page. RefreshDbCommand asks the mediator to refresh the current entity, and
 * FromModel applies a reply model onto bound collections. One call updates either the entity name
 * list or the rows, never both.
 */
namespace PRIDARA.WinUI.Pages.DB
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Text.Json;
    using System.Windows.Input;

    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;

    using MediatR;

    using Microsoft.Extensions.Logging;

    internal partial class DatabasePageViewModel : ObservableObject
    {
        /// <summary>
        /// Static, so one lock serializes FromModel across every instance.
        /// </summary>
        private static readonly object LockObject = new();

        private readonly ILogger<DatabasePageViewModel> _logger;

        public DatabasePageViewModel(ISender sender, ILogger<DatabasePageViewModel> logger) 
        {
            _logger = logger;
            // CurrentEntity is read when the command runs, not when it is built.
            RefreshDbCommand = new RelayCommand(async () => {
                await sender.Send(new Requests.RefreshDbCommand(CurrentEntity));
            });
        }

        public ICommand RefreshDbCommand { get; }

        [ObservableProperty]
        private ObservableCollection<Dictionary<string, string>> _entityColumns = [];

        [ObservableProperty]
        private ObservableCollection<string> _entityNames = [];

        [ObservableProperty]
        private string _currentEntity = "";

        [ObservableProperty]
        private ObservableCollection<bool> _switch = [true];

        public void FromModel(DatabasePageModel model)
        {
            lock (LockObject)
            {
                if (CurrentEntity != model.Current)
                {
                    CurrentEntity = model.Current;
                }

                // Names are replaced only when the model has some and their count differs. With 3
                // shown and 4 received, the list is replaced and the method returns, skipping rows
                // this call. With 0 received, the old list stays.
                int count = model.EntityNames.Count;
                if (count > 0 && count != EntityNames.Count)
                {
                    EntityNames.Clear();
                    model.EntityNames.ForEach(EntityNames.Add);
                    return;
                }

                try
                {
                    // Deserializing before Clear means a malformed Elements string leaves the old
                    // rows in place, while JSON null yields an empty list.
                    List<Dictionary<string, string>> rows =
                        JsonSerializer.Deserialize<List<Dictionary<string, string>>>(model.Elements) ?? [];

                    EntityColumns.Clear();
                    foreach (Dictionary<string, string> row in rows)
                    {
                        EntityColumns.Add(row);
                    }

                    // Flips after every successful row replacement, so its value changes each
                    // time.
                    Switch[0] = !Switch[0];
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error occured while extracting database records: {Message}", ex.Message);
                }
            }
        }
    }
}
