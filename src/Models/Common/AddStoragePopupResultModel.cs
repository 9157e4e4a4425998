/*
 * Result of AddStoragePopup: the typed name, a type code of 1, 2 or 0, and an optional parent id.
 */
namespace galnotix.Models.Common;

public class AddStoragePopupResultModel
{
    public string Title { get; set; }
    public int SavePlaceType { get; set; }
    public int? ParentSavePlaceId { get; set; }
}
