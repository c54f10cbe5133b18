namespace CalviTra.Mobile.Views;

/// <summary>
/// The window's first page: shows the app name, then hands over to the login page.
/// </summary>
public partial class SplashPage : ContentPage
{
    public SplashPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Queued, so the login page replaces this one once its appearing has finished.
        Dispatcher.Dispatch(App.MostrarLogin);
    }
}
