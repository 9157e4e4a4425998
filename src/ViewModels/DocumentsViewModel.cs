/*
 * Loads the document headers for a given set of ids and opens a details page for the header the
 * user picks. The constructor that takes a token starts a background load, which replaces
 * APNItems. GoToDetails passes the same token, together with the item's naklTitleID and docNumber,
 * to a new DocumentDetailsViewModel, which then starts its own load.
 */
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels.APN;
using galnotix.Services;
using galnotix.ViewModels.Base;
using galnotix.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace galnotix.ViewModels
{
    public class DocumentsViewModel : ViewModelBase
    {
        string _ApiToken;
        string[] _NaklItems;
        ObservableCollection<GetAPNTitlesResponse.Item> _APNItems;
        GetAPNTitlesResponse.Item _SelectedAPNItem;

        /// <summary>
        /// Creates only an empty list; no token is set and no load runs.
        /// </summary>
        public DocumentsViewModel()
        {
            APNItems = new ObservableCollection<GetAPNTitlesResponse.Item>();
        }

        public DocumentsViewModel(string apiToken, string[]? NaklItems = null)
        {
            _ApiToken = apiToken;
            // A null or empty id array means no API call is made, and the empty list is logged as
            // a failure.
            _NaklItems = NaklItems;
            APNItems = new ObservableCollection<GetAPNTitlesResponse.Item>();
            LoadData();
        }

        private void LoadData()
        {
            if (!CheckInternetConnection())
            {
                IsLoading = false;
                ActionLogger.LogApnTitlesLoaded(_NaklItems, 0, null, false, "Отсутствует подключение к интернету");
                return;
            }

            // The background task is not awaited; exceptions are caught inside and shown with the
            // no-connection alert.
            Task.Run(async () =>
            {
                try
                {
                    IsLoading = true;
                    BasisApiClient client = new BasisApiClient(true, _ApiToken);

                    if (_NaklItems != null && _NaklItems.Length > 0)
                    {
                        var result = await client.GetTitlesByIds(_NaklItems);
                        if (result != null && result.items != null)
                        {
                            var items = result.items.ToList();
                            APNItems = new ObservableCollection<GetAPNTitlesResponse.Item>(items);
                            // Builds one log string per header: docNumber 12 with customer "A"
                            // gives "№12 (A)".
                            var details = items.Select(x => $"№{x.docNumber} ({x.customer})").ToList();
                            ActionLogger.LogApnTitlesLoaded(_NaklItems, items.Count, details);
                        }
                        else
                        {
                            APNItems = new ObservableCollection<GetAPNTitlesResponse.Item>();
                            ActionLogger.LogApnTitlesLoaded(_NaklItems, 0, new List<string>());
                        }
                    }
                    else
                    {
                        APNItems = new ObservableCollection<GetAPNTitlesResponse.Item>();
                        ActionLogger.LogApnTitlesLoaded(_NaklItems, 0, new List<string>(), false, "Список ID накладных пуст");
                    }
                }
                catch (Exception ex)
                {
                    ActionLogger.LogApnTitlesLoaded(_NaklItems, 0, null, false, ex.Message);
                    ShowNoInternetAlert();
                }
                finally
                {
                    IsLoading = false;
                }
            });
        }

        private ICommand? _GoToDetails;
        /// <summary>
        /// Ignores any parameter that is not a header item. Navigation errors are only written to
        /// the console.
        /// </summary>
        public ICommand GoToDetails => _GoToDetails ??= new Command(async (o) =>
        {
            if (o is GetAPNTitlesResponse.Item item && item != null)
            {
                try
                {
                    ActionLogger.LogApnDocumentOpened(item.naklTitleID, item.docNumber, item.customer, item.docDate);
                    // docNumber becomes both the header number and the initial name on the details
                    // page.
                    await Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushAsync(new DocumetDetailsPageView
                    {
                        BindingContext = new DocumentDetailsViewModel(_ApiToken, item.naklTitleID, item.docNumber)
                    });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        });

    

        public ObservableCollection<GetAPNTitlesResponse.Item> APNItems
        {
            get => _APNItems;
            set
            {
                Set(ref _APNItems, value);
            }
        }

        public GetAPNTitlesResponse.Item SelectedAPNItem
        {
            get => _SelectedAPNItem;
            set
            {
                Set(ref _SelectedAPNItem, value);
            }
        }

        

    }
}
