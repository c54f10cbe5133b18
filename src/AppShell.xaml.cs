/*
 * Hosts the main shell, registers the route that the movements list is pushed on, and handles
 * logout. After the user confirms, logout empties the cache, closes the session, clears the API
 * token and returns to login.
 */
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Services;
using CalviTra.Mobile.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace CalviTra.Mobile;

public partial class AppShell : Shell
{
    /// <summary>
    /// Blocks a second tap from starting another logout while the dialog or cache clearing is still
    /// awaited.
    /// </summary>
    private bool _cerrandoSesion;

    public AppShell()
    {
        InitializeComponent();

        // DashboardPage pushes the movements list with its period through this route.
        Routing.RegisterRoute(nameof(MovimientosPage), typeof(MovimientosPage));
    }

    private async void CerrarSesion_Clicked(
        object? sender,
        EventArgs e)
    {
        if (_cerrandoSesion)
            return;

        bool confirmar = await DisplayAlert(
            "Cerrar sesión",
            "¿Deseas cerrar la sesión actual?",
            "Cerrar sesión",
            "Cancelar");

        if (!confirmar)
            return;

        _cerrandoSesion = true;

        try
        {
            var services = IPlatformApplication.Current?.Services
                ?? throw new InvalidOperationException(
                    "No fue posible obtener los servicios de la aplicación.");

            var cacheService = services.GetRequiredService<CacheService>();

            await cacheService.EliminarTodoAsync();

            SesionActual.Cerrar();

            App.LimpiarTokenApi();

            App.MostrarLogin();
        }
        catch
        {
            // If the services lookup or cache clearing throws, the session is still closed and the
            // login page shown, so the user is not left in the shell.
            SesionActual.Cerrar();

            App.LimpiarTokenApi();

            App.MostrarLogin();
        }
        finally
        {
            _cerrandoSesion = false;
        }
    }
}
