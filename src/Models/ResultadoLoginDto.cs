namespace CalviTra.Mobile.Models;

/// <summary>
/// The answer to a sign-in: a refusal carries its message, a success the user.
/// </summary>
public sealed class ResultadoLoginDto
{
    public bool Exitoso { get; set; }

    public string Mensaje { get; set; } = string.Empty;

    public UsuarioSesionDto? Usuario { get; set; }
}
