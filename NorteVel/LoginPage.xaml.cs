/*
 * Checks a user code and password against a web service and, on success, copies the returned user
 * code and name into the local settings record before leaving the page. The constructor prepares
 * the database through the DBConnection instance, so the click handler can read and update the
 * settings. Each failure hides the loading indicator and shows an alert.
 */
using NorteVel.DB;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorteVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public DataService service;
        public DBConnection db = DBConnection.Instance();
        public LoginPage()
        {
            InitializeComponent();
            // These calls run once, before any click, because the handler reads and updates the
            // settings through db.
            db.Connect();
            db.CreateDataBaseConfig();
            service = new DataService();
        }

        private async void btnConfirmar_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If either field is empty, only the alert is shown and the service is never
                // called.
                if(!string.IsNullOrEmpty(txtCodigo.Text) && !string.IsNullOrEmpty(txtSenha.Text))
                {
                    indLoading.IsVisible = true;
                    var usuario = await service.GetUsuario(txtCodigo.Text, txtSenha.Text);
                    // A success value of 1 means a valid login; any other value is treated as a
                    // wrong code or password.
                    if (usuario.success == 1)
                    {
                        var config = db.SelectConfig();
                        // Only the first entry of the returned usuarios list is copied into the
                        // settings.
                        config.CodUsu = usuario.usuarios[0].codusu;
                        config.Nome = usuario.usuarios[0].nome;
                        if (!db.UpdateConfig(config))
                        {
                            // Throwing sends the message to the general catch below, so the page
                            // stays open.
                            throw new Exception("Não foi possível salvar as configurações.");
                        }
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Login", "Codigo ou senha incorreto, verifique e tente novamente.", "Ok");
                    }
                    indLoading.IsVisible = false;
                }
                else
                {
                    await DisplayAlert("Login", "Os campos não podem estar vazios.", "Ok");
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
                // An HttpRequestException raised in the try block is reported as the web service
                // being unreachable.
                indLoading.IsVisible = false;
                await DisplayAlert("Erro", "WebService não conectado.", "Ok");
            }
            catch (Exception ex)
            {
                // Any other failure, such as an empty usuarios list or an error from the settings
                // database, hides the indicator and shows its message.
                indLoading.IsVisible = false;
                await DisplayAlert("Erro", ex.Message, "Ok");
            }
        }
    }
}
