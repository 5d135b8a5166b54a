/*
 * Runs the main screen with a side menu whose buttons swap the detail page, and locks or unlocks
 * the inventory entry depending on whether a user code is saved in Config. The constructor opens
 * the database and ensures the Config table exists before OnAppearing reads it. Login takes place
 * on LoginPage, which is pushed onto the navigation stack. Logout clears the stored user and locks
 * the menu again.
 */
using NorteVel.DB;
using System;
using Xamarin.Forms;

namespace NorteVel
{
    public partial class MainPage : MasterDetailPage
    {
        public DBConnection db = DBConnection.Instance();
        
        public MainPage()
        {
            this.InitializeComponent();
            this.db.Connect();
            this.db.CreateDataBaseConfig();
            // InventarioPage is only the initial detail; OnAppearing replaces it with LogoPage
            // when no user is stored.
            this.Detail = new NavigationPage(new InventarioPage());
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var config = this.db.SelectConfig();
            
            // A default row leaves CodUsu null and logout stores an empty string, so both cases
            // count as logged out.
            if (!string.IsNullOrEmpty(config.CodUsu))
            {
                this.LiberaAplicativo();
            }
            else
            {
                this.BloqueiaAplicativo();
            }
        }
        
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so it does nothing.
            return true;
        }
        
        private void BloqueiaAplicativo()
        {
            this.Detail = new NavigationPage(new LogoPage());
            this.lblUsuario.Text = string.Empty;
            this.btnEntrar.IsEnabled = true;
            this.btnEntrar.IsVisible = true;
            this.btnSair.IsEnabled = false;
            this.btnSair.IsVisible = false;           
            this.btnInventario.IsEnabled = false;
        }
        
        private void LiberaAplicativo()
        {
            // Re-reads the row so the name shown is the one currently stored.
            var config = this.db.SelectConfig();
            this.lblUsuario.Text = config.Nome;
            this.btnEntrar.IsEnabled = false;
            this.btnEntrar.IsVisible = false;
            this.btnSair.IsEnabled = true;
            this.btnSair.IsVisible = true;
            this.btnInventario.IsEnabled = true;
        }
        
        private async void btnEntrar_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new LoginPage());
        }
        
        private void btnSair_Clicked(object sender, EventArgs e)
        {
            var config = this.db.SelectConfig();
            config.Nome = string.Empty;
            config.CodUsu = string.Empty;
            // The menu locks only if the cleared row was saved; otherwise it stays unlocked and an
            // alert is shown.
            if (this.db.UpdateConfig(config))
            {
                this.BloqueiaAplicativo();
            }
            else
            {
                this.DisplayAlert("Erro", "Não foi possível salvar as configurações.", "Ok");
            }
        }

        private void btnInventario_Clicked(object sender, EventArgs e)
        {
            this.Detail = new NavigationPage(new InventarioPage());
            // Closing the menu drawer shows the newly chosen page.
            this.IsPresented = false;
        }

        private void btnConfig_Clicked(object sender, EventArgs e)
        {
            this.Detail = new NavigationPage(new ConfigPage());
            this.IsPresented = false;
        }
    }
}
