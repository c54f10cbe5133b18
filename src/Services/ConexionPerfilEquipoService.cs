using CalviTra.Mobile.Modelos;

namespace CalviTra.Mobile.Services;

/// <summary>
/// Keeps the last sync notice or info, with its kind and time, in Preferences; a new one replaces
/// the last.
/// </summary>
public static class ConexionPerfilEquipoService
{
    private const string LlaveTipo = "SincronizacionGeneral.Tipo";
    private const string LlaveMensaje = "SincronizacionGeneral.Mensaje";
    private const string LlaveFechaUtc = "SincronizacionGeneral.FechaUtc";

    public static void RegistrarAvisoGeneralSincronizacion(string mensaje)
    {
        Registrar("Aviso", mensaje);
    }

    public static void RegistrarInfoGeneralSincronizacion(EstadoOperativo estado)
    {
        Registrar("Info", $"Movimientos sincronizados con {estado.UltimaFuente}.");
    }

    private static void Registrar(string tipo, string mensaje)
    {
        Preferences.Default.Set(LlaveTipo, tipo);
        Preferences.Default.Set(LlaveMensaje, mensaje);
        Preferences.Default.Set(LlaveFechaUtc, DateTime.UtcNow);
    }
}
