/*
 * Filters users by a case-insensitive substring search on the property named by _searchField,
 * Email by default. A non-string value counts as empty, so it matches only an empty search.
 */
namespace MicroPlumberd.Services.Identity.Blazor.Components
{
    public partial class UsersList
    {
        bool _searchVisible;
        string _searchString = "";
        string _searchField = "Email";

        private bool Matches(User user) => string.IsNullOrEmpty(_searchString)
            || (typeof(User).GetProperty(_searchField)!.GetValue(user) as string ?? "").Contains(_searchString, StringComparison.OrdinalIgnoreCase);

        private void OpenSearchDialog() => _searchVisible = true;
        private void CloseSearchDialog() => _searchVisible = false;
        private void ClearSearchDialog()
        {
            _searchString = "";
            _searchVisible = false;
        }
    }
}
