using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Modelos;

namespace CalviTra.Mobile.Services;

/// <summary>
/// The dashboard shows the signed-in user's movements: that user is both the selection and the
/// only user listed. Without a session there is neither.
/// </summary>
public static class SeleccionUsuarioDashboardService
{
    public static UsuarioDashboard? ObtenerUsuarioSeleccionado() =>
        SesionActual.Usuario is { } usuario
            ? new UsuarioDashboard { CodigoOperativo = usuario.Login }
            : null;

    public static IReadOnlyList<UsuarioDashboard> ObtenerUsuarios() =>
        ObtenerUsuarioSeleccionado() is { } usuario
            ? [usuario]
            : [];
}
