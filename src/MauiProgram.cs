using CalviTra.Mobile.Services;

namespace CalviTra.Mobile;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();

        builder.UseMauiApp<App>();

        // Resolved when first asked for, after the platform has plugged in its connectivity.
        builder.Services.AddSingleton(_ => Connectivity.Current);
        builder.Services.AddSingleton<ConnectivityService>();

        // One ApiClient sends every request, so the token set at sign-in reaches them all.
        builder.Services.AddSingleton<ApiClient>();
        builder.Services.AddSingleton<ApiLoginService>();
        builder.Services.AddSingleton<ApiCatalogosService>();
        builder.Services.AddSingleton<ApiMovimientosService>();
        builder.Services.AddSingleton<CacheService>();

        return builder.Build();
    }
}
