/*
 * Wraps the platform's IConnectivity to report whether the device has full Internet access and to
 * turn each network-access value into an EstadoConexionDto with a message and detail text. The
 * constructor subscribes to the platform change event. Each change goes through the same
 * CrearEstado builder that ObtenerEstado uses and is raised again as EstadoConexionCambio. Dispose
 * removes the subscription, so the platform stops holding this instance through the handler.
 */
using CalviTra.Mobile.Models;
using Microsoft.Maui.Networking;

namespace CalviTra.Mobile.Services;

public sealed class ConnectivityService : IDisposable
{
    private readonly IConnectivity _connectivity;
    /// <summary>
    /// Makes Dispose idempotent, so the handler is detached at most once and later calls return
    /// early.
    /// </summary>
    private bool _disposed;

    public event EventHandler<EstadoConexionEventArgs>? EstadoConexionCambio;

    public ConnectivityService(IConnectivity connectivity)
    {
        _connectivity = connectivity ?? throw new ArgumentNullException(nameof(connectivity));
        _connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
    }

    /// <summary>
    /// Only NetworkAccess.Internet counts, so ConstrainedInternet and Local both report false here
    /// and in CrearEstado.
    /// </summary>
    public bool TieneInternet => _connectivity.NetworkAccess == NetworkAccess.Internet;

    public NetworkAccess EstadoActual => _connectivity.NetworkAccess;

    /// <summary>
    /// Builds a new list on each read, so callers get a snapshot rather than a live view.
    /// </summary>
    public IReadOnlyList<ConnectionProfile> PerfilesConexion =>
        _connectivity.ConnectionProfiles.ToList();

    public EstadoConexionDto ObtenerEstado() =>
        CrearEstado(_connectivity.NetworkAccess);

    /// <summary>
    /// Builds the status from e.NetworkAccess, the value carried by the event, rather than reading
    /// the property again.
    /// </summary>
    private void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        var estado = CrearEstado(e.NetworkAccess);
        EstadoConexionCambio?.Invoke(this, new EstadoConexionEventArgs(estado));
    }

    private EstadoConexionDto CrearEstado(NetworkAccess networkAccess)
    {
        var conectado = networkAccess == NetworkAccess.Internet;

        var mensaje = networkAccess switch
        {
            NetworkAccess.Internet => "Conectado",
            NetworkAccess.Local => "Red local sin Internet",
            NetworkAccess.ConstrainedInternet => "Conexión limitada",
            NetworkAccess.None => "Sin conexión",
            _ => "Estado de red desconocido"
        };

        // The profile description appears only when access is Internet; for example, Local gives
        // "Red local sin Internet" with the API-unavailable detail.
        var detalle = conectado
            ? ObtenerDescripcionConexion()
            : "Las funciones que requieren acceso a la API no están disponibles.";

        return new EstadoConexionDto
        {
            Conectado = conectado,
            Acceso = networkAccess,
            Mensaje = mensaje,
            Detalle = detalle
        };
    }

    private string ObtenerDescripcionConexion()
    {
        var perfiles = _connectivity.ConnectionProfiles.ToList();

        // With no profiles reported, a generic available message replaces an empty "Conexión
        // mediante ." text.
        if (perfiles.Count == 0)
        {
            return "Acceso a Internet disponible.";
        }

        // Distinct collapses profiles that map to the same text, so two unrecognised profiles
        // yield "red disponible" once, and WiFi plus Cellular give "Conexión mediante Wi-Fi, datos
        // móviles."
        var nombres = perfiles
            .Select(ObtenerNombrePerfil)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        return "Conexión mediante " + string.Join(", ", nombres) + ".";
    }

    private static string ObtenerNombrePerfil(ConnectionProfile perfil) =>
        perfil switch
        {
            ConnectionProfile.WiFi => "Wi-Fi",
            ConnectionProfile.Cellular => "datos móviles",
            ConnectionProfile.Ethernet => "Ethernet",
            ConnectionProfile.Bluetooth => "Bluetooth",
            _ => "red disponible"
        };

    /// <summary>
    /// Handlers attached to EstadoConexionCambio are left in place and simply stop firing.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        _disposed = true;
    }
}
