/*
 * Snapshot of connection status built by ConnectivityService, set only at initialisation, with
 * text fields defaulting to empty.
 */
using Microsoft.Maui.Networking;

namespace CalviTra.Mobile.Services;

public sealed class EstadoConexionDto
{
    public bool Conectado { get; init; }

    public NetworkAccess Acceso { get; init; }

    public string Mensaje { get; init; } = string.Empty;

    public string Detalle { get; init; } = string.Empty;
}
