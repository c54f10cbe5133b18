/*
 * Each method reads ClienteApi.UsandoDatosPruebaHabilitados at the moment it is called, so
 * changing the setting affects the next request without a new service. Otherwise each method sends
 * a GET through the shared ApiClient and passes no token of its own, so the request carries the
 * token given to EstablecerToken.
 */
using CalviTra.Mobile.Models;

namespace CalviTra.Mobile.Services;

/// <summary>
/// The four catalogues of the edit page from ECC.API, or from FakeMovimientosService with test
/// data enabled.
/// </summary>
public sealed class ApiCatalogosService
{
    private readonly ApiClient _apiClient;
    private readonly FakeMovimientosService _datosPrueba = new();

    public ApiCatalogosService(ApiClient apiClient)
    {
        // A null ApiClient fails here, when the service is built, rather than at the first
        // request.
        _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
    }

    /// <summary>
    /// No user header is sent, unlike ClienteApi's requests.
    /// </summary>
    public Task<IReadOnlyList<TipoMovimientoDto>> ObtenerTiposMovimientoAsync() =>
        ClienteApi.UsandoDatosPruebaHabilitados
            ? _datosPrueba.ObtenerTiposMovimientoAsync()
            : _apiClient.GetAsync<IReadOnlyList<TipoMovimientoDto>>("api/catalogos/tipos-movimiento");

    public Task<IReadOnlyList<CodigoMovimientoDto>> ObtenerCodigosAsync() =>
        ClienteApi.UsandoDatosPruebaHabilitados
            ? _datosPrueba.ObtenerCodigosAsync()
            : _apiClient.GetAsync<IReadOnlyList<CodigoMovimientoDto>>("api/catalogos/codigos");

    public Task<IReadOnlyList<ClasificadorReferenciaDto>> ObtenerClasificadoresAsync() =>
        ClienteApi.UsandoDatosPruebaHabilitados
            ? _datosPrueba.ObtenerClasificadoresAsync()
            : _apiClient.GetAsync<IReadOnlyList<ClasificadorReferenciaDto>>("api/catalogos/clasificadores");

    public Task<IReadOnlyList<CuentaBancoDto>> ObtenerCuentasAsync() =>
        ClienteApi.UsandoDatosPruebaHabilitados
            ? _datosPrueba.ObtenerCuentasAsync()
            : _apiClient.GetAsync<IReadOnlyList<CuentaBancoDto>>("api/catalogos/cuentas");
}
