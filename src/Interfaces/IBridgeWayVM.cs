namespace SelraNia.Interfaces
{
    /// <summary>
    /// The view model shown for a workspace; BaseWorkspaceVM.CurrentVM holds one.
    /// </summary>
    public interface IBridgeWayVM
    {
    }
}
