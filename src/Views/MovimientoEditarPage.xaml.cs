/*
 * Lets a user view and edit one bank movement, looked up by its id. When the page first appears,
 * it loads four picker catalogs and the movement itself in parallel. It fills the on-screen fields
 * from the movement and selects the matching picker entries. It then limits editing according to
 * the session user's access flag. The _cargandoControles flag stays set for the whole load, so
 * picker change events raised by filling the pickers do not overwrite values taken from the
 * movement.
 */
using System.Globalization;
using System.Net.Http;
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Services;
using Microsoft.Extensions.DependencyInjection;

namespace CalviTra.Mobile.Views;

public partial class MovimientoEditarPage : ContentPage
{
    /// <summary>
    /// Both services are resolved once in the constructor from the application's service container,
    /// rather than being passed in.
    /// </summary>
    private readonly ApiCatalogosService _catalogosService;
    private readonly ApiMovimientosService _movimientosService;
    private readonly int _movimientoId;

    /// <summary>
    /// Stays null until a load succeeds. OnAppearing uses this to decide whether to load, and the
    /// display and permission methods return early while it is null.
    /// </summary>
    private MovimientoDto? _movimiento;

    /// <summary>
    /// Each list is sorted in CargarAsync and then used as a picker's ItemsSource, so an index into
    /// a list is also that picker's SelectedIndex.
    /// </summary>
    private List<TipoMovimientoDto> _tipos = new();
    private List<CodigoMovimientoDto> _codigos = new();
    private List<ClasificadorReferenciaDto> _clasificadores = new();
    private List<CuentaBancoDto> _cuentas = new();

    /// <summary>
    /// While true, PckCuentaBanco_SelectedIndexChanged ignores selection changes caused by the code
    /// itself.
    /// </summary>
    private bool _cargandoControles = false;
    private bool _guardando = false;

    public MovimientoEditarPage(int movimientoId)
    {
        InitializeComponent();

        // A zero or negative id is rejected before any service lookup happens.
        if (movimientoId <= 0)
            throw new ArgumentOutOfRangeException(nameof(movimientoId));

        _movimientoId = movimientoId;

        // Throws if the application's service provider is not available when the page is created.
        var services = IPlatformApplication.Current?.Services;

        if (services is null)
            throw new InvalidOperationException(
                "No fue posible obtener los servicios de la aplicación."
            );

        _catalogosService =
            services.GetRequiredService<ApiCatalogosService>();

        _movimientosService =
            services.GetRequiredService<ApiMovimientosService>();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Loads only while no movement is held, so coming back to the page keeps the user's edits.
        // After a failed load, the next appearance tries again.
        if (_movimiento is not null)
            return;

        await CargarAsync();
    }

    private async Task CargarAsync()
    {
        try
        {
            // The flag is set before any picker is touched, and the finally block clears it only
            // after the selections in CargarMovimientoEnPantalla have been made.
            _cargandoControles = true;
            CambiarEstadoCarga(true);

            // All five requests start before any is awaited, so they run concurrently.
            var tareaTipos = _catalogosService.ObtenerTiposMovimientoAsync();
            var tareaCodigos = _catalogosService.ObtenerCodigosAsync();
            var tareaClasificadores = _catalogosService.ObtenerClasificadoresAsync();
            var tareaCuentas = _catalogosService.ObtenerCuentasAsync();
            var tareaMovimiento = _movimientosService.ObtenerPorIdAsync(_movimientoId);

            // If any task faults, WhenAll throws and one of the catch blocks below handles it.
            // Otherwise every .Result read below is already complete and does not block.
            await Task.WhenAll(
                tareaTipos,
                tareaCodigos,
                tareaClasificadores,
                tareaCuentas,
                tareaMovimiento
            );

            // Movement types with an id of zero or less are dropped before sorting, so they never
            // appear in the picker.
            _tipos = tareaTipos.Result
                .Where(item => item.Id > 0)
                .OrderBy(item => item.Texto)
                .ToList();

            _codigos = tareaCodigos.Result
                .OrderBy(item => item.Codigo)
                .ToList();

            _clasificadores = tareaClasificadores.Result
                .OrderBy(item => item.Referencia)
                .ToList();

            // Accounts are ordered by bank and then by account, so accounts of the same bank stay
            // grouped together.
            _cuentas = tareaCuentas.Result
                .OrderBy(item => item.Banco)
                .ThenBy(item => item.Cuenta)
                .ToList();

            pckTipoMovimiento.ItemsSource = _tipos;
            pckCodigo.ItemsSource = _codigos;
            pckClasificador.ItemsSource = _clasificadores;
            pckCuentaBanco.ItemsSource = _cuentas;

            _movimiento = tareaMovimiento.Result;

            // A null result shows an alert and navigates back without filling any field.
            if (_movimiento is null)
            {
                await DisplayAlert(
                    "Movimiento",
                    "No fue posible localizar el movimiento solicitado.",
                    "Aceptar"
                );

                await RegresarAsync();
                return;
            }

            CargarMovimientoEnPantalla();
            AplicarPermisos();
        }
        catch (HttpRequestException ex)
        {
            await DisplayAlert(
                "Movimiento",
                $"La API no pudo cargar el movimiento. {ex.Message}",
                "Aceptar"
            );
        }
        catch (Exception ex)
        {
            await DisplayAlert(
                "Movimiento",
                $"No fue posible cargar la información. {ex.Message}",
                "Aceptar"
            );
        }
        finally
        {
            // Runs on success, on failure and after the early return, so the loading state is
            // always switched off.
            _cargandoControles = false;
            CambiarEstadoCarga(false);
        }
    }

