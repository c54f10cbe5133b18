using CalviTra.Mobile.Models;

namespace CalviTra.Mobile.Helpers;

/// <summary>
/// The signed-in user for the life of the app. GuardarAsync also keeps the login and the token in
/// secure storage, where ClienteApi.ObtenerCredencialesGuardadasAsync reads them back.
/// </summary>
public static class SesionActual
{
    public const string LlaveCodigoUsuario = "SesionCodigoUsuario";
    public const string LlaveClave = "SesionClave";

    public static UsuarioSesionDto? Usuario { get; private set; }

    public static async Task GuardarAsync(UsuarioSesionDto usuario)
    {
        Usuario = usuario;

        await SecureStorage.Default.SetAsync(LlaveCodigoUsuario, usuario.Login);
        await SecureStorage.Default.SetAsync(LlaveClave, usuario.Token);
    }

    /// <summary>
    /// Forgets the user only; the saved credentials go with CacheService.EliminarTodoAsync.
    /// </summary>
    public static void Cerrar()
    {
        Usuario = null;
    }
}
