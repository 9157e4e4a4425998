/*
 * Multi-select popup over the given strings: each string becomes an unchecked Choice. Apply closes
 * with the checked names in input order, or an empty list if none are checked; Cancel closes with
 * null.
 */
namespace galnotix.Views.Popups;

public partial class SelectionPopup : Popup
{
	public List<Choice> Choices { get; }

	public SelectionPopup(string[] Items)
	{
		Choices = Items.Select(name => new Choice { Name = name }).ToList();
		InitializeComponent();
	}

	private async void Cancel_Clicked(object sender, EventArgs e)
	{
		await CloseAsync(null);
	}

	private async void Apply_Clicked(object sender, EventArgs e)
	{
		await CloseAsync(Choices.Where(x => x.IsChecked).Select(x => x.Name).ToList());
	}

	public class Choice
	{
		public string Name { get; set; }
		public bool IsChecked { get; set; }
	}
}
