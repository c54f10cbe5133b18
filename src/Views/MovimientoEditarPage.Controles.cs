/*
 * Builds the movement edit page in code. Shared label and entry styles are registered as page
 * resources, and local helpers build bordered cards, equal-width grids and labeled fields. A fixed
 * header row with return, home and save buttons sits above a scroll view holding five cards and
 * the bottom buttons. Both save buttons share one handler, as do return and cancel.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace CalviTra.Mobile.Views;

public partial class MovimientoEditarPage : ContentPage
{
    // The controls InitializeComponent builds, as a XAML page would name them.
    private Label lblEncabezado = null!;
    private Button btnGuardarSuperior = null!;
    private Label lblAvisoPermisos = null!;
    /// <summary>
    /// Starts hidden; its message goes in lblAvisoPermisos.
    /// </summary>
    private Border pnlAvisoPermisos = null!;
    private Entry txtId = null!;
    private Entry txtFolio = null!;
    private Entry txtSucursal = null!;
    private Entry txtFechaMovimiento = null!;
    private DatePicker dpFechaEjecucion = null!;
    private Entry txtFechaRegistro = null!;
    private Entry txtUsuarioRegistro = null!;
    private Entry txtUsuarioActualizacion = null!;
    private Entry txtBanderaActualizacion = null!;
    /// <summary>
    /// Items show their TextoCompleto property, and a change of selection raises
    /// PckCuentaBanco_SelectedIndexChanged.
    /// </summary>
    private Picker pckCuentaBanco = null!;
    private Entry txtBanco = null!;
    private Entry txtCuenta = null!;
    private Entry txtClabe = null!;
    private Picker pckTipoMovimiento = null!;
    private Picker pckCodigo = null!;
    private Picker pckClasificador = null!;
    private Entry txtReferencia = null!;
    private Entry txtReferenciaBanco = null!;
    private Editor txtConcepto = null!;
    private Editor txtMovimiento = null!;
    private Entry txtDeposito = null!;
    private Entry txtCheques = null!;
    private Entry txtTransito = null!;
    private Entry txtCaja = null!;
    private Entry txtConcilia = null!;
    private Entry txtSaldoCuenta = null!;
    private Entry txtSaldoSistema = null!;
    private Entry txtSaldoBancaLinea = null!;
    private Entry txtDiferencia = null!;
    private Grid pnlSaldosSensibles = null!;
    private CheckBox chkAplicado = null!;
    private CheckBox chkNoIdentificado = null!;
    private CheckBox chkPdfProveedor = null!;
    private CheckBox chkPdfFactura = null!;
    private Entry txtReciboElectronico = null!;
    private Entry txtAsientoContable = null!;
    private Button btnGuardar = null!;

    /// <summary>
    /// Every field above stays null until this runs, so it must come before any use of them.
    /// </summary>
    private void InitializeComponent()
    {
        var colorTexto = Color.FromArgb("#102A43");
        var colorEtiqueta = Color.FromArgb("#334E68");
        var colorBorde = Color.FromArgb("#D9E3ED");
        var colorBordeSelector = Color.FromArgb("#CEDAE6");
        var colorFondoEdicion = Color.FromArgb("#F8FAFC");
        var colorBotonSecundario = Color.FromArgb("#EAF1F8");
        var colorPrincipal = Color.FromArgb("#173F67");

        BackgroundColor = Color.FromArgb("#F4F7FB");
        Title = "Editar movimiento";

        var tituloSeccion = new Style(typeof(Label));
        tituloSeccion.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
        tituloSeccion.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 19d });
        tituloSeccion.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = colorTexto });
        Resources.Add("TituloSeccion", tituloSeccion);

        var etiquetaCampo = new Style(typeof(Label));
        etiquetaCampo.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
        etiquetaCampo.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
        etiquetaCampo.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = colorEtiqueta });
        Resources.Add("EtiquetaCampo", etiquetaCampo);

        var campoLectura = new Style(typeof(Entry));
        campoLectura.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#EEF2F6") });
        campoLectura.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.FromArgb("#52667A") });
        campoLectura.Setters.Add(new Setter { Property = InputView.IsReadOnlyProperty, Value = true });
        Resources.Add("CampoLectura", campoLectura);

        var campoEdicion = new Style(typeof(Entry));
        campoEdicion.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = colorFondoEdicion });
        campoEdicion.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = colorTexto });
        Resources.Add("CampoEdicion", campoEdicion);

        Border Tarjeta(string titulo, params View[] vistas)
        {
            var pila = new VerticalStackLayout { Spacing = 16 };
            pila.Children.Add(new Label { Style = tituloSeccion, Text = titulo });

            foreach (var vista in vistas)
                pila.Children.Add(vista);

            return new Border
            {
                Padding = new Thickness(20),
                BackgroundColor = Colors.White,
                Stroke = new SolidColorBrush(colorBorde),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(19) },
                Content = pila
            };
        }

        Grid Rejilla(int columnas, int filas, params View[] hijos)
        {
            var rejilla = new Grid { ColumnSpacing = 12 };

            for (var i = 0; i < columnas; i++)
                rejilla.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

            if (filas > 0)
            {
                for (var i = 0; i < filas; i++)
                    rejilla.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

                rejilla.RowSpacing = 12;
            }

            foreach (var hijo in hijos)
                rejilla.Children.Add(hijo);

            return rejilla;
        }

        VerticalStackLayout Campo(string texto, View control, double espacio, int fila, int columna)
        {
            var campo = new VerticalStackLayout { Spacing = espacio };
            campo.Children.Add(new Label { Style = etiquetaCampo, Text = texto });
            campo.Children.Add(control);
            Grid.SetRow(campo, fila);
            Grid.SetColumn(campo, columna);
            return campo;
        }

        Picker Selector(string propiedad)
        {
            return new Picker
            {
                ItemDisplayBinding = new Binding(propiedad),
                TextColor = colorTexto
            };
        }

        Border MarcoSelector(Picker selector)
        {
            return new Border
            {
                Padding = new Thickness(10, 2),
                BackgroundColor = colorFondoEdicion,
                Stroke = new SolidColorBrush(colorBordeSelector),
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
                Content = selector
            };
        }

        Editor Nota()
        {
            return new Editor
            {
                AutoSize = EditorAutoSizeOption.TextChanges,
                BackgroundColor = colorFondoEdicion,
                HeightRequest = 100,
                TextColor = colorTexto
            };
        }

        HorizontalStackLayout Opcion(CheckBox casilla, string texto, int columna)
        {
            casilla.Color = colorPrincipal;

            var opcion = new HorizontalStackLayout { Spacing = 8 };
            opcion.Children.Add(casilla);
            opcion.Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Text = texto,
                TextColor = colorEtiqueta
            });
            Grid.SetColumn(opcion, columna);
            return opcion;
        }

        // Encabezado
        var btnRegresarSuperior = new Button
        {
            Padding = new Thickness(16, 9),
            BackgroundColor = colorBotonSecundario,
            CornerRadius = 11,
            FontAttributes = FontAttributes.Bold,
            Text = "Regresar",
            TextColor = colorPrincipal
        };
        btnRegresarSuperior.Clicked += BtnRegresar_Clicked;
        Grid.SetColumn(btnRegresarSuperior, 0);

        lblEncabezado = new Label
        {
            FontSize = 12,
            TextColor = Color.FromArgb("#718096")
        };

        var titulos = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Spacing = 1
        };
        titulos.Children.Add(new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 18,
            Text = "Editar movimiento",
            TextColor = colorTexto
        });
        titulos.Children.Add(lblEncabezado);
        Grid.SetColumn(titulos, 1);

        var btnInicio = new Button
        {
            Padding = new Thickness(16, 9),
            BackgroundColor = colorBotonSecundario,
            CornerRadius = 11,
            FontAttributes = FontAttributes.Bold,
            Text = "Inicio",
            TextColor = colorPrincipal
        };
        btnInicio.Clicked += BtnInicio_Clicked;
        Grid.SetColumn(btnInicio, 2);

        btnGuardarSuperior = new Button
        {
            Padding = new Thickness(18, 9),
            BackgroundColor = colorPrincipal,
            CornerRadius = 11,
            FontAttributes = FontAttributes.Bold,
            Text = "Guardar",
            TextColor = Colors.White
        };
        btnGuardarSuperior.Clicked += BtnGuardar_Clicked;
        Grid.SetColumn(btnGuardarSuperior, 3);

        var barra = new Grid { ColumnSpacing = 12 };
        barra.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        barra.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        barra.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        barra.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        barra.Children.Add(btnRegresarSuperior);
        barra.Children.Add(titulos);
        barra.Children.Add(btnInicio);
        barra.Children.Add(btnGuardarSuperior);

        var encabezado = new Border
        {
            Padding = new Thickness(18, 12),
            BackgroundColor = Colors.White,
            Stroke = new SolidColorBrush(colorBorde),
            StrokeThickness = 1,
            Content = barra
        };
        Grid.SetRow(encabezado, 0);

        // Aviso de permisos
        lblAvisoPermisos = new Label { TextColor = Color.FromArgb("#76570D") };

        pnlAvisoPermisos = new Border
        {
            Padding = new Thickness(14),
            BackgroundColor = Color.FromArgb("#FFF8E8"),
            IsVisible = false,
            Stroke = new SolidColorBrush(Color.FromArgb("#E8D094")),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            Content = lblAvisoPermisos
        };

        // Información general
        txtId = new Entry { Style = campoLectura };
        txtFolio = new Entry { Style = campoEdicion };
        txtSucursal = new Entry { Style = campoLectura };
        txtFechaMovimiento = new Entry { Style = campoLectura };
        dpFechaEjecucion = new DatePicker
        {
            Format = "dd/MM/yyyy",
            TextColor = colorTexto
        };
        txtFechaRegistro = new Entry { Style = campoLectura };
        txtUsuarioRegistro = new Entry { Style = campoLectura };
        txtUsuarioActualizacion = new Entry { Style = campoLectura };
        txtBanderaActualizacion = new Entry { Style = campoLectura };

        var informacionGeneral = Tarjeta(
            "Información general",
            Rejilla(3, 3,
                Campo("ID", txtId, 5, 0, 0),
                Campo("Folio", txtFolio, 5, 0, 1),
                Campo("Sucursal", txtSucursal, 5, 0, 2),
                Campo("Fecha del movimiento", txtFechaMovimiento, 5, 1, 0),
                Campo("Fecha de ejecución", dpFechaEjecucion, 5, 1, 1),
                Campo("Fecha de registro", txtFechaRegistro, 5, 1, 2),
                Campo("Usuario de registro", txtUsuarioRegistro, 5, 2, 0),
                Campo("Usuario de actualización", txtUsuarioActualizacion, 5, 2, 1),
                Campo("Actualizado", txtBanderaActualizacion, 5, 2, 2)));

        // Cuenta bancaria
        pckCuentaBanco = Selector("TextoCompleto");
        pckCuentaBanco.SelectedIndexChanged += PckCuentaBanco_SelectedIndexChanged;

        txtBanco = new Entry { Style = campoLectura };
        txtCuenta = new Entry { Style = campoLectura };
        txtClabe = new Entry { Style = campoLectura };

        var cuentaBancaria = Tarjeta(
            "Cuenta bancaria",
            Campo("Banco y cuenta", MarcoSelector(pckCuentaBanco), 6, 0, 0),
            Rejilla(3, 0,
                Campo("Banco", txtBanco, 5, 0, 0),
                Campo("Cuenta", txtCuenta, 5, 0, 1),
                Campo("CLABE", txtClabe, 5, 0, 2)));

        // Datos del movimiento
        pckTipoMovimiento = Selector("Texto");
        pckCodigo = Selector("TextoCompleto");
        pckClasificador = Selector("Referencia");

        txtReferencia = new Entry { Style = campoEdicion };
        txtReferenciaBanco = new Entry { Style = campoEdicion };
        txtConcepto = Nota();
        txtMovimiento = Nota();

        var datosMovimiento = Tarjeta(
            "Datos del movimiento",
            Rejilla(3, 0,
                Campo("Tipo de movimiento", MarcoSelector(pckTipoMovimiento), 6, 0, 0),
                Campo("Código", MarcoSelector(pckCodigo), 6, 0, 1),
                Campo("Clasificador de referencia", MarcoSelector(pckClasificador), 6, 0, 2)),
            Rejilla(2, 0,
                Campo("Referencia", txtReferencia, 6, 0, 0),
                Campo("Referencia bancaria", txtReferenciaBanco, 6, 0, 1)),
            Campo("Concepto", txtConcepto, 6, 0, 0),
            Campo("Movimiento / observaciones", txtMovimiento, 6, 0, 0));

        // Importes y conciliación
        txtDeposito = new Entry
        {
            Keyboard = Keyboard.Numeric,
            Style = campoEdicion,
            TextColor = Color.FromArgb("#238A43")
        };
        txtCheques = new Entry
        {
            Keyboard = Keyboard.Numeric,
            Style = campoEdicion,
            TextColor = Color.FromArgb("#C13D32")
        };
        txtTransito = new Entry
        {
            Keyboard = Keyboard.Numeric,
            Style = campoEdicion
        };
        txtCaja = new Entry { Style = campoLectura };
        txtConcilia = new Entry { Style = campoLectura };
        txtSaldoCuenta = new Entry { Style = campoLectura };

        txtSaldoSistema = new Entry
        {
            Keyboard = Keyboard.Numeric,
            Style = campoEdicion
        };
        txtSaldoBancaLinea = new Entry { Style = campoLectura };
        txtDiferencia = new Entry { Style = campoLectura };

        pnlSaldosSensibles = Rejilla(3, 0,
            Campo("Saldo sistema", txtSaldoSistema, 6, 0, 0),
            Campo("Saldo banca en línea", txtSaldoBancaLinea, 6, 0, 1),
            Campo("Diferencia", txtDiferencia, 6, 0, 2));

        var importes = Tarjeta(
            "Importes y conciliación",
            Rejilla(3, 2,
                Campo("Depósito", txtDeposito, 6, 0, 0),
                Campo("Cheques / cargo", txtCheques, 6, 0, 1),
                Campo("Tránsito", txtTransito, 6, 0, 2),
                Campo("Caja", txtCaja, 6, 1, 0),
                Campo("Conciliado", txtConcilia, 6, 1, 1),
                Campo("Saldo de la cuenta", txtSaldoCuenta, 6, 1, 2)),
            pnlSaldosSensibles);

        // Estado y documentación
        chkAplicado = new CheckBox();
        chkNoIdentificado = new CheckBox();
        chkPdfProveedor = new CheckBox { IsEnabled = false };
        chkPdfFactura = new CheckBox { IsEnabled = false };

        txtReciboElectronico = new Entry { Style = campoEdicion };
        txtAsientoContable = new Entry { Style = campoEdicion };

        var estado = Tarjeta(
            "Estado y documentación",
            Rejilla(4, 0,
                Opcion(chkAplicado, "Aplicado", 0),
                Opcion(chkNoIdentificado, "No identificado", 1),
                Opcion(chkPdfProveedor, "PDF proveedor", 2),
                Opcion(chkPdfFactura, "PDF factura", 3)),
            Rejilla(2, 0,
                Campo("Número de recibo timbrado", txtReciboElectronico, 6, 0, 0),
                Campo("Asiento contable", txtAsientoContable, 6, 0, 1)));

        // Botones inferiores
        btnGuardar = new Button
        {
            HeightRequest = 56,
            BackgroundColor = colorPrincipal,
            CornerRadius = 15,
            FontAttributes = FontAttributes.Bold,
            FontSize = 16,
            Text = "Guardar cambios",
            TextColor = Colors.White
        };
        btnGuardar.Clicked += BtnGuardar_Clicked;

        var btnCancelar = new Button
        {
            HeightRequest = 50,
            BackgroundColor = colorBotonSecundario,
            CornerRadius = 15,
            FontAttributes = FontAttributes.Bold,
            FontSize = 15,
            Text = "Cancelar y regresar",
            TextColor = colorPrincipal
        };
        btnCancelar.Clicked += BtnRegresar_Clicked;

        var contenido = new VerticalStackLayout
        {
            Padding = new Thickness(22),
            Spacing = 18
        };
        contenido.Children.Add(pnlAvisoPermisos);
        contenido.Children.Add(informacionGeneral);
        contenido.Children.Add(cuentaBancaria);
        contenido.Children.Add(datosMovimiento);
        contenido.Children.Add(importes);
        contenido.Children.Add(estado);
        contenido.Children.Add(btnGuardar);
        contenido.Children.Add(btnCancelar);

        var desplazamiento = new ScrollView { Content = contenido };
        Grid.SetRow(desplazamiento, 1);

        var raiz = new Grid();
        raiz.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        raiz.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        raiz.Children.Add(encabezado);
        raiz.Children.Add(desplazamiento);

        Content = raiz;
    }
}