    private void CargarMovimientoEnPantalla()
    {
        if (_movimiento is null)
            return;

        // The es-MX culture is used for dates and currency text. For example, C2 turns 1234.5 into
        // $1,234.50.
        var cultura = CultureInfo.GetCultureInfo("es-MX");

        lblEncabezado.Text =
            $"{_movimiento.Banco} · {_movimiento.CuentaBanco} · " +
            $"ID {_movimiento.Id}";

        txtId.Text =
            _movimiento.Id.ToString(CultureInfo.InvariantCulture);

        txtFolio.Text = _movimiento.Folio;
        txtSucursal.Text = _movimiento.Sucursal;
        txtFechaMovimiento.Text = _movimiento.FechaTexto;

        // An unset execution date (default DateTime) falls back to the movement date, so the date
        // picker never shows the minimum date.
        dpFechaEjecucion.Date =
            _movimiento.FechaEjecucion == default
                ? _movimiento.FechaMovimiento
                : _movimiento.FechaEjecucion;

        // A null registration date leaves the field empty instead of showing a formatted value.
        txtFechaRegistro.Text =
            _movimiento.FechaRegistro?.ToString("dd/MM/yyyy HH:mm", cultura)
            ?? string.Empty;

        txtUsuarioRegistro.Text = _movimiento.Usuario;
        txtUsuarioActualizacion.Text = _movimiento.UsuarioActualizacion;
        txtBanderaActualizacion.Text =
            _movimiento.BanderaActualizacion ? "Sí" : "No";

        txtBanco.Text = _movimiento.Banco;
        txtCuenta.Text = _movimiento.CuentaBanco;
        txtClabe.Text = _movimiento.Clabe;

        txtReferencia.Text = _movimiento.Referencia;
        txtReferenciaBanco.Text = _movimiento.ReferenciaBanco;
        txtConcepto.Text = _movimiento.Concepto;
        txtMovimiento.Text = _movimiento.Movimiento;

        // Editable amounts use invariant "0.00" with no currency symbol or grouping, so 1234.5
        // becomes 1234.50. Caja and Concilia below use es-MX currency text instead.
        txtDeposito.Text =
            _movimiento.Deposito.ToString("0.00", CultureInfo.InvariantCulture);

        txtCheques.Text =
            _movimiento.Cheques.ToString("0.00", CultureInfo.InvariantCulture);

        txtTransito.Text =
            _movimiento.Transito.ToString("0.00", CultureInfo.InvariantCulture);

        txtCaja.Text = _movimiento.Caja.ToString("C2", cultura);
        txtConcilia.Text = _movimiento.Concilia.ToString("C2", cultura);

        // The account balance comes from the loaded account catalog, matched by CuentaBancoId. If
        // no account matches, the field is left empty.
        var cuenta = _cuentas.FirstOrDefault(item =>
            item.Id == _movimiento.CuentaBancoId);

        txtSaldoCuenta.Text =
            cuenta is null
                ? string.Empty
                : cuenta.Saldo.ToString("C2", cultura);

        txtSaldoSistema.Text =
            _movimiento.SaldoSistema.ToString("0.00", CultureInfo.InvariantCulture);

        txtSaldoBancaLinea.Text = _movimiento.SaldoBancaLineaTexto;
        txtDiferencia.Text = _movimiento.DiferenciaSaldoTexto;

        chkAplicado.IsChecked = _movimiento.Aplicado;
        chkNoIdentificado.IsChecked = _movimiento.NoIdentificado;
        chkPdfProveedor.IsChecked = _movimiento.TienePdfProveedor;
        chkPdfFactura.IsChecked = _movimiento.TienePdfFactura;

        txtReciboElectronico.Text = _movimiento.ReciboElectronico;
        txtAsientoContable.Text = _movimiento.AsientoContable;

        // The pickers are selected last, while _cargandoControles is still true, so their change
        // events cannot replace the bank, account, CLABE, branch or balance just written from the
        // movement.
        SeleccionarCuenta(_movimiento.CuentaBancoId);
        SeleccionarTipo(_movimiento.MovimientoId);
        SeleccionarCodigo(_movimiento.CodigoId);
        SeleccionarClasificador(_movimiento.ReferenciasId);
    }

