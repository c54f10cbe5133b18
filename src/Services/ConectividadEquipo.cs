namespace CalviTra.Mobile.Services;

/// <summary>
/// The device's network through the registered ConnectivityService; only full Internet is a real
/// connection.
/// </summary>
public static class ConectividadEquipo
{
    public static bool HayConexionReal() => ObtenerServicio().TieneInternet;

    public static EstadoConexionDto ObtenerEstado() => ObtenerServicio().ObtenerEstado();

    private static ConnectivityService ObtenerServicio() =>
        IPlatformApplication.Current!.Services.GetRequiredService<ConnectivityService>();
}
