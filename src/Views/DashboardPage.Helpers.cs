using System.Globalization;
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Modelos;
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Services;
using Microsoft.Maui.ApplicationModel;

namespace CalviTra.Mobile.Views;

public partial class DashboardPage : ContentPage
{
    /// <summary>
    /// How long credentials taken from the in-memory session count as recent.
    /// </summary>
    private static readonly TimeSpan TiempoSesionRecienteDashboard = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The most local movements the offline latest list shows.
    /// </summary>
    private readonly int _maxCantidadMovimientos = 10;

    private DateTime fechaInicialConsulta;
    private DateTime fechaFinalConsulta;

    private bool _monitorConexionIniciado;

    private (string codigoUsuario, string clave)? _credencialesLoginDashboardCache;
    private DateTime _credencialesLoginDashboardCapturadasUtc;
    private string? _codigoUsuarioSeguroDashboardCache;
    private IReadOnlyList<UsuarioDashboard>? _usuariosDashboardCache;

    /// <summary>
    /// Builds the row template for one account movement: description, amount and date stacked top
    /// to bottom, each label bound by property name to the item's binding context.
    /// </summary>
    private static DataTemplate CrearPlantillaMovimiento()
    {
        // The factory runs once per realised row, so each row gets its own labels rather than
        // sharing one set.
        return new DataTemplate(() =>
        {
            var concepto = new Label();
            concepto.SetBinding(Label.TextProperty, nameof(ApiDashboardMovimientoDto.Concepto));

            var importe = new Label();
            importe.SetBinding(Label.TextProperty, nameof(ApiDashboardMovimientoDto.ImporteTexto));

            var fecha = new Label();
            fecha.SetBinding(Label.TextProperty, nameof(ApiDashboardMovimientoDto.FechaTexto));

            return new VerticalStackLayout
            {
                Children = { concepto, importe, fecha }
            };
        });
    }

    /// <summary>
    /// The dashboard period is the current month, from its first day up to today.
    /// </summary>
    private void ObtenerRangoPeriodoDashboard()
    {
        var hoy = DateTime.Today;

        fechaInicialConsulta = new DateTime(hoy.Year, hoy.Month, 1);
        fechaFinalConsulta = hoy;
    }

    /// <summary>
    /// The movements dated within the range, compared by day with both ends included.
    /// </summary>
    private static List<MovimientoDashboard> FiltrarMovimientosPorRangoDashboard(
        List<MovimientoDashboard> movimientos,
        DateTime fechaInicial,
        DateTime fechaFinal)
    {
        return movimientos
            .Where(p => p.Fecha.Date >= fechaInicial.Date && p.Fecha.Date <= fechaFinal.Date)
            .ToList();
    }

    /// <summary>
    /// The same movements as FiltrarMovimientosPorRangoDashboard, newest first.
    /// </summary>
    private static List<MovimientoDashboard> FiltrarMovimientosPorFechaDashboard(
        List<MovimientoDashboard> movimientos,
        DateTime fechaInicial,
        DateTime fechaFinal)
    {
        return FiltrarMovimientosPorRangoDashboard(movimientos, fechaInicial, fechaFinal)
            .OrderByDescending(p => p.Fecha)
            .ToList();
    }

    /// <summary>
    /// es-MX currency, as the edit page shows money: 1234.5 gives "$1,234.50".
    /// </summary>
    private static string FormatearMoneda(decimal importe)
    {
        return importe.ToString("C2", CultureInfo.GetCultureInfo("es-MX"));
    }
}
