/*
 * Code-behind for a .NET MAUI content page; its constructor only builds the page from its XAML
 * markup.
 */
using System.Net.Http;
using Microsoft.Maui.Controls;
using UraniumUI.Controls;
using galnotix.Models;
using galnotix.ViewModels.Reports;

namespace galnotix.Views.Reports
{
    public partial class PersonalOrdersReportPageView : ContentPage
    {
        public PersonalOrdersReportPageView()
        {
            // Loads the XAML-declared controls, so named elements stay unset until this call runs.
            InitializeComponent();
        }
    }
}
