/*
 * Filters roles for the list by a case-insensitive substring search on the property named by
 * _searchField, and opens, closes or clears the search dialog.
 */
namespace MicroPlumberd.Services.Identity.Blazor.Components;

public partial class RolesList
{
    bool _searchVisible;
    string _searchString = "";
    string _searchField = "Name";

    /// <summary>
    /// An empty search matches every role.
    /// </summary>
    private bool Matches(Role role) => string.IsNullOrEmpty(_searchString)
        || (typeof(Role).GetProperty(_searchField)!.GetValue(role) as string ?? "").Contains(_searchString, StringComparison.OrdinalIgnoreCase);

    private void OpenSearchDialog() => _searchVisible = true;
    private void CloseSearchDialog() => _searchVisible = false;
    private void ClearSearchDialog()
    {
        _searchString = "";
        _searchVisible = false;
    }
}
