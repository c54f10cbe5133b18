using CalviTra.Mobile.Modelos;

namespace CalviTra.Mobile.BackgroundSync;

/// <summary>
/// Correcto with the connection status after the download, or false with the error's message.
/// </summary>
public sealed class ResultadoSincronizacion
{
    public bool Correcto { get; set; }

    public string Mensaje { get; set; } = string.Empty;

    public EstadoOperativo EstadoOperativo { get; set; } = new();
}
