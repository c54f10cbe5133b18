/*
 * Shows a banking dashboard: it fetches totals, recent movements and bank accounts for the
 * logged-in user and, when anything in that path throws, rebuilds the same view from movements
 * stored on the device. OnAppearing first starts a connection-status poller, runs background and
 * pending synchronization outside test-data mode, and then calls CargarDashboardAsync. Login
 * credentials, the allowed user code and the user list are cached in fields until
 * InvalidarCachesDashboard clears them. Account lists are filtered, deduplicated by code and
 * database, and saved as JSON in Preferences under a per-user key.
 */
using CalviTra.Mobile.BackgroundSync;
using CalviTra.Mobile.Data;
using CalviTra.Mobile.Modelos;
using CalviTra.Mobile.Services;
using System.Text.Json;

namespace CalviTra.Mobile.Views;

public partial class DashboardPage : ContentPage
{
    /// <summary>
    /// The movement item template is assigned in code, so it is in place before any load sets
    /// ItemsSource on that list.
    /// </summary>
    public DashboardPage()
    {
        InitializeComponent();

        cvUltimosMovimientos.ItemTemplate = CrearPlantillaMovimiento();
    }

    /// <summary>
    /// Runs on every appearance, not only the first, so each return to the page re-polls connection
    /// state and reloads the dashboard.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Test-data mode skips background and pending synchronization and goes straight to
        // loading.
        if (ClienteApi.UsandoDatosPruebaHabilitados)
        {
            await ObservarConexionAutomaticamenteAsync();
            await CargarDashboardAsync();
            return;
        }

        await ObservarConexionAutomaticamenteAsync();

        // A failure in the background sync trigger is swallowed so the rest of the appearance
        // sequence still runs.
        try
        {
            SincronizacionEnSegundoPlano.EjecutarSiCorrespondeAhora();
        }
        catch
        {
        }

        // Pending data is pushed before the dashboard loads, so the totals shown can include what
        // was just synchronized.
        await SincronizarPendientesAlAbrirAsync();

