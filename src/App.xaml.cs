/*
 * Chooses the root page of the app's first window and keeps the API client's token in step with
 * it. Startup shows a splash page. MostrarLogin clears the token and then shows a navigation page
 * with the login screen. MostrarAplicacionPrincipal copies the current session user's token into
 * the client and then switches to the shell. Both return early if no window exists yet.
 */
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Services;
using CalviTra.Mobile.Views;
using Microsoft.Extensions.DependencyInjection;

namespace CalviTra.Mobile;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new SplashPage());
    }

    public static void MostrarLogin()
    {
        var window = Current?.Windows.FirstOrDefault();

        if (window is null)
            return;

        LimpiarTokenApi();

        window.Page = new NavigationPage(new LoginPage())
        {
            BarBackgroundColor = Color.FromArgb("#173F67"),
            BarTextColor = Colors.White
        };
    }

    public static void MostrarAplicacionPrincipal()
    {
        var window = Current?.Windows.FirstOrDefault();

        if (window is null)
            return;

        EstablecerTokenApi();

        window.Page = new AppShell();
    }

    private static void EstablecerTokenApi()
    {
        var apiClient = IPlatformApplication.Current?.Services.GetService<ApiClient>();

        // With no signed-in user this passes null, which matches LimpiarTokenApi.
        apiClient?.EstablecerToken(
            SesionActual.Usuario?.Token
        );
    }

    public static void LimpiarTokenApi()
    {
        var apiClient = IPlatformApplication.Current?.Services.GetService<ApiClient>();

        apiClient?.EstablecerToken(null);
    }
}
