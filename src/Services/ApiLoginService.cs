using CalviTra.Mobile.Models;

namespace CalviTra.Mobile.Services;

/// <summary>
/// Companies and sign-in from ECC.API. With test data enabled both come from FakeLoginService, the
/// session gets a generated token and no request is sent. Http and timeout exceptions reach the
/// caller as they are.
/// </summary>
public sealed class ApiLoginService
{
    private readonly ApiClient _apiClient;
    private readonly FakeLoginService _datosPrueba = new();

    public ApiLoginService(ApiClient apiClient)
    {
        _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
    }

    public async Task<IReadOnlyList<ApiEmpresaDto>> ObtenerEmpresasAsync()
    {
        if (!ClienteApi.UsandoDatosPruebaHabilitados)
            return await _apiClient.GetAsync<List<ApiEmpresaDto>>("api/empresas");

        var empresas = await _datosPrueba.ObtenerEmpresasAsync();

        return empresas
            .Select(empresa => new ApiEmpresaDto { Id = empresa.Id, Empresa = empresa.Nombre })
            .ToList();
    }

    public async Task<ResultadoLoginDto> IniciarSesionAsync(string usuario, string contrasena, int empresaId)
    {
        if (!ClienteApi.UsandoDatosPruebaHabilitados)
            return await _apiClient.PostAsync<ResultadoLoginDto>("api/login", new { usuario, contrasena, empresaId });

        var empresa = (await _datosPrueba.ObtenerEmpresasAsync())
            .FirstOrDefault(item => item.Id == empresaId);

        var sesion = empresa is null
            ? null
            : await _datosPrueba.IniciarSesionAsync(usuario, contrasena, empresa);

        if (sesion is null)
            return new ResultadoLoginDto { Mensaje = "El usuario o la contraseña no son válidos." };

        sesion.Token = Guid.NewGuid().ToString("N");

        return new ResultadoLoginDto { Exitoso = true, Usuario = sesion };
    }
}
