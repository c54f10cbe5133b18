/*
 * Validates the edits on this page, copies them into the loaded bank movement, saves it through
 * the movements service and then leaves the page. GuardarAsync checks the four pickers, the
 * concept and the four amounts in order, and stops at the first failure with an alert from
 * MostrarValidacionAsync. The shared _guardando flag and CambiarEstadoGuardado lock the save
 * buttons and pickers while the service call runs. TryObtenerDecimal turns each amount field into
 * a decimal. The navigation handlers pop the page or jump to the dashboard route.
 */
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Services;
using Microsoft.Maui.Controls;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace CalviTra.Mobile.Views;

public partial class MovimientoEditarPage : ContentPage
{
    private async Task GuardarAsync()
    {
        // A null _movimiento means no record is loaded. A true _guardando means a save is still
        // running, so a second tap on either save button is ignored instead of sending the record
        // twice.
        if (_movimiento is null || _guardando)
        {
            return;
        }

        if (pckCuentaBanco.SelectedItem is not CuentaBancoDto cuentaBanco)
        {
            await MostrarValidacionAsync("Selecciona la cuenta bancaria.");
            return;
        }

        if (pckTipoMovimiento.SelectedItem is not TipoMovimientoDto tipoMovimiento)
        {
            await MostrarValidacionAsync("Selecciona el tipo de movimiento.");
            return;
        }

        if (pckCodigo.SelectedItem is not CodigoMovimientoDto codigo)
        {
            await MostrarValidacionAsync("Selecciona el código.");
            return;
        }

        if (pckClasificador.SelectedItem is not ClasificadorReferenciaDto clasificador)
        {
            await MostrarValidacionAsync("Selecciona el clasificador de referencia.");
            return;
        }

        if (string.IsNullOrWhiteSpace(txtConcepto.Text))
        {
            await MostrarValidacionAsync("Captura el concepto.");
            txtConcepto.Focus();
            return;
        }

        // A blank amount field counts as zero here, so only text that cannot be parsed stops the
        // save.
        if (!TryObtenerDecimal(txtDeposito.Text, out var deposito))
        {
            await MostrarValidacionAsync("El depósito no tiene un importe válido.");
            return;
        }

        if (!TryObtenerDecimal(txtCheques.Text, out var cheques))
        {
            await MostrarValidacionAsync("El importe de cheques o cargo no es válido.");
            return;
        }

        if (!TryObtenerDecimal(txtTransito.Text, out var transito))
        {
            await MostrarValidacionAsync("El importe en tránsito no es válido.");
            return;
        }

        if (!TryObtenerDecimal(txtSaldoSistema.Text, out var saldoSistema))
        {
            await MostrarValidacionAsync("El saldo del sistema no es válido.");
            return;
        }

        // Neither deposit nor charge may be negative, and exactly one of them must be positive.
        if (deposito < 0 || cheques < 0)
        {
            await MostrarValidacionAsync("El depósito y los cheques/cargo no pueden ser negativos.");
            return;
        }

        if (deposito > 0 && cheques > 0)
        {
            await MostrarValidacionAsync("Un movimiento no puede tener depósito y cheques/cargo al mismo tiempo.");
            return;
        }

        // With deposito 0 and cheques 0 the save stops here. With deposito 150 and cheques 0 the
        // movement passes all three checks.
        if (deposito <= 0 && cheques <= 0)
        {
            await MostrarValidacionAsync("Captura un depósito o un cheque/cargo.");
            return;
        }

        // The edited values are written into _movimiento before the service call. If the save
        // fails, the object keeps these values and a retry sends them again.
        _movimiento.Folio = txtFolio.Text?.Trim() ?? string.Empty;
        _movimiento.CuentaBancoId = cuentaBanco.Id;
        _movimiento.Banco = cuentaBanco.Banco;
        _movimiento.CuentaBanco = cuentaBanco.Cuenta;
        _movimiento.Clabe = cuentaBanco.Clabe;
        _movimiento.Sucursal = cuentaBanco.Sucursal;
        // If the date picker has no value, the previous execution date is kept.
        _movimiento.FechaEjecucion = dpFechaEjecucion.Date ?? _movimiento.FechaEjecucion;
        _movimiento.MovimientoId = tipoMovimiento.Id;
        _movimiento.TipoMovimiento = tipoMovimiento.Texto;
        _movimiento.CodigoId = codigo.Id;
        _movimiento.Codigo = codigo.Codigo;
        _movimiento.ReferenciasId = clasificador.Id;
        _movimiento.ClasificadorReferencia = clasificador.Referencia;
        _movimiento.Referencia = txtReferencia.Text?.Trim() ?? string.Empty;
        _movimiento.ReferenciaBanco = txtReferenciaBanco.Text?.Trim() ?? string.Empty;
        _movimiento.Concepto = txtConcepto.Text?.Trim() ?? string.Empty;
        _movimiento.Movimiento = txtMovimiento.Text?.Trim() ?? string.Empty;
        _movimiento.Deposito = deposito;
        _movimiento.Cheques = cheques;
        _movimiento.Transito = transito;
        _movimiento.SaldoSistema = saldoSistema;
        _movimiento.Aplicado = chkAplicado.IsChecked;
        _movimiento.NoIdentificado = chkNoIdentificado.IsChecked;
        _movimiento.ReciboElectronico = txtReciboElectronico.Text?.Trim() ?? string.Empty;
        _movimiento.AsientoContable = txtAsientoContable.Text?.Trim() ?? string.Empty;
        // When there is no session user, the update user is saved as an empty string.
        _movimiento.UsuarioActualizacion = SesionActual.Usuario?.Login ?? string.Empty;
        _movimiento.BanderaActualizacion = true;

        try
        {
            // The flag is set inside the try block so the finally block always clears it and
            // unlocks the controls, even after an early return or an exception.
            _guardando = true;
            CambiarEstadoGuardado(true);

            var actualizado = await _movimientosService.GuardarAsync(_movimiento);
            // A false result leaves the page open with the edits intact so the user can try again.
            if (!actualizado)
            {
                await DisplayAlert("Movimiento", "No fue posible guardar los cambios.", "Aceptar");
                return;
            }

            await DisplayAlert("Movimiento actualizado", "Los cambios se guardaron correctamente.", "Aceptar");
            await RegresarAsync();
        }
        catch (HttpRequestException ex)
        {
            // Errors from the HTTP call get their own message. Any other exception falls through
            // to the general catch below.
            await DisplayAlert("Movimiento", $"La API rechazó la actualización. {ex.Message}", "Aceptar");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Movimiento", $"No fue posible guardar los cambios. {ex.Message}", "Aceptar");
        }
        finally
        {
            CambiarEstadoGuardado(false);
            _guardando = false;
        }
    }

