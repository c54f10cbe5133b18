/*
 * Exercises the movements list and the edit page against the July 2026 sample movements. Tests
 * sign in, open the list through Shell navigation with a date range, select or edit a movement,
 * and wait on the list, the pickers and the recorded dialogs. GuardarAsync clears the dialog
 * record before each save, so a test reads only the reply to that save. The cases cover filtering,
 * opening from the dashboard and the flyout, per-profile permissions, copying account data, each
 * validation message, a rejected save and the two back buttons.
 */
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Plataforma;
using CalviTra.Mobile.Services;
using CalviTra.Mobile.Views;
using Xunit;
using static CalviTra.Mobile.Tests.Arnes;

namespace CalviTra.Mobile.Tests;

public class MovimientosTests
{
    private static readonly DateTime InicioJulio = new(2026, 7, 1);
    private static readonly DateTime FinJulio = new(2026, 7, 31);

    private static IReadOnlyList<MovimientoDto> Lista(MovimientosPage pagina) =>
        (IReadOnlyList<MovimientoDto>)Campo<CollectionView>(pagina, "cvMovimientos").ItemsSource;

    /// <summary>
    /// Opens the movements list on July 2026, where the sample movements are, as the dashboard
    /// opens it with its period.
    /// </summary>
    private static async Task<MovimientosPage> ListaDeJulioAsync(Shell shell)
    {
        await shell.GoToAsync(nameof(MovimientosPage), new Dictionary<string, object>
        {
            ["FechaInicial"] = InicioJulio,
            ["FechaFinal"] = FinJulio
        });

        var pagina = (MovimientosPage)shell.CurrentPage;
        // This waits only for the items source to be set, not for any particular content.
        await Esperar(() => Campo<CollectionView>(pagina, "cvMovimientos").ItemsSource is not null, "la lista");

        return pagina;
    }

    private static async Task GuardarAsync(MovimientoEditarPage pagina)
    {
        Dialogos.Mostrados.Clear();
        Campo<Button>(pagina, "btnGuardar").SendClicked();

        // Any dialog counts as the reply, whether it reports success, a validation message or a
        // rejection.
        await Esperar(() => !Dialogos.Mostrados.IsEmpty, "la respuesta al guardar");
    }

