namespace CalviTra.Mobile.Services;

/// <summary>
/// Removes what the app cached: the default Preferences container (the local movement copy, the
/// cached accounts, the sync notices and times) and the saved credentials. The settings and the
/// remembered login live in their own containers and stay.
/// </summary>
public sealed class CacheService
{
    public Task EliminarTodoAsync()
    {
        Preferences.Default.Clear();
        SecureStorage.Default.RemoveAll();

        return Task.CompletedTask;
    }
}
