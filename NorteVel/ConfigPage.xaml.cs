/*
 * Shows and edits the stored configuration through the shared database instance. The constructor
 * connects, runs the config setup call and loads the web service address and price flag into the
 * controls. Saving reloads the stored row, copies both control values into it and writes it back,
 * then reports the result.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorteVel.Models;
using NorteVel.DB;

namespace NorteVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : ContentPage
    {
        private DBConnection db = DBConnection.Instance();

        public ConfigPage()
        {
            InitializeComponent();

            db.Connect();
            db.CreateDataBaseConfig();
            Config config = db.SelectConfig();

            txtWebService.Text = config.WebService;
            // The flag is stored as an integer, and any nonzero value shows as checked.
            cbMostraPreco.IsChecked = config.MostraPreco != 0;
        }

        private async void btnSalvar_Clicked(object sender, EventArgs e)
        {
            // Whitespace-only text passes this check.
            if(!String.IsNullOrEmpty(txtWebService.Text))
            {
                // Starts from the stored row and overwrites only the two fields edited here.
                Config config = db.SelectConfig();
                config.WebService = txtWebService.Text;
                // Saving writes back only 1 or 0.
                config.MostraPreco = cbMostraPreco.IsChecked ? 1 : 0;
                if (db.UpdateConfig(config))
                {
                    DependencyService.Get<IMessage>().ShortAlert("Configurações salvas com sucesso.");
                }
                else
                {
                    await DisplayAlert("Erro", "Não foi possível salvar as configurações.", "Ok");
                }
            }
            else
            {
                await DisplayAlert("Erro", "WebService não pode estar vazio", "Ok");
            }
        }
    }
}
