/*
 * A popup for entering an amount as whole packages plus, when the ratio is above one, a count of
 * parts out of that ratio. The constructor splits the starting amount into those two fields and
 * shows the item's details if an item is given. Save parses the fields back into one number and
 * closes the popup with it. Cancel closes without a value.
 */
using System.Globalization;

namespace galnotix.Views.Popups;

public partial class ManualInputPopup
{
	private int _ratio;
	private ApiClient.ApiModels.InventoryDataModel.Item? _item;

	public ManualInputPopup(double currentAmount, int ratio, ApiClient.ApiModels.InventoryDataModel.Item? item = null)
	{
		InitializeComponent();

		_ratio = ratio;
		_item = item;

		if (_item != null) {
			ItemNameLabel.Text = _item.tovName;
			ItemManufLabel.Text = _item.fabr;
			ItemManufLabel.IsVisible = !string.IsNullOrEmpty(_item.fabr);
			CurrentAmountLabel.Text = _item.AmountDisplay;
		} else {
			ItemNameLabel.IsVisible = false;
			ItemManufLabel.IsVisible = false;
			CurrentAmountLabel.IsVisible = false;
		}

		var packages = (int)Math.Floor(currentAmount);

		// A zero amount leaves the field empty rather than showing 0.
		PackagesEntry.Text = packages == 0 ? "" : packages.ToString();

		if (_ratio > 1) 
		{
			PartsContainer.IsVisible = true;
			PartsLabel.Text = $"Количество частей (из {_ratio}):";

			var remainder = currentAmount - packages;

			// Example: amount 2.5 with ratio 4 gives 2 packages and round(0.5 × 4) = 2 parts.
			var parts = (int)Math.Round(remainder * _ratio);
			
			// Rounding can reach the ratio, e.g. 2.999 with ratio 4 gives 4 parts, which carries
			// into 3 packages and 0 parts.
			if (parts >= _ratio)
			{
				packages += parts / _ratio;
				parts = parts % _ratio;
				PackagesEntry.Text = packages == 0 ? "" : packages.ToString();
			}

			PartsEntry.Text = parts == 0 ? "" : parts.ToString();
		}
	}

	private async void Cancel_Clicked(object sender, EventArgs e)
	{
		await CloseAsync();
	}

	private async void Save_Clicked(object sender, EventArgs e)
	{
		// Парсим упаковки
		double packages = 0;
		if (!string.IsNullOrWhiteSpace(PackagesEntry.Text))
		{
			// The comma is swapped for a dot so either decimal separator parses under the
			// invariant culture.
			var text = PackagesEntry.Text.Trim().Replace(',', '.');
			if (!double.TryParse(text, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out packages) ||
				packages < 0 || packages > 99999)
			{
				await Application.Current!.MainPage!.DisplayAlert("Ошибка", "Неверное количество упаковок. Введите число от 0 до 99999.", "OK");
				return;
			}
		}
		
		var result = packages;

		if (_ratio > 1) 
		{
            int wholePackages = (int)Math.Floor(packages);
            double decimals = packages - wholePackages;
			
			// Парсим части
			int parts = 0;
			if (!string.IsNullOrWhiteSpace(PartsEntry.Text))
			{
				if (!int.TryParse(PartsEntry.Text.Trim(), out parts) || 
					parts < 0 || parts > 99999)
				{
					await Application.Current!.MainPage!.DisplayAlert("Ошибка", "Неверное количество частей.", "OK");
					return;
				}
			}
			
			// A typed fraction of a package is kept alongside the parts: 1.5 packages plus 2 parts
			// at ratio 4 gives 1 + 0.5 + 0.5 = 2.
			result = wholePackages + (double)parts / _ratio + decimals;
		}

		// Trims the division result to five decimals, e.g. 1 part at ratio 3 returns 0.33333.
		result = Math.Round(result, 5);

		await CloseAsync(result);
	}
}
