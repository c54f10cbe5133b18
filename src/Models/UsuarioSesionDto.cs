namespace CalviTra.Mobile.Models;

/// <summary>
/// The signed-in user. BanderaAcceso is the profile flag the edit page checks ("2", "4", "5",
/// "6"), and Token the session token ECC.API issued at sign-in.
/// </summary>
public sealed class UsuarioSesionDto
{
    public int UsuarioId { get; set; }

    public string Login { get; set; } = string.Empty;

    public string NombreCompleto { get; set; } = string.Empty;

    public int EmpresaId { get; set; }

    public string Empresa { get; set; } = string.Empty;

    public int PerfilId { get; set; }

    public string Perfil { get; set; } = string.Empty;

    public string BanderaAcceso { get; set; } = string.Empty;

    public string Token { get; set; } = string.Empty;
}
