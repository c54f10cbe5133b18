/*
 * Checks two start-up paths. The app must end on the login page with the server's companies in the
 * picker. MainPage's counter button must update its text and announce it through the test screen
 * reader.
 */
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Plataforma;
using Xunit;
using static CalviTra.Mobile.Tests.Arnes;

namespace CalviTra.Mobile.Tests;

public class InicioTests
{
    [Fact]
    public Task ElInicioTerminaEnElLoginConLasEmpresasDelServidor() => EjecutarAsync(async ventana =>
    {
        var login = await LoginAsync(ventana);
        var empresas = Campo<Picker>(login, "pckEmpresa");

        Assert.Equal(["Empresa Demo Principal", "Empresa Demo Sucursal"], empresas.Items);
        // The company with Id 2 starts selected.
        Assert.Equal(2, ((ApiEmpresaDto)empresas.SelectedItem).Id);
    });

    [Fact]
    public Task ElContadorDeMainPageCuentaLosClics() => EjecutarAsync(ventana =>
    {
        var pagina = new MainPage();
        var boton = Campo<Button>(pagina, "CounterBtn");

        boton.SendClicked();
        Assert.Equal("Clicked 1 time", boton.Text);

        boton.SendClicked();
        Assert.Equal("Clicked 2 times", boton.Text);
        Assert.Equal("Clicked 2 times", Equipo.LectorPantalla.Anuncios.Last());

        return Task.CompletedTask;
    });
}
