namespace galnotix.Views.Reports
{
    public partial class PersonalOrdersReportDetailDataPageView : ContentPage
    {
        public PersonalOrdersReportDetailDataPageView(string title)
        {
            // Set after InitializeComponent, so it overrides any title set in markup.
            InitializeComponent();
            Title = title;
        }
    }
}
