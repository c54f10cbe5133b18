/*
 * Demo login source that returns two fixed companies and accepts any non-blank user and password
 * for a non-null company, with each result wrapped in a completed task.
 */
using CalviTra.Mobile.Models;

namespace CalviTra.Mobile.Services;

public sealed class FakeLoginService
{
    public Task<IReadOnlyList<EmpresaDto>> ObtenerEmpresasAsync()
    {
        var empresas = new[]
        {
            new EmpresaDto { Id = 1, Nombre = "Empresa Demo Principal" },
            new EmpresaDto { Id = 2, Nombre = "Empresa Demo Sucursal" }
        };

        return Task.FromResult<IReadOnlyList<EmpresaDto>>(empresas);
    }

    public Task<UsuarioSesionDto?> IniciarSesionAsync(string usuario, string contrasena, EmpresaDto empresa)
    {
        // These are the only failure cases, and each returns null; the password is never compared
        // with any stored value.
        if (string.IsNullOrWhiteSpace(usuario) ||
            string.IsNullOrWhiteSpace(contrasena) ||
            empresa is null)
        {
            return Task.FromResult<UsuarioSesionDto?>(null);
        }

        // Login is the trimmed input, so " demo " becomes "demo". The company id and name come
        // from the argument, and every other field is constant.
        return Task.FromResult<UsuarioSesionDto?>(new UsuarioSesionDto
        {
            UsuarioId = 1,
            Login = usuario.Trim(),
            NombreCompleto = "Usuario de Prueba",
            EmpresaId = empresa.Id,
            Empresa = empresa.Nombre,
            PerfilId = 2,
            Perfil = "Administrador",
            BanderaAcceso = "2"
        });
    }
}
