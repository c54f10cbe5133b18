using CalviTra.Mobile.Models;
using CalviTra.Mobile.Services;

namespace CalviTra.Mobile.Views;

/// <summary>
/// Lists the movements of a date range, a type and a search text; choosing one opens it for
/// editing. The range comes from the FechaInicial and FechaFinal navigation values, else it is the
/// current month.
/// </summary>
public partial class MovimientosPage : ContentPage, IQueryAttributable
{
    private readonly ApiCatalogosService _catalogosService;
    private readonly ApiMovimientosService _movimientosService;

    private bool _tiposCargados;

    public MovimientosPage()
    {
        InitializeComponent();

        var services = IPlatformApplication.Current!.Services;

        _catalogosService = services.GetRequiredService<ApiCatalogosService>();
        _movimientosService = services.GetRequiredService<ApiMovimientosService>();

        var hoy = DateTime.Today;

        dpFechaInicial.Date = new DateTime(hoy.Year, hoy.Month, 1);
        dpFechaFinal.Date = hoy;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("FechaInicial", out var fechaInicial))
            dpFechaInicial.Date = (DateTime)fechaInicial;

        if (query.TryGetValue("FechaFinal", out var fechaFinal))
            dpFechaFinal.Date = (DateTime)fechaFinal;
    }

    /// <summary>
    /// Queries on every appearance, so coming back from the edit page shows what was saved.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await ConsultarAsync();
    }

    private async void BtnBuscar_Clicked(object? sender, EventArgs e)
    {
        await ConsultarAsync();
    }

    private async Task ConsultarAsync()
    {
        btnBuscar.IsEnabled = false;

        try
        {
            // The catalogue includes "Todos los movimientos" (Id 0), which starts selected.
            if (!_tiposCargados)
            {
                var tipos = (await _catalogosService.ObtenerTiposMovimientoAsync()).ToList();

                pckTipoMovimiento.ItemsSource = tipos;
                pckTipoMovimiento.SelectedIndex = tipos.FindIndex(tipo => tipo.Id == 0);

                _tiposCargados = true;
            }

            var movimientos = await _movimientosService.ConsultarAsync(
                dpFechaInicial.Date ?? DateTime.Today,
                dpFechaFinal.Date ?? DateTime.Today,
                pckTipoMovimiento.SelectedItem as TipoMovimientoDto,
                txtBusqueda.Text);

            cvMovimientos.ItemsSource = movimientos;
            lblResultado.Text = $"{movimientos.Count:N0} movimientos";
        }
        catch (Exception ex)
        {
            lblResultado.Text = "No fue posible consultar los movimientos. " + ex.Message;
        }
        finally
        {
            btnBuscar.IsEnabled = true;
        }
    }

    private async void CvMovimientos_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection.FirstOrDefault() is not MovimientoDto movimiento)
            return;

        // Cleared, so choosing the same movement again opens it again.
        cvMovimientos.SelectedItem = null;

        await Navigation.PushAsync(new MovimientoEditarPage(movimiento.Id));
    }
}
