/*
 * Signs a user in from a login page, with Login and Password held as bindable properties set
 * through Set. The command checks connectivity, parses Login as an integer and calls
 * BasisApiClient.Login. A status of "0" stores the session id as the API token and pops the page;
 * any other outcome shows an alert.
 */
using galnotix.ApiClient;
using galnotix.ApiClient.ApiModels;
using galnotix.ViewModels.Base;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Windows.Input;
using galnotix.Models;
using System.Text.Json;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Microsoft.Maui.Networking;

namespace galnotix.ViewModels
{
    public class AuthorizeViewModel : ViewModelBase
    {
        private string _Login;

        public string Login
        {
            get { return _Login; }
            set { Set(ref _Login, value); }
        }

        private string _Password;

        public string Password
        {
            get { return _Password; }
            set { Set(ref _Password, value); }
        }

        private ICommand _AuthorizeCommand;

        /// <summary>
        /// The command is built lazily on first access and reused; its parameter must be a Page, or
        /// nothing happens after the connectivity check.
        /// </summary>
        public ICommand AuthorizeCommand => _AuthorizeCommand ??= new Command(async o =>
        {
            if(!CheckInternetConnection())
            {
                return;
            }
            if (o is Page page)
            {
                try
                {
                    // A null or non-numeric Login such as "abc" leaves intLogin at 0, and the
                    // request is still sent with 0.
                    int.TryParse(Login, out int intLogin);
                    var apiClient = new BasisApiClient(false, "");
                    var response = await apiClient.Login(intLogin, Password);

                    // A null response or any status other than "0" is treated as an authorization
                    // failure.
                    if(response != null && response.status == "0")
                    {
                        StaticAppData.SetApiToken(response.sessionId);
                        // The token is stored before the page is popped, so it is already set when
                        // the previous page shows again.
                        await page.Navigation.PopAsync();
                    }
                    else
                    {
                        await page.DisplayAlert("Ошибка", "Ошибка авторизации", "OK");
                    }
                       
                }
                catch(Exception)
                {
                    // Every exception here, not only network errors, ends in the no-internet
                    // alert.
                    ViewModelBase.ShowNoInternetAlert();
                }
                
            }
        });
    }
}
