using CalviTra.Mobile.Models;

namespace CalviTra.Mobile.Services;

/// <summary>
/// Movements from ECC.API, or from FakeMovimientosService with test data enabled. Both answer the
/// same way: ConsultarAsync filters as FakeMovimientosService.ConsultarAsync does, an unknown id
/// gives null and a save of an unknown id gives false.
/// </summary>
public sealed class ApiMovimientosService
{
    private readonly ApiClient _apiClient;
    private readonly FakeMovimientosService _datosPrueba = new();

    public ApiMovimientosService(ApiClient apiClient)
    {
        _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
    }

    public Task<IReadOnlyList<MovimientoDto>> ConsultarAsync(DateTime fechaInicial, DateTime fechaFinal, TipoMovimientoDto? tipoMovimiento, string? textoBusqueda) =>
        ClienteApi.UsandoDatosPruebaHabilitados
            ? _datosPrueba.ConsultarAsync(fechaInicial, fechaFinal, tipoMovimiento, textoBusqueda)
            : _apiClient.PostAsync<IReadOnlyList<MovimientoDto>>(
                "api/movimientos/consulta",
                new { fechaInicial, fechaFinal, tipoMovimiento, textoBusqueda });

    public Task<MovimientoDto?> ObtenerPorIdAsync(int movimientoId) =>
        ClienteApi.UsandoDatosPruebaHabilitados
            ? _datosPrueba.ObtenerPorIdAsync(movimientoId)
            : _apiClient.GetAsync<MovimientoDto?>($"api/movimientos/{movimientoId}");

    public Task<bool> GuardarAsync(MovimientoDto movimiento) =>
        ClienteApi.UsandoDatosPruebaHabilitados
            ? _datosPrueba.GuardarAsync(movimiento)
            : _apiClient.PutAsync<bool>($"api/movimientos/{movimiento.Id}", movimiento);
}
