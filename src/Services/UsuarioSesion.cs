using CalviTra.Mobile.Helpers;

namespace CalviTra.Mobile.Services;

/// <summary>
/// The signed-in session as the dashboard reads it: CodigoUsuario is the login and Clave the token
/// ECC.API issued.
/// </summary>
public static class UsuarioSesion
{
    public static string? CodigoUsuario => SesionActual.Usuario?.Login;

    public static string? Clave => SesionActual.Usuario?.Token;

    public static bool TieneSesionValida() =>
        !string.IsNullOrWhiteSpace(CodigoUsuario) &&
        !string.IsNullOrWhiteSpace(Clave);
}
