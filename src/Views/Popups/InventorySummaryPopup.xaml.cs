/*
 * Shows an inventory-count summary bound to its own properties, with a close button that closes
 * the popup once.
 */
namespace galnotix.Views.Popups;

public partial class InventorySummaryPopup : CommunityToolkit.Maui.Views.Popup
{
    /// <summary>
    /// Set on the first close click so repeated taps do not call CloseAsync again; it is never
    /// reset.
    /// </summary>
    private bool _isClosing;

    public int TotalPositions { get; set; }
    public int ProcessedPositions { get; set; }
    public double ExpectedAmount { get; set; }
    public double ScannedAmount { get; set; }
    public double ShortageAmount { get; set; }
    public double SurplusAmount { get; set; }

    public InventorySummaryPopup(int totalPositions, int processedPositions, double expected, double scanned, double shortage, double surplus)
    {
        InitializeComponent();
        TotalPositions = totalPositions;
        ProcessedPositions = processedPositions;
        ExpectedAmount = expected;
        ScannedAmount = scanned;
        ShortageAmount = shortage;
        SurplusAmount = surplus;

        // The properties are set before binding and raise no change notifications, so later
        // assignments would not refresh the view.
        BindingContext = this;
    }

    private async void CloseBtn_Clicked(object sender, EventArgs e)
    {
        if (_isClosing) return;
        _isClosing = true;

        if (sender is Button b) b.IsEnabled = false;

        try
        {
            await CloseAsync();
        }
        catch (Exception ex)
        {
            // Reporting here keeps the exception from escaping the async void handler.
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }
    }
}