    [Fact]
    public Task LaConsultaDaLoQueDaElServicioDeMuestra() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);
        var shell = (Shell)ventana.Page!;
        var muestra = new FakeMovimientosService();
        // The type with Id 0 is the one the flyout list preselects for every type.
        var todos = (await muestra.ObtenerTiposMovimientoAsync()).First(tipo => tipo.Id == 0);
        var deposito = (await muestra.ObtenerTiposMovimientoAsync()).First(tipo => tipo.Texto == "Depósito");

        var pagina = await ListaDeJulioAsync(shell);
        var tipos = Campo<Picker>(pagina, "pckTipoMovimiento");

        async Task Comparar(TipoMovimientoDto tipo, string texto)
        {
            // Selecting by text relies on the picker listing the same texts as the sample service.
            tipos.SelectedIndex = tipos.Items.IndexOf(tipo.Texto);
            Campo<Entry>(pagina, "txtBusqueda").Text = texto;
            // SendCompleted acts like pressing enter in the search box, which runs the query.
            Campo<Entry>(pagina, "txtBusqueda").SendCompleted();

            var esperado = await muestra.ConsultarAsync(InicioJulio, FinJulio, tipo, texto);
            // The page must return the same Ids in the same order as the sample service gives for
            // the same filter.
            await Esperar(() => Lista(pagina).Select(item => item.Id).SequenceEqual(esperado.Select(item => item.Id)), $"{tipo.Texto} '{texto}'");
        }

        await Comparar(todos, "");
        await Comparar(deposito, "");
        await Comparar(todos, "santander");
        await Comparar(deposito, "$38,253.32");
        // Searching for a formatted amount among deposits matches a single movement.
        Assert.Equal("1 movimientos", Campo<Label>(pagina, "lblResultado").Text);

        Campo<DatePicker>(pagina, "dpFechaInicial").Date = new DateTime(2025, 1, 1);
        Campo<DatePicker>(pagina, "dpFechaFinal").Date = new DateTime(2025, 1, 31);
        Campo<Button>(pagina, "btnBuscar").SendClicked();
        // January 2025 has no sample movements, so the list must empty out.
        await Esperar(() => Lista(pagina).Count == 0, "un periodo sin movimientos");

        // The flyout item opens the list on the current month, with every type.
        shell.CurrentItem = shell.Items.First(item => item.Route == "Movimientos");
        // The flyout must build a new list page, not reuse the one above.
        await Esperar(() => shell.CurrentPage is MovimientosPage { } delMenu && delMenu != pagina, "la lista del menú");
        var delMenu = (MovimientosPage)shell.CurrentPage;
        await Esperar(() => Campo<Picker>(delMenu, "pckTipoMovimiento").SelectedItem is not null, "los tipos");
        Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), Campo<DatePicker>(delMenu, "dpFechaInicial").Date);
        Assert.Equal(DateTime.Today, Campo<DatePicker>(delMenu, "dpFechaFinal").Date);
        Assert.Equal(todos.Texto, ((TipoMovimientoDto)Campo<Picker>(delMenu, "pckTipoMovimiento").SelectedItem).Texto);
    });

    [Fact]
    public Task ElDashboardAbreLaListaConSuPeriodo() => EjecutarAsync(async ventana =>
    {
        var dashboard = await IniciarSesionAsync(ventana);
        var shell = (Shell)ventana.Page!;

        Boton(dashboard, "▦  Consultar movimientos").SendClicked();

        await Esperar(() => shell.CurrentPage is MovimientosPage, "la lista");
        var pagina = (MovimientosPage)shell.CurrentPage;
        // The stack holds the dashboard root plus the pushed list.
        Assert.Equal(2, shell.Navigation.NavigationStack.Count);
        Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), Campo<DatePicker>(pagina, "dpFechaInicial").Date);
        Assert.Equal(DateTime.Today, Campo<DatePicker>(pagina, "dpFechaFinal").Date);
    });

    [Fact]
    public Task ElegirUnMovimientoLoAbreYGuardarloVuelveALaListaConElCambio() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);
        var shell = (Shell)ventana.Page!;
        var lista = await ListaDeJulioAsync(shell);

        // Selecting an item in the collection view is what opens the editor.
        Campo<CollectionView>(lista, "cvMovimientos").SelectedItem = Lista(lista).Single(item => item.Id == 273797);

        await Esperar(() => shell.CurrentPage is MovimientoEditarPage, "el movimiento");
        var pagina = (MovimientoEditarPage)shell.CurrentPage;
        // The Id field being filled marks the movement as loaded, so the other fields are read
        // only after it.
        await Esperar(() => Campo<Entry>(pagina, "txtId").Text == "273797", "el movimiento cargado");

        Assert.Equal("Transferencia bancaria", Campo<Editor>(pagina, "txtConcepto").Text);
        Assert.Equal("BBVA - 0198457623", ((CuentaBancoDto)Campo<Picker>(pagina, "pckCuentaBanco").SelectedItem).TextoCompleto);
        Assert.Equal("Transferencia", ((TipoMovimientoDto)Campo<Picker>(pagina, "pckTipoMovimiento").SelectedItem).Texto);
        Assert.Equal("TRF - Transferencia bancaria", ((CodigoMovimientoDto)Campo<Picker>(pagina, "pckCodigo").SelectedItem).TextoCompleto);
        Assert.Equal("Transferencia interna", ((ClasificadorReferenciaDto)Campo<Picker>(pagina, "pckClasificador").SelectedItem).Referencia);
        Assert.Equal("$1,280,000.00", Campo<Entry>(pagina, "txtSaldoCuenta").Text);
        Assert.Equal("$8,750.00", Campo<Entry>(pagina, "txtDiferencia").Text);

        var concepto = "Transferencia revisada " + Guid.NewGuid().ToString("N")[..6];
        Campo<Editor>(pagina, "txtConcepto").Text = concepto;
        await GuardarAsync(pagina);

        Assert.NotNull(Dialogo("Movimiento actualizado"));
        await Esperar(() => shell.CurrentPage == lista, "la vuelta a la lista");
        await Esperar(() => Lista(lista).Single(item => item.Id == 273797).Concepto == concepto, "la lista con el cambio");

        var guardado = Lista(lista).Single(item => item.Id == 273797);
        // The saved movement is flagged as updated and stamped with the signed-in login.
        Assert.True(guardado.BanderaActualizacion);
        Assert.Equal("usuario.demo", guardado.UsuarioActualizacion);
    });

    [Fact]
    public Task CadaPerfilEditaLoQueLeToca() => EjecutarAsync(async ventana =>
    {
        async Task<MovimientoEditarPage> AbrirComo(string usuario, int movimientoId)
        {
            // Going back to the login gives each profile its own fresh session.
            App.MostrarLogin();
            await IniciarSesionAsync(ventana, usuario);

            return await EditarAsync((Shell)ventana.Page!, movimientoId);
        }

        // The tuple holds, in order: notice shown, save shown, sensitive balances shown, concept
        // editable. This lets one assertion check a whole permission profile.
        static (bool Aviso, bool Guardar, bool Saldos, bool Concepto) Permisos(MovimientoEditarPage pagina) =>
            (Campo<Border>(pagina, "pnlAvisoPermisos").IsVisible,
             Campo<Button>(pagina, "btnGuardar").IsVisible,
             Campo<Grid>(pagina, "pnlSaldosSensibles").IsVisible,
             !Campo<Editor>(pagina, "txtConcepto").IsReadOnly);

        // Salamanca: only Salamanca movements (273798 is; 273797 is Aguascalientes).
        Assert.Equal((false, true, true, true), Permisos(await AbrirComo("salamanca", 273798)));
        var ajena = await EditarAsync((Shell)ventana.Page!, 273797);
        // A movement from another branch shows the notice, hides save and locks the concept, but
        // still shows the balances.
        Assert.Equal((true, false, true, false), Permisos(ajena));
        Assert.StartsWith("El perfil Salamanca", Campo<Label>(ajena, "lblAvisoPermisos").Text);

        var lectura = await AbrirComo("lectura", 273801);
        Assert.Equal((true, false, true, false), Permisos(lectura));
        Assert.StartsWith("El perfil Lectura1", Campo<Label>(lectura, "lblAvisoPermisos").Text);

        var captura = await AbrirComo("captura", 273801);
        // The capture profile can edit and save, but the sensitive balances panel is hidden and a
        // notice still shows.
        Assert.Equal((true, true, false, true), Permisos(captura));
        Assert.StartsWith("El perfil Captura", Campo<Label>(captura, "lblAvisoPermisos").Text);
    });

    [Fact]
    public Task ElegirOtraCuentaCopiaSusDatos() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);
        var pagina = await EditarAsync((Shell)ventana.Page!, 273801);
        var cuentas = Campo<Picker>(pagina, "pckCuentaBanco");

        // Picking another account fills the bank, account, CLABE, branch and balance from that
        // account.
        cuentas.SelectedIndex = cuentas.Items.IndexOf("Banorte - 1045879632");

        Assert.Equal(
            ["Banorte", "1045879632", "072010010458796324", "Salamanca", "$1,892,430.50"],
            new[] { "txtBanco", "txtCuenta", "txtClabe", "txtSucursal", "txtSaldoCuenta" }.Select(nombre => Campo<Entry>(pagina, nombre).Text));
    });

    [Fact]
    public Task CadaValidacionDetieneElGuardadoConSuMensaje() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);
        var pagina = await EditarAsync((Shell)ventana.Page!, 273799);

        // Each case breaks one input, saves, and expects exactly one "Validación" dialog with its
        // message. It then restores the input, so the next case fails only on its own check.
        async Task Validar(string mensaje, Action romper, Action reparar)
        {
            romper();
            await GuardarAsync(pagina);

            Assert.Equal(mensaje, Dialogo("Validación")?.Mensaje);
            Assert.Single(Dialogos.Mostrados);
            reparar();
        }

        foreach (var (selector, mensaje) in new[]
        {
            ("pckCuentaBanco", "Selecciona la cuenta bancaria."),
            ("pckTipoMovimiento", "Selecciona el tipo de movimiento."),
            ("pckCodigo", "Selecciona el código."),
            ("pckClasificador", "Selecciona el clasificador de referencia.")
        })
        {
            var picker = Campo<Picker>(pagina, selector);
            // The index is captured before it is cleared, so the repair puts back the same
            // selection.
            var indice = picker.SelectedIndex;
            await Validar(mensaje, () => picker.SelectedIndex = -1, () => picker.SelectedIndex = indice);
        }

        var concepto = Campo<Editor>(pagina, "txtConcepto");
        await Validar("Captura el concepto.", () => concepto.Text = " ", () => concepto.Text = "Pago a proveedor");

        var deposito = Campo<Entry>(pagina, "txtDeposito");
        var cheques = Campo<Entry>(pagina, "txtCheques");
        // "doce" does not parse as an amount. Each repair puts back a 0.00 deposit, keeping the
        // later cases valid apart from their own break.
        await Validar("El depósito no tiene un importe válido.", () => deposito.Text = "doce", () => deposito.Text = "0.00");
        await Validar("El depósito y los cheques/cargo no pueden ser negativos.", () => deposito.Text = "-5", () => deposito.Text = "0.00");
        // A deposit of 10 next to the existing cheques breaks the rule against having both.
        await Validar("Un movimiento no puede tener depósito y cheques/cargo al mismo tiempo.", () => deposito.Text = "10", () => deposito.Text = "0.00");
        // Emptying cheques while the deposit is 0.00 leaves no amount at all.
        await Validar("Captura un depósito o un cheque/cargo.", () => cheques.Text = "", () => cheques.Text = "12500.00");
    });

    [Fact]
    public Task UnGuardadoRechazadoDejaLaPaginaAbiertaConElMensaje() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);
        var shell = (Shell)ventana.Page!;
        var pagina = await EditarAsync(shell, 273800);

        // The token is set on the app's shared ApiClient, so the save request is refused.
        IPlatformApplication.Current!.Services.GetRequiredService<ApiClient>().EstablecerToken("vencido");
        await GuardarAsync(pagina);

        Assert.StartsWith("La API rechazó la actualización. La sesión no es válida", Dialogo("Movimiento")?.Mensaje);
        // After the refusal, the edit page stays current.
        Assert.Same(pagina, shell.CurrentPage);
    });

    [Fact]
    public Task RegresarVuelveAtrasEInicioAlDashboard() => EjecutarAsync(async ventana =>
    {
        await IniciarSesionAsync(ventana);
        var shell = (Shell)ventana.Page!;
        var lista = await ListaDeJulioAsync(shell);

        // Regresar returns to the list, and Inicio goes to the dashboard.
        Boton(await EditarAsync(shell, 273801), "Regresar").SendClicked();
        await Esperar(() => shell.CurrentPage == lista, "la lista");

        Boton(await EditarAsync(shell, 273801), "Inicio").SendClicked();
        await Esperar(() => shell.CurrentPage is DashboardPage, "el dashboard");
    });
}
