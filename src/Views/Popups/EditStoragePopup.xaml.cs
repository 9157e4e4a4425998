/*
 * Edits a storage place: the item constructor fills the name box and dropdown, mapping numeric
 * savePlaceType to a label, and the add button maps the label back and closes with an
 * AddStoragePopupResultModel.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UraniumUI.Material.Controls;
using UraniumUI.Controls;
using Colors = Microsoft.Maui.Graphics.Colors;
using DataTemplate = Microsoft.Maui.Controls.DataTemplate;
using galnotix.Models.Common;
using static galnotix.ApiClient.ApiModels.SavePlacesReponse;

namespace galnotix.Views.Popups;

public partial class EditStoragePopup : Popup
{
	/// <summary>
	/// The constructor and AddBtn_Clicked match these exact strings, so renaming one breaks both
	/// mappings.
	/// </summary>
	public List<string> Types { get; set; } = new List<string>()
	{
		"Витрина",
		"Склад",
		"Другое"
	};

	public EditStoragePopup()
	{
		InitializeComponent();
	}

	public string SelectedType {  get; set; }

    public EditStoragePopup(Item _editableItem)
    {
        InitializeComponent();
		placeNameTB.Text = _editableItem.savePlaceName;
		typeDropdown.ItemsSource = Types;
		// Codes 1 and 2 pick a named label; 0 and unknown codes, e.g. 7, fall to "Другое".
		switch (_editableItem.savePlaceType)
		{
			case 0:
				SelectedType = "Другое";
				break;
			case 1:
				SelectedType = "Витрина";
				break;
			case 2:
				SelectedType = "Склад";
				break;
			default:
				SelectedType = "Другое";
				break;
		}

        typeDropdown.SelectedItem = SelectedType;
    }

    async void CancelBtn_Clicked(object sender, EventArgs e)
	{
		await this.CloseAsync();
	}

	async void AddBtn_Clicked(object sender, EventArgs e)
	{
		int type = 0;
		// Inverse of the constructor's mapping; a null SelectedType, as after the parameterless
		// constructor, hits default and yields 0.
		switch (SelectedType)
		{
			case "Другое":
				type = 0;
				break;
			case "Витрина":
				type = 1;
				break;
			case "Склад":
				type = 2;
				break;
			default:
				type = 0;
				break;
		}
		var result = new AddStoragePopupResultModel
		{
			Title = placeNameTB.Text,
            SavePlaceType = type
		};

		// Hands result to the popup's awaiter; cancel closes with none.
		await this.CloseAsync(result);
	}

    private void rbuttons_SelectedItemChanged(object sender, EventArgs e)
    {

    }

    private void typeDropdown_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {

    }
}