        await CargarDashboardAsync();
    }

    /// <summary>
    /// Synchronizes pending movements using stored credentials and records the outcome as a general
    /// sync warning or info; it does nothing without a real connection or with a blank stored user
    /// code or password.
    /// </summary>
    private async Task SincronizarPendientesAlAbrirAsync()
    {
        if (!ConectividadEquipo.HayConexionReal())
        {
            return;
        }

        var credencialesGuardadas =
            await ClienteApi.ObtenerCredencialesGuardadasAsync();

        if (string.IsNullOrWhiteSpace(credencialesGuardadas.CodigoUsuario) ||
            string.IsNullOrWhiteSpace(credencialesGuardadas.Clave))
        {
            return;
        }

        var clienteApi = new ClienteApi();

        var resultado =
            await SincronizacionMovimientosUsuario.SincronizarAlIngresarAsync(
                clienteApi,
                credencialesGuardadas.CodigoUsuario,
                credencialesGuardadas.Clave);

        // A failed result with no message gets a generic warning text; a failed result with a
        // message passes that message on; only success records EstadoOperativo as info.
        if (!resultado.Correcto && string.IsNullOrWhiteSpace(resultado.Mensaje))
        {
            ConexionPerfilEquipoService.RegistrarAvisoGeneralSincronizacion(
                "No se pudo sincronizar la información pendiente.");

            return;
        }

        if (!resultado.Correcto)
        {
            ConexionPerfilEquipoService.RegistrarAvisoGeneralSincronizacion(
                resultado.Mensaje);

            return;
        }

        ConexionPerfilEquipoService.RegistrarInfoGeneralSincronizacion(
            resultado.EstadoOperativo);
    }

    /// <summary>
    /// Online path: dashboard summary, then report movements (which replace the summary figures), a
    /// local copy of those movements, bank accounts and latest movements. Any exception falls back
    /// to local movements filtered by the same dates. The finally block hides the overlay and the
    /// refresh spinner, including after the early returns inside try.
    /// </summary>
    private async Task CargarDashboardAsync()
    {
        // IsRunning doubles as a busy flag, but IniciarCargaDashboard sets it only when
        // pull-to-refresh is not active, so a load started by pull-to-refresh is not blocked here.
        if (activityDashboard.IsRunning)
        {
            return;
        }

        UsuarioDashboard? usuarioSeleccionado =
            SeleccionUsuarioDashboardService
                .ObtenerUsuarioSeleccionado();

        if (usuarioSeleccionado is null)
        {
            await DisplayAlert(
                "Usuario no seleccionado",
                "No se encontró información del usuario seleccionado.",
                "Aceptar");

            return;
        }

        // The selected user must have a code that appears in the cached user list; otherwise the
        // alert below is shown and nothing is loaded.
        var codigoUsuarioDashboard =
            ObtenerCodigoUsuarioPermitidoDashboard(
                usuarioSeleccionado);

        if (string.IsNullOrWhiteSpace(codigoUsuarioDashboard))
        {
            await DisplayAlert(
                "Usuario no válido",
                "El usuario seleccionado no tiene código operativo.",
                "Aceptar");

            return;
        }

        IniciarCargaDashboard();

        var movimientosDashboard =
            new List<MovimientoDashboard>();

        try
        {
            // The query dates are refreshed before any request, so every call below and the
            // fallback use the same range.
            ActualizarFechasConsulta();

            // These are the login credentials, not the selected user's; the selected user is only
            // passed to the movements report call.
            var credencialesLogin =
                await ObtenerCredencialesLoginDashboardAsync();

            var codigoUsuarioLogin =
                credencialesLogin.codigoUsuario;

            var clave =
                credencialesLogin.clave;

            if (string.IsNullOrWhiteSpace(codigoUsuarioLogin))
            {
                await DisplayAlert(
                    "Usuario no autenticado",
                    "No se encontró el usuario con el que se inició sesión.",
                    "Aceptar");

                return;
            }

            if (string.IsNullOrWhiteSpace(clave))
            {
                await DisplayAlert(
                    "Credenciales incompletas",
                    "No se encontró la clave guardada. Ingrese nuevamente con su usuario y contraseña.",
                    "Aceptar");

                return;
            }

            var clienteApi =
                new ClienteApi();

            var dashboard =
                await clienteApi.ObtenerDashboardAsync(
                    codigoUsuarioLogin,
                    clave,
                    fechaInicialConsulta,
                    fechaFinalConsulta);

            // Shows the server's summary first; AplicarResumenDesdeMovimientos below overwrites
            // every label with figures computed from the movement list.
            AplicarResumenDashboard(dashboard);

            movimientosDashboard =
                await clienteApi.ObtenerMovimientosReporteDashboardAsync(
                    codigoUsuarioLogin,
                    clave,
                    fechaInicialConsulta,
                    fechaFinalConsulta,
                    usuarioSeleccionado);

            AplicarResumenDesdeMovimientos(
                movimientosDashboard,
                cargaOnline: true);

            // Stores the online movements locally once both previous steps have completed without
            // throwing.
            MovimientosLocalStore
                .GuardarDashboardMovimientosReales(movimientosDashboard);

            await RecargarCuentasBancoDesdeApiAsync(
                clienteApi,
                codigoUsuarioLogin,
                clave);

            await CargarUltimosMovimientosDashboardAsync(
                codigoUsuarioLogin,
                clave);
        }
        catch (Exception exception)
        {
            // Fallback when any online step throws, including after earlier steps already changed
            // the screen; the exception itself is not inspected.
            var locales =
                MovimientosLocalStore.ObtenerMovimientosLocalesOperativos();

            var localesFiltrados =
                FiltrarMovimientosPorFechaDashboard(
                    locales,
                    fechaInicialConsulta,
                    fechaFinalConsulta);

            AplicarResumenDesdeMovimientos(
                localesFiltrados,
                cargaOnline: false);

            // Builds the account list from the local movements, since the account API was not
            // reached on this path.
            ActualizarCuentasBancoDashboardDesdeMovimientos(
                localesFiltrados);

            movimientosDashboard = localesFiltrados;

            await CargarUltimosMovimientosLocalesDashboardAsync();
        }
        finally
        {
            if (refreshDashboard.IsRefreshing)
            {
                refreshDashboard.IsRefreshing =
                    false;
            }

            pnlCarga.IsVisible =
                false;

            activityDashboard.IsRunning =
                false;
        }
    }

    /// <summary>
    /// Computes deposits, charges, movement count and distinct account count from a movement list
    /// and writes them to the labels on the main thread; any exception while computing is
    /// swallowed, leaving the labels unchanged.
    /// </summary>
    private void AplicarResumenDesdeMovimientos(
        List<MovimientoDashboard> movimientos,
        bool cargaOnline)
    {
        try
        {
            // A null list is treated as empty, giving zero totals and counts.
            movimientos ??= [];

            // Applies the range filter again even to lists already filtered, so online and local
            // data are counted by the same rule.
            var movimientosFiltrados =
                FiltrarMovimientosPorRangoDashboard(
                    movimientos,
                    fechaInicialConsulta,
                    fechaFinalConsulta);

            // Classification and amount come from EsDepositoDashboard, EsCargoDashboard and
            // ObtenerMontoSeguroMovimientoDashboard; a movement matching neither test adds to
            // neither sum but still counts in totalMovimientos.
            var depositos =
                movimientosFiltrados
                    .Where(EsDepositoDashboard)
                    .Sum(ObtenerMontoSeguroMovimientoDashboard);

            var cargos =
                movimientosFiltrados
                    .Where(EsCargoDashboard)
                    .Sum(ObtenerMontoSeguroMovimientoDashboard);

            var totalMovimientos =
                movimientosFiltrados.Count;

            // Accounts are counted by the uppercased "code|database" key; "b1" and "B1 " in the
            // same database count once, and a movement with neither value yields "|", which is not
            // blank and so counts as one account.
            var cuentasConMovimiento =
                movimientosFiltrados
                    .Select(ObtenerClaveCuentaMovimientoDashboard)
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .Distinct(
                        StringComparer.OrdinalIgnoreCase)
                    .Count();

            var codigoUsuario =
                UsuarioSesion.CodigoUsuario
                    ?.Trim();

            var usuario =
                string.IsNullOrWhiteSpace(codigoUsuario)
                    ? "No disponible"
                    : $"Usuario {codigoUsuario}";

            var empresa =
                cargaOnline
                    ? "Movimientos del mes"
                    : "Movimientos locales";

            // The values are computed on the calling thread and captured, so the queued UI update
            // does not re-read the list.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                lblDepositos.Text =
                    FormatearMoneda(depositos);

                lblCargos.Text =
                    FormatearMoneda(cargos);

                lblMovimientos.Text =
                    $"{totalMovimientos:N0}";

                lblCuentas.Text =
                    $"{cuentasConMovimiento:N0}";

                lblUsuario.Text =
                    usuario;

                lblEmpresa.Text =
                    empresa;

                lblPeriodo.Text =
                    $"{fechaInicialConsulta:dd/MM/yyyy} al {fechaFinalConsulta:dd/MM/yyyy}";
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Writes the server summary to the labels; a null summary becomes an empty one, and a blank
    /// user falls back to the session user code while a blank company shows "No disponible".
    /// </summary>
    private void AplicarResumenDashboard(ResumenDashboard resumen)
    {
        resumen ??= new ResumenDashboard();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            lblDepositos.Text =
                FormatearMoneda(resumen.TotalDepositos);

            lblCargos.Text =
                FormatearMoneda(resumen.TotalCargos);

            lblMovimientos.Text =
                $"{resumen.CantidadMovimientos:N0}";

            lblCuentas.Text =
                $"{resumen.CantidadCuentas:N0}";

            lblUsuario.Text =
                string.IsNullOrWhiteSpace(resumen.Usuario)
                    ? UsuarioSesion.CodigoUsuario
                    : resumen.Usuario;

            lblEmpresa.Text =
                string.IsNullOrWhiteSpace(resumen.Empresa)
                    ? "No disponible"
                    : resumen.Empresa;

            lblPeriodo.Text =
                $"{fechaInicialConsulta:dd/MM/yyyy} al {fechaFinalConsulta:dd/MM/yyyy}";
        });
    }

    /// <summary>
    /// Fetches the user's bank accounts, saves the filtered list to Preferences and shows the
    /// fetched list sorted by alias, or name when alias is blank; errors are swallowed and the
    /// displayed list is left as it was.
    /// </summary>
    private async Task RecargarCuentasBancoDesdeApiAsync(
        ClienteApi clienteApi,
        string codigoUsuario,
        string clave)
    {
        // Credentials are trimmed here, so values with surrounding spaces are sent trimmed and
        // all-space values skip the request.
        codigoUsuario =
            codigoUsuario
                ?.Trim() ?? "";

        clave =
            clave?.Trim() ?? "";

        if (string.IsNullOrWhiteSpace(codigoUsuario) ||
            string.IsNullOrWhiteSpace(clave))
        {
            return;
        }

        try
        {
            var cuentasBanco =
                await clienteApi.ObtenerCuentasBancoSeguroAsync(
                    codigoUsuario,
                    clave);

            // Only the saved copy passes EsCuentaDashboardValida and the deduplication; the list
            // shown below is the full fetched list, only sorted.
            GuardarCuentasBancoDashboardEnSeccionUsuario(
                cuentasBanco);

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // A null account list from the API shows as an empty list.
                cvCuentas.ItemsSource =
                    cuentasBanco
                        ?.OrderBy(p =>
                            string.IsNullOrWhiteSpace(p.Alias)
                                ? p.Nombre
                                : p.Alias,
                            StringComparer.CurrentCultureIgnoreCase)
                        .ToList()
                    ?? [];
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Loads the latest movements for the date range from the API into the movement list; blank
    /// credentials or any exception leave the current items in place.
    /// </summary>
    private async Task CargarUltimosMovimientosDashboardAsync(
        string codigoUsuario,
        string clave)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(codigoUsuario) ||
                string.IsNullOrWhiteSpace(clave))
            {
                return;
            }

            // Refreshes the query dates again, so this call may use a newer range than the summary
            // if the period changed in between.
            ActualizarFechasConsulta();

            var clienteApi =
                new ClienteApi();

            var movimientos =
                await clienteApi.ObtenerUltimosMovimientosDashboardAsync(
                    codigoUsuario,
                    clave,
                    fechaInicialConsulta,
                    fechaFinalConsulta);

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                cvUltimosMovimientos.ItemsSource =
                    movimientos;
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Shows local movements filtered by the current dates, capped at _maxCantidadMovimientos when
    /// that is positive; zero or negative means no cap.
    /// </summary>
    private async Task CargarUltimosMovimientosLocalesDashboardAsync()
    {
        try
        {
            var movimientos =
                MovimientosLocalStore.ObtenerMovimientosLocalesOperativos();

            var movimientosFiltrados =
                FiltrarMovimientosPorFechaDashboard(
                    movimientos,
                    fechaInicialConsulta,
                    fechaFinalConsulta);

            movimientosFiltrados =
                _maxCantidadMovimientos <= 0
                    ? movimientosFiltrados
                    : movimientosFiltrados
                        .Take(_maxCantidadMovimientos)
                        .ToList();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                cvUltimosMovimientos.ItemsSource =
                    movimientosFiltrados;
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Saves an account list as JSON under a per-user Preferences key after filtering with
    /// EsCuentaDashboardValida and dropping duplicates; an empty result is still written, replacing
    /// any earlier list.
    /// </summary>
    private void GuardarCuentasBancoDashboardEnSeccionUsuario(
        IEnumerable<CuentaBanco> cuentas)
    {
        try
        {
            var codigoUsuarioSeleccionado =
                ObtenerCodigoUsuarioSeguroBackgroundCuentasDashboard();

            if (string.IsNullOrWhiteSpace(codigoUsuarioSeleccionado))
            {
                return;
            }

            // Duplicates share the trimmed "code|database" key compared case-insensitively, and
            // the first one seen is kept; the sort is by alias, or name when alias is blank,
            // ignoring case in the current culture.
            var cuentasListas =
                (cuentas ?? Enumerable.Empty<CuentaBanco>())
                .Where(EsCuentaDashboardValida)
                .GroupBy(
                    p =>
                        (p.Codigo ?? "").Trim() + "|" +
                        (p.BasesDatos ?? "").Trim(),
                    StringComparer.OrdinalIgnoreCase)
                .Select(p => p.First())
                .OrderBy(
                    p =>
                        string.IsNullOrWhiteSpace(p.Alias)
                            ? p.Nombre
                            : p.Alias,
                    StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            var json =
                JsonSerializer.Serialize(
                    cuentasListas);

            // The key comes from the allowed session user or "GLOBAL", not from the user selected
            // on the dashboard.
            Preferences.Default.Set(
                ObtenerLlaveCuentasBancoDashboard(
                    codigoUsuarioSeleccionado),
                json);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Builds accounts from movements for the offline path, saves them, and replaces the displayed
    /// list only when at least one account results.
    /// </summary>
    private void ActualizarCuentasBancoDashboardDesdeMovimientos(
        IEnumerable<MovimientoDashboard> movimientos)
    {
        var cuentasDesdeMovimientos =
            (movimientos ?? Enumerable.Empty<MovimientoDashboard>())
            .Select(ConstruirCuentaBancoDashboardDesdeMovimiento)
            .Where(EsCuentaDashboardValida)
            .GroupBy(
                p =>
                    (p.Codigo ?? "").Trim() + "|" +
                    (p.BasesDatos ?? "").Trim(),
                StringComparer.OrdinalIgnoreCase)
            .Select(p => p.First())
            .OrderBy(
                p =>
                    string.IsNullOrWhiteSpace(p.Alias)
                        ? p.Nombre
                        : p.Alias,
                StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        // Saved even when empty, so an empty local result clears the stored list while the screen
        // keeps its previous accounts.
        GuardarCuentasBancoDashboardEnSeccionUsuario(
            cuentasDesdeMovimientos);

        if (cuentasDesdeMovimientos.Count == 0)
        {
            return;
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            cvCuentas.ItemsSource =
                cuentasDesdeMovimientos;
        });
    }

    /// <summary>
    /// Maps a movement to a minimal account; Alias repeats NombreCuenta so sorting and display use
    /// the account name.
    /// </summary>
    private CuentaBanco ConstruirCuentaBancoDashboardDesdeMovimiento(
        MovimientoDashboard movimiento)
    {
        movimiento ??= new MovimientoDashboard();

        return new CuentaBanco
        {
            Codigo =
                movimiento.Codigo?.Trim() ?? "",

            Nombre =
                movimiento.NombreCuenta?.Trim() ?? "",

            Descripcion =
                "",

            Alias =
                movimiento.NombreCuenta?.Trim() ?? "",

            Hoja =
                "",

            BasesDatos =
                movimiento.BasesDatos?.Trim() ?? ""
        };
    }

    /// <summary>
    /// Accepts an account only with a non-blank code that is not in the excluded code list, a
    /// database not in the excluded list, and a name containing none of the excluded words, with or
    /// without the accent and the space.
    /// </summary>
    private bool EsCuentaDashboardValida(CuentaBanco cuenta)
    {
        cuenta ??= new CuentaBanco();

        var codigo =
            cuenta.Codigo?.Trim() ?? "";

        var nombre =
            cuenta.Nombre?.Trim() ?? "";

        var bd =
            cuenta.BasesDatos?.Trim() ?? "";

        if (string.IsNullOrWhiteSpace(codigo))
        {
            return false;
        }

        var codigos =
            new List<string>
            {
                "CEDX",
                "CENX",
                "PREV",
                "SISC"
            };

        var bds =
            new List<string>
            {
                "DELX",
                "CONX",
                "NOMX"
            };

        // Codes and databases are compared after trimming and ignoring case, so " cedx" is
        // rejected like "CEDX".
        if (codigos.Contains(
                codigo,
                StringComparer.OrdinalIgnoreCase))
        {
            return false;
        }

        if (bds.Contains(
                bd,
                StringComparer.OrdinalIgnoreCase))
        {
            return false;
        }

        return !nombre.Contains(
                "PREVISION",
                StringComparison.OrdinalIgnoreCase)
            && !nombre.Contains(
                "PREVISIÓN",
                StringComparison.OrdinalIgnoreCase)
            && !nombre.Contains(
                "SINSEGURO",
                StringComparison.OrdinalIgnoreCase)
            && !nombre.Contains(
                "SIN SEGURO",
                StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds the Preferences key from the trimmed, uppercased code; " abc " gives
    /// "CuentasBancoDashboard_ABC" and null gives "CuentasBancoDashboard_GLOBAL".
    /// </summary>
    private string ObtenerLlaveCuentasBancoDashboard(
        string codigoUsuario)
    {
        codigoUsuario =
            codigoUsuario
                ?.Trim()
                .ToUpperInvariant() ?? "GLOBAL";

        return $"CuentasBancoDashboard_{codigoUsuario}";
    }

    /// <summary>
    /// The type decides first: "DEP" is always a deposit and "CHQ" never is; any other type falls
    /// back to searching the joined text for the deposit word, with or without the accent.
    /// </summary>
    private bool EsDepositoDashboard(
        MovimientoDashboard movimiento)
    {
        var tipo =
            movimiento?.TipoMovimiento?.Trim().ToUpperInvariant() ?? "";

        if (tipo == "DEP")
        {
            return true;
        }

        if (tipo == "CHQ")
        {
            return false;
        }

        // The text test is independent of EsCargoDashboard's, so a movement of another type whose
        // text contains both a deposit and a cheque word is added to both totals.
        var conceptos =
            ObtenerConceptosMovimientoDashboard(movimiento)
                .ToUpperInvariant();

        return conceptos.Contains("DEPOSITO") ||
               conceptos.Contains("DEPÓSITO");
    }

    /// <summary>
    /// Mirror of EsDepositoDashboard: "CHQ" is always a charge and "DEP" never is; other types are
    /// charges when the joined text mentions a cheque or a debit note, with or without the space.
    /// </summary>
    private bool EsCargoDashboard(
        MovimientoDashboard movimiento)
    {
        var tipo =
            movimiento?.TipoMovimiento?.Trim().ToUpperInvariant() ?? "";

        if (tipo == "CHQ")
        {
            return true;
        }

        if (tipo == "DEP")
        {
            return false;
        }

        var conceptos =
            ObtenerConceptosMovimientoDashboard(movimiento)
                .ToUpperInvariant();

        return conceptos.Contains("CHEQUE") ||
               conceptos.Contains("NOTADEBITO") ||
               conceptos.Contains("NOTA DE DEBITO");
    }

    /// <summary>
    /// Joins the type, description, beneficiary and both concept properties with spaces, treating
    /// null as empty, so a word in any field can match.
    /// </summary>
    private string ObtenerConceptosMovimientoDashboard(
        MovimientoDashboard movimiento)
    {
        return string.Join(
            " ",
            movimiento?.TipoMovimiento ?? "",
            movimiento?.Descripcion ?? "",
            movimiento?.Beneficiario ?? "",
            movimiento?.ConceptoParteFrancés ?? "",
            movimiento?.ConceptoParteFrances ?? "");
    }

    /// <summary>
    /// Picks the first non-zero of Monto and MontoTransaccion, then falls back to the bank charge
    /// or income column depending on whether the movement is a charge.
    /// </summary>
    private decimal ObtenerMontoSeguroMovimientoDashboard(
        MovimientoDashboard movimiento)
    {
        movimiento ??= new MovimientoDashboard();

        if (movimiento.Monto != 0)
        {
            return movimiento.Monto;
        }

        if (movimiento.MontoTransaccion != 0)
        {
            return movimiento.MontoTransaccion;
        }

        // Example: Monto 0, MontoTransaccion 0, type "CHQ", CargoBanco 250 returns 250; with type
        // "DEP" it would return IngresoBanco instead.
        if (EsCargoDashboard(movimiento))
        {
            return movimiento.CargoBanco;
        }

        return movimiento.IngresoBanco;
    }

    /// <summary>
    /// Builds the uppercased "code|database" key used to count distinct accounts; null parts become
    /// empty strings.
    /// </summary>
    private string ObtenerClaveCuentaMovimientoDashboard(
        MovimientoDashboard movimiento)
    {
        var codigo =
            movimiento?.Codigo?.Trim().ToUpperInvariant() ?? "";

        var bd =
            movimiento?.BasesDatos?.Trim().ToUpperInvariant() ?? "";

        return codigo + "|" + bd;
    }

    /// <summary>
    /// On the first call, updates the status panel once and starts a loop that refreshes it every 5
    /// seconds, or 8 in test-data mode; later calls only refresh once, so appearing again does not
    /// start a second loop.
    /// </summary>
    private async Task ObservarConexionAutomaticamenteAsync()
    {
        if (_monitorConexionIniciado)
        {
            await ActualizarEstadoConexionPantallaAsync();
            return;
        }

        await ActualizarEstadoConexionPantallaAsync();

        _monitorConexionIniciado =
            true;

        // The loop runs on a pool thread, so the status method marshals its UI changes to the main
        // thread itself.
        _ = Task.Run(async () =>
        {
            while (_monitorConexionIniciado)
            {
                await Task.Delay(
                    ClienteApi.UsandoDatosPruebaHabilitados
                        ? TimeSpan.FromSeconds(8)
                        : TimeSpan.FromSeconds(5));

                await ActualizarEstadoConexionPantallaAsync();
            }
        });
    }

    /// <summary>
    /// Reads the operating state and shows one of four panel states, checked in order: no network,
    /// probing the server, server reachable, and otherwise not authenticated.
    /// </summary>
    private async Task ActualizarEstadoConexionPantallaAsync()
    {
        var estadoOperativo =
            await ClienteApi.ObtenerEstadoOperativoAsync();

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            // No network wins over every other flag; the error text falls back to a default when
            // UltimoErrorRed is null.
            if (!estadoOperativo.RedDisponible)
            {
                lblEstadoConexion.Text =
                    "Sin red";

                lblDetalleConexion.Text =
                    estadoOperativo.UltimoErrorRed ??
                    "El dispositivo no tiene conexión de red.";

                indicadorConexion.BackgroundColor =
                    Color.FromArgb("#C94A33");

                lblEstadoConexion.TextColor =
                    Color.FromArgb("#8A3C2A");

                pnlEstadoConexion.BackgroundColor =
                    Color.FromArgb("#FCE0D9");

                pnlEstadoConexion.Stroke =
                    Color.FromArgb("#F4B6A7");

                btnReintentarConexion.IsVisible =
                    false;

                return;
            }

            if (estadoOperativo.RedDisponible &&
                estadoOperativo.ProbandoConexionLocal)
            {
                lblEstadoConexion.Text =
                    "Conectando";

                lblDetalleConexion.Text =
                    "Probando conexión con el servidor.";

                indicadorConexion.BackgroundColor =
                    Color.FromArgb("#2B7BD6");

                lblEstadoConexion.TextColor =
                    Color.FromArgb("#123F69");

                pnlEstadoConexion.BackgroundColor =
                    Color.FromArgb("#EAF4FF");

                pnlEstadoConexion.Stroke =
                    Color.FromArgb("#B9D9FA");

                btnReintentarConexion.IsVisible =
                    false;

                return;
            }

            // The label says whether the server is reached over LAN, and the detail names the last
            // source used.
            if (estadoOperativo.ServidorDisponible)
            {
                lblEstadoConexion.Text =
                    estadoOperativo.UsaRespaldoLan
                        ? "Servidor por LAN"
                        : "Conectado";

                lblDetalleConexion.Text =
                    estadoOperativo.UltimaFuente +
                    " disponible.";

                indicadorConexion.BackgroundColor =
                    Color.FromArgb("#2EA44F");

                lblEstadoConexion.TextColor =
                    Color.FromArgb("#244C3A");

                pnlEstadoConexion.BackgroundColor =
                    Color.FromArgb("#EAF7ED");

                pnlEstadoConexion.Stroke =
                    Color.FromArgb("#B8DFC5");

                btnReintentarConexion.IsVisible =
                    false;

                return;
            }

            // Reached when the network is up, no probe is running and the server is not available.
            lblEstadoConexion.Text =
                "Usuario no autenticado";

            lblDetalleConexion.Text =
                estadoOperativo.UltimoErrorAutenticacion ??
                "No se pudo verificar el acceso con el servidor.";

            indicadorConexion.BackgroundColor =
                Color.FromArgb("#C94A33");

            lblEstadoConexion.TextColor =
                Color.FromArgb("#8A3C2A");

            pnlEstadoConexion.BackgroundColor =
                Color.FromArgb("#FCE0D9");

            pnlEstadoConexion.Stroke =
                Color.FromArgb("#F4B6A7");

            // The retry button appears only in this state, and only when the app is not operating
            // offline.
            btnReintentarConexion.IsVisible =
                !estadoOperativo.OperandoSinConexion;
        });
    }

    /// <summary>
    /// Pull-to-refresh clears the interconnection caches but keeps this page's credential and user
    /// caches, then reloads and updates the status panel.
    /// </summary>
    private async void RefreshDashboard_Refreshing(
        object? sender,
        EventArgs e)
    {
        try
        {
            ClienteApi.InvalidarCachesInterconexionTemporales();
            await CargarDashboardAsync();
            await ActualizarEstadoConexionPantallaAsync();
        }
        finally
        {
            // Clears the spinner even if loading throws.
            refreshDashboard.IsRefreshing =
                false;
        }
    }

    private async void BtnReintentarConexion_Clicked(
        object? sender,
        EventArgs e)
    {
        // Every cached credential, user and probe is dropped, so the reload and the panel ask
        // again from scratch.
        InvalidarCachesDashboard();
        ClienteApi.InvalidarCachesInterconexionTemporales();
        await CargarDashboardAsync();
        await ActualizarEstadoConexionPantallaAsync();
    }

    /// <summary>
    /// Opens the movements page with the date parts of the current range as the "FechaInicial" and
    /// "FechaFinal" parameters.
    /// </summary>
    private async void BtnVerMovimientos_Clicked(
        object? sender,
        EventArgs e)
    {
        await Shell.Current.GoToAsync(
            nameof(MovimientosPage),
            true,
            new Dictionary<string, object>
            {
                ["FechaInicial"] =
                    fechaInicialConsulta.Date,

                ["FechaFinal"] =
                    fechaFinalConsulta.Date
            });
    }

    /// <summary>
    /// Delegates to ObtenerRangoPeriodoDashboard; whatever that returns is not used here.
    /// </summary>
    private void ActualizarFechasConsulta()
    {
        ObtenerRangoPeriodoDashboard();
    }

    /// <summary>
    /// Returns login credentials from the cache, then from a recent valid session with a non-blank
    /// password, then from stored credentials; the last two results are cached with the capture
    /// time.
    /// </summary>
    private async Task<(
        string codigoUsuario,
        string clave
    )> ObtenerCredencialesLoginDashboardAsync()
    {
        // A cached value is returned regardless of age; the recency window only applies after
        // InvalidarCachesDashboard clears the cache.
        if (_credencialesLoginDashboardCache.HasValue)
        {
            return _credencialesLoginDashboardCache.Value;
        }

        // The capture time survives InvalidarCachesDashboard, so a retry within
        // TiempoSesionRecienteDashboard of the last capture can take the session credentials.
        var sesionReciente =
            ObtenerSesionReciente(
                () => _credencialesLoginDashboardCapturadasUtc,
                TiempoSesionRecienteDashboard);

        if (sesionReciente &&
            UsuarioSesion.TieneSesionValida())
        {
            var codigoSesion =
                UsuarioSesion.CodigoUsuario?.Trim() ?? "";

            var claveSesion =
                UsuarioSesion.Clave?.Trim() ?? "";

            if (!string.IsNullOrWhiteSpace(claveSesion))
            {
                var respuesta =
                    (codigoUsuario: codigoSesion, clave: claveSesion);

                _credencialesLoginDashboardCache =
                    respuesta;

                _credencialesLoginDashboardCapturadasUtc =
                    DateTime.UtcNow;

                return respuesta;
            }
        }

        // Stored credentials are cached even when blank, so blank values are returned on every
        // load until the caches are cleared.
        var credenciales =
            await ClienteApi.ObtenerCredencialesGuardadasAsync();

        var resultado =
            (
                codigoUsuario:
                    credenciales.CodigoUsuario?.Trim() ?? "",

                clave:
                    credenciales.Clave?.Trim() ?? ""
            );

        _credencialesLoginDashboardCache =
            resultado;

        _credencialesLoginDashboardCapturadasUtc =
            DateTime.UtcNow;

        return resultado;
    }

    /// <summary>
    /// When pull-to-refresh is active its own spinner shows, so the overlay and activity indicator
    /// stay off.
    /// </summary>
    private void IniciarCargaDashboard()
    {
        if (!refreshDashboard.IsRefreshing)
        {
            pnlCarga.IsVisible =
                true;

            activityDashboard.IsRunning =
                true;
        }
    }

    /// <summary>
    /// Clears the cached credentials, allowed user code and user list, but not their capture time.
    /// </summary>
    private void InvalidarCachesDashboard()
    {
        _credencialesLoginDashboardCache =
            null;

        _codigoUsuarioSeguroDashboardCache =
            null;

        _usuariosDashboardCache =
            null;
    }

    /// <summary>
    /// True when a capture has happened and it is no older than the limit; for example, a capture 3
    /// minutes ago with a 5-minute limit gives true, and DateTime.MinValue means nothing was
    /// captured.
    /// </summary>
    private bool ObtenerSesionReciente(
        Func<DateTime> capturaUtc,
        TimeSpan tiempoMaximo)
    {
        var instanteCaptura =
            capturaUtc();

        return instanteCaptura > DateTime.MinValue &&
               (DateTime.UtcNow - instanteCaptura) <= tiempoMaximo;
    }

    /// <summary>
    /// Returns the trimmed selected code only when it appears in the user list ignoring case,
    /// otherwise null; for example, " u01 " against a list with "U01" returns "u01".
    /// </summary>
    private string? ObtenerCodigoUsuarioPermitidoDashboard(
        UsuarioDashboard? usuario)
    {
        if (usuario is null)
        {
            return null;
        }

        var codigoSeleccionado =
            usuario.CodigoOperativo?.Trim();

        if (string.IsNullOrWhiteSpace(codigoSeleccionado))
        {
            return null;
        }

        // Users with blank codes are left out, so they can never match.
        var codigosPermitidos =
            (ObtenerUsuariosDashboard() ?? [])
                .Select(p => p.CodigoOperativo?.Trim())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => p!)
                .ToList();

        var existe =
            codigosPermitidos.Any(p =>
                string.Equals(
                    p,
                    codigoSeleccionado,
                    StringComparison.OrdinalIgnoreCase));

        return existe
            ? codigoSeleccionado
            : null;
    }

    /// <summary>
    /// Resolves the user for the account key once and caches it: a blank session code or one not in
    /// the user list gives "GLOBAL".
    /// </summary>
    private string ObtenerCodigoUsuarioSeguroBackgroundCuentasDashboard()
    {
        if (_codigoUsuarioSeguroDashboardCache is not null)
        {
            return _codigoUsuarioSeguroDashboardCache;
        }

        var codigoSesion =
            UsuarioSesion.CodigoUsuario?.Trim();

        var resultado =
            string.IsNullOrWhiteSpace(codigoSesion)
                ? "GLOBAL"
                : ObtenerCodigoUsuarioPermitidoDashboard(
                    new UsuarioDashboard
                    {
                        CodigoOperativo = codigoSesion
                    }) ?? "GLOBAL";

        _codigoUsuarioSeguroDashboardCache =
            resultado;

        return resultado;
    }

    /// <summary>
    /// Loads the user list once; a null result is cached as an empty list, so no further lookup
    /// happens until InvalidarCachesDashboard clears it.
    /// </summary>
    private IReadOnlyList<UsuarioDashboard> ObtenerUsuariosDashboard()
    {
        _usuariosDashboardCache ??=
            SeleccionUsuarioDashboardService
                .ObtenerUsuarios() ?? [];

        return _usuariosDashboardCache;
    }
}