    private void SeleccionarCuenta(int id)
    {
        // FindIndex returns -1 when no item has the id, which leaves the picker with no selection.
        pckCuentaBanco.SelectedIndex =
            _cuentas.FindIndex(item => item.Id == id);
    }

    private void SeleccionarTipo(int id)
    {
        pckTipoMovimiento.SelectedIndex =
            _tipos.FindIndex(item => item.Id == id);
    }

    private void SeleccionarCodigo(int id)
    {
        pckCodigo.SelectedIndex =
            _codigos.FindIndex(item => item.Id == id);
    }

    private void SeleccionarClasificador(int id)
    {
        pckClasificador.SelectedIndex =
            _clasificadores.FindIndex(item => item.Id == id);
    }

    /// <summary>
    /// Runs only after a successful load. A missing user or flag counts as an empty flag, which
    /// matches none of the values below, so editing is blocked.
    /// </summary>
    private void AplicarPermisos()
    {
        if (_movimiento is null)
            return;

        var bandera =
            SesionActual.Usuario?.BanderaAcceso ?? string.Empty;

        // Only the flags "2", "4" and "6" start out able to edit.
        var puedeEditar =
            bandera == "2" ||
            bandera == "4" ||
            bandera == "6";

        // Flag "4" keeps edit rights only when the movement's Sucursal is "Salamanca", compared
        // without regard to case.
        if (bandera == "4" &&
            !_movimiento.Sucursal.Equals(
                "Salamanca",
                StringComparison.OrdinalIgnoreCase))
        {
            puedeEditar = false;
            MostrarAviso(
                "El perfil Salamanca únicamente puede editar movimientos de cuentas asignadas a Salamanca."
            );
        }

        if (bandera == "5")
        {
            puedeEditar = false;
            MostrarAviso(
                "El perfil Lectura1 tiene acceso únicamente de consulta."
            );
        }

        // Flag "6" can still edit, but the sensitive balances panel is hidden.
        if (bandera == "6")
        {
            pnlSaldosSensibles.IsVisible = false;
            MostrarAviso(
                "El perfil Captura puede actualizar el movimiento, pero los saldos sensibles permanecen ocultos."
            );
        }

        // Controls are locked only after all the checks above, so a notice can be shown and
        // editing still stay enabled.
        if (!puedeEditar)
            BloquearEdicion();
    }

    /// <summary>
    /// Disables pickers, the date picker and the two checkboxes, makes the text fields read-only,
    /// and hides both save buttons.
    /// </summary>
    private void BloquearEdicion()
    {
        pckCuentaBanco.IsEnabled = false;
        pckTipoMovimiento.IsEnabled = false;
        pckCodigo.IsEnabled = false;
        pckClasificador.IsEnabled = false;
        dpFechaEjecucion.IsEnabled = false;

        txtFolio.IsReadOnly = true;
        txtReferencia.IsReadOnly = true;
        txtReferenciaBanco.IsReadOnly = true;
        txtConcepto.IsReadOnly = true;
        txtMovimiento.IsReadOnly = true;
        txtDeposito.IsReadOnly = true;
        txtCheques.IsReadOnly = true;
        txtTransito.IsReadOnly = true;
        txtSaldoSistema.IsReadOnly = true;
        txtReciboElectronico.IsReadOnly = true;
        txtAsientoContable.IsReadOnly = true;

        chkAplicado.IsEnabled = false;
        chkNoIdentificado.IsEnabled = false;

        btnGuardar.IsVisible = false;
        btnGuardarSuperior.IsVisible = false;
    }

    /// <summary>
    /// Each call replaces the previous notice, so only the last message set is shown.
    /// </summary>
    private void MostrarAviso(string mensaje)
    {
        lblAvisoPermisos.Text = mensaje;
        pnlAvisoPermisos.IsVisible = true;
    }

    private void PckCuentaBanco_SelectedIndexChanged(
        object? sender,
        EventArgs e)
    {
        // Skips selection changes made while loading, so only the user's own picks copy account
        // data into the fields.
        if (_cargandoControles)
            return;

        // A cleared selection gives null here, and the fields are then left as they are.
        var cuenta =
            pckCuentaBanco.SelectedItem as CuentaBancoDto;

        if (cuenta is null)
            return;

        var cultura = CultureInfo.GetCultureInfo("es-MX");

        txtBanco.Text = cuenta.Banco;
        txtCuenta.Text = cuenta.Cuenta;
        txtClabe.Text = cuenta.Clabe;
        // Choosing an account also overwrites the branch field with the account's Sucursal.
        txtSucursal.Text = cuenta.Sucursal;
        txtSaldoCuenta.Text = cuenta.Saldo.ToString("C2", cultura);
    }

    private async void BtnGuardar_Clicked(
        object? sender,
        EventArgs e)
    {
        // Awaited inside an async void handler, the form used by UI events.
        await GuardarAsync();
    }
}
