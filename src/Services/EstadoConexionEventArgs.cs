/*
 * Carries a status snapshot to EstadoConexionCambio subscribers; a null snapshot is rejected at
 * construction.
 */
namespace CalviTra.Mobile.Services;

public sealed class EstadoConexionEventArgs : EventArgs
{
    public EstadoConexionEventArgs(EstadoConexionDto estado)
    {
        Estado = estado ?? throw new ArgumentNullException(nameof(estado));
    }

    public EstadoConexionDto Estado { get; }
}
