/*
 * Runs the whole app with sample data switched on while the server address points at a local
 * listener that counts connections. At the end it asserts the count stayed at zero. Inside the run
 * it logs in and checks the dashboard against the sample dashboard service for the current month.
 * It then opens the July 2026 list, edits one movement and waits for the list to show the new
 * concept.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using CalviTra.Mobile.Modelos;
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Services;
using CalviTra.Mobile.Views;
using Xunit;
using static CalviTra.Mobile.Tests.Arnes;

namespace CalviTra.Mobile.Tests;

public class DatosPruebaTests
{
    [Fact]
    public async Task ConDatosDePruebaLaAppFuncionaEnteraSinPedirNadaAlServidor()
    {
        // ECC.API's address points at a listener that counts every connection made to it.
        using var escucha = new TcpListener(IPAddress.Loopback, 0);
        escucha.Start();
        var conexiones = 0;
        // The accept loop runs in the background for the rest of the process. Each accepted client
        // is closed at once and counted with Interlocked, because the count is read from another
        // thread.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                (await escucha.AcceptTcpClientAsync()).Dispose();
                Interlocked.Increment(ref conexiones);
            }
        });

        await EjecutarAsync(async ventana =>
        {
            var login = await LoginAsync(ventana);
            Assert.Equal(["Empresa Demo Principal", "Empresa Demo Sucursal"], Campo<Picker>(login, "pckEmpresa").Items);

            // A user name with no password is rejected on the page itself.
            Campo<Entry>(login, "txtUsuario").Text = "cualquiera";
            Campo<Button>(login, "btnIngresar").SendClicked();
            Assert.Equal("Captura la contraseña.", Campo<Label>(login, "lblMensaje").Text);

            Campo<Entry>(login, "txtPassword").Text = "x";
            Campo<Button>(login, "btnIngresar").SendClicked();
            // With sample data, an arbitrary user name and password reach the dashboard.
            var dashboard = await DashboardAsync(ventana);

            var hoy = DateTime.Today;
            // The expected figures are the sample dashboard's latest movements from the first of
            // the month through today.
            var delMes = (await new FakeDashboardService().ObtenerDashboardAsync()).UltimosMovimientos
                .Where(movimiento => movimiento.Fecha >= new DateTime(hoy.Year, hoy.Month, 1) && movimiento.Fecha <= hoy)
                .ToList();
            var esMx = CultureInfo.GetCultureInfo("es-MX");

            Assert.Equal($"{delMes.Count:N0}", Campo<Label>(dashboard, "lblMovimientos").Text);
            Assert.Equal(delMes.Sum(movimiento => movimiento.Deposito).ToString("C2", esMx), Campo<Label>(dashboard, "lblDepositos").Text);
            Assert.Equal(delMes.Sum(movimiento => movimiento.Cargo).ToString("C2", esMx), Campo<Label>(dashboard, "lblCargos").Text);
            Assert.Equal(4, ((List<DashboardMovimientoDto>)Campo<CollectionView>(dashboard, "cvUltimosMovimientos").ItemsSource).Count);
            Assert.Equal(4, ((List<CuentaBanco>)Campo<CollectionView>(dashboard, "cvCuentas").ItemsSource).Count);
            Assert.Equal("Conectado", Campo<Label>(dashboard, "lblEstadoConexion").Text);
            Assert.Equal("Datos de prueba disponible.", Campo<Label>(dashboard, "lblDetalleConexion").Text);
            // No sync result was stored during the run.
            Assert.False(Preferences.Default.ContainsKey("SincronizacionGeneral.Tipo"));

            var shell = (Shell)ventana.Page!;
            await shell.GoToAsync(nameof(MovimientosPage), new Dictionary<string, object>
            {
                ["FechaInicial"] = new DateTime(2026, 7, 1),
                ["FechaFinal"] = new DateTime(2026, 7, 31)
            });
            var lista = (MovimientosPage)shell.CurrentPage;
            await Esperar(() => Campo<CollectionView>(lista, "cvMovimientos").ItemsSource is IReadOnlyList<MovimientoDto> { Count: 5 }, "los movimientos de muestra");

            var pagina = await EditarAsync(shell, 273799);
            // A random six-character suffix keeps the new concept distinct from any left by
            // earlier runs.
            var concepto = "Pago revisado " + Guid.NewGuid().ToString("N")[..6];
            Campo<Editor>(pagina, "txtConcepto").Text = concepto;
            Campo<Button>(pagina, "btnGuardar").SendClicked();

            await Esperar(() => shell.CurrentPage == lista, "la vuelta a la lista");
            await Esperar(
                () => ((IReadOnlyList<MovimientoDto>)Campo<CollectionView>(lista, "cvMovimientos").ItemsSource).Single(item => item.Id == 273799).Concepto == concepto,
                "la lista con el cambio");
        },
        () =>
        {
            // This setup step enables sample data and aims the address at the counting listener
            // before the app starts.
            ClienteApi.UsandoDatosPruebaHabilitados = true;
            ApiClient.DireccionServidor = $"http://127.0.0.1:{((IPEndPoint)escucha.LocalEndpoint).Port}/";
        });

        Assert.Equal(0, conexiones);
    }
}
