using CalviTra.Mobile.Helpers;
using CalviTra.Mobile.Models;
using CalviTra.Mobile.Services;
using Microsoft.Maui.ApplicationModel;

namespace CalviTra.Mobile.Views;

public partial class DashboardPage : ContentPage
{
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
}