    /// <summary>
    /// This only toggles the two save buttons. CambiarEstadoGuardado also locks the pickers, and
    /// neither method touches the text fields or checkboxes.
    /// </summary>
    private void CambiarEstadoCarga(bool cargando)
    {
        btnGuardar.IsEnabled = !cargando;
        btnGuardarSuperior.IsEnabled = !cargando;
    }

    private void CambiarEstadoGuardado(bool guardando)
    {
        btnGuardar.IsEnabled = !guardando;
        btnGuardarSuperior.IsEnabled = !guardando;
        pckCuentaBanco.IsEnabled = !guardando;
        pckTipoMovimiento.IsEnabled = !guardando;
        pckCodigo.IsEnabled = !guardando;
        pckClasificador.IsEnabled = !guardando;
    }

    private static bool TryObtenerDecimal(string? texto, out decimal resultado)
    {
        var limpio = texto?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(limpio))
        {
            resultado = 0;
            return true;
        }

        // The es-MX culture is tried first and the invariant culture second, so text that es-MX
        // rejects can still parse. NumberStyles.Any allows signs, parentheses, currency symbols
        // and thousands separators. For example, "(50)" gives -50, which GuardarAsync then rejects
        // as negative for the deposit and charge fields.
        return decimal.TryParse(limpio, NumberStyles.Any, CultureInfo.GetCultureInfo("es-MX"), out resultado)
            || decimal.TryParse(limpio, NumberStyles.Any, CultureInfo.InvariantCulture, out resultado);
    }

    private async Task MostrarValidacionAsync(string mensaje)
    {
        await DisplayAlert("Validación", mensaje, "Aceptar");
    }

    /// <summary>
    /// Goes back without saving, and the edits in the controls are discarded.
    /// </summary>
    private async void BtnRegresar_Clicked(object sender, EventArgs e)
    {
        await RegresarAsync();
    }

    private async void BtnInicio_Clicked(object sender, EventArgs e)
    {
        // The "//" prefix makes this an absolute Shell route to the dashboard rather than a push
        // onto the current stack.
        await Shell.Current.GoToAsync("//Dashboard");
    }

    private async Task RegresarAsync()
    {
        await Navigation.PopAsync();
    }
}
