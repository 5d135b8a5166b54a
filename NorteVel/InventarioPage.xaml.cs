/*
 * A Xamarin.Forms stock-count page: a barcode is typed or scanned, looked up through DataService,
 * and the first returned stock item is shown and kept in _estoque. A new quantity can then be sent
 * as an inventory, sum or collection operation, chosen by radio buttons. The quantity box and
 * confirm button stay disabled until a lookup succeeds. A successful submit, a lookup failure or a
 * lookup error clears and locks them again. Quantities are typed and shown with comma decimals
 * (pt-BR) and sent with dot decimals.
 */
using NorteVel.DB;
using NorteVel.Models;
using static NorteVel.Models.Estoque;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorteVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventarioPage : ContentPage
    {
        /// <summary>
        /// Item from the last successful lookup. The confirm button is enabled only after a lookup
        /// assigns it, and btnConfirmar_Clicked writes qtdnova into it before sending.
        /// </summary>
        Unit _estoque = null;
        DataService service;
        public InventarioPage()
        {
            InitializeComponent();
            Config config = DBConnection.Instance().SelectConfig();
            service = new DataService();
            // Starts with input locked and every box empty, so nothing can be confirmed before a
            // product is loaded.
            BloqueiaCampos();
            LimpaCampos();
            // Price and cost boxes show only when the stored flag is exactly 1; any other value
            // hides them.
            MostraPreco(config.MostraPreco == 1);
        }

        private void LiberaCampos()
        {
            txtQtdNova.IsEnabled = true;
            btnConfirmar.IsEnabled = true;
        }
        private void BloqueiaCampos()
        {
            txtQtdNova.IsEnabled = false;
            btnConfirmar.IsEnabled = false;
            txtDescricao.Text = string.Empty;
            txtQtdAtual.Text = string.Empty;
            txtQtdNova.Text = string.Empty;
        }
        private void LimpaCampos()
        {
            txtCodBar.Text = string.Empty;
            txtDescricao.Text = string.Empty;
            txtQtdAtual.Text = string.Empty;
            txtQtdNova.Text = string.Empty;
            txtValor.Text = string.Empty;
            txtCusto.Text = string.Empty;
        }
        private void MostraPreco(bool mostra)
        {
            txtValor.IsVisible = mostra;
            txtCusto.IsVisible = mostra;
        }

        /// <summary>
        /// Looks the product up when the barcode box loses focus; an empty box clears and locks the
        /// form instead of querying.
        /// </summary>
        private async void txtCodBar_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtCodBar.Text))
                {
                    indLoading.IsVisible = true;
                    var result = await service.GetProduto(txtCodBar.Text);
                    if (result.success == 1)
                    {
                        // Only the first entry of estoques is used, even if several are returned.
                        _estoque = result.estoques[0];
                        PreencheProduto(result.estoques[0]);
                        LiberaCampos();
                    }
                    else
                    {
                        BloqueiaCampos();
                    }
                    indLoading.IsVisible = false;
                }
                else
                {
                    LimpaCampos();
                    BloqueiaCampos();
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
                indLoading.IsVisible = false;
                await DisplayAlert("Erro", "WebService não conectado.", "Ok");
                LimpaCampos();
                BloqueiaCampos();
            }
            catch (Exception ex)
            {
                indLoading.IsVisible = false;
                await DisplayAlert("Erro", ex.Message, "Ok");
                LimpaCampos();
                BloqueiaCampos();
            }
        }

        /// <summary>
        /// Converts typed dots to commas as the user types, e.g. "1.5" becomes "1,5". Setting Text
        /// raises this event again, but the second pass finds no dot and changes nothing.
        /// </summary>
        private void txtQtdNova_TextChanged(object sender, TextChangedEventArgs e)
        {
            txtQtdNova.Text = txtQtdNova.Text.Replace(".", ",");
        }

        private async void btnConfirmar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtQtdNova.Text))
                {
                    indLoading.IsVisible = true;
                    // Verifica reports bad input by throwing ArgumentException. The general catch
                    // below shows its message, hides the indicator and leaves the fields filled so
                    // the value can be corrected.
                    Verifica();
                    // Turns the comma decimal back into a dot for the service, e.g. "1,5" is sent
                    // as "1.5".
                    _estoque.qtdnova = txtQtdNova.Text.Replace(",", ".");
                    RespostaService resultPut = null;
                    // Verifica has already thrown if no option is checked, so the final else is
                    // reached only when the collection option is selected.
                    if (rbInventariar.IsChecked)
                    {
                        resultPut = await service.Inventariar(_estoque);
                    }
                    else if (rbSomar.IsChecked)
                    {
                        resultPut = await service.Soma(_estoque);
                    }
                    else
                    {
                        resultPut = await service.Coletar(_estoque);
                    }

                    if (resultPut.success == 1)
                    {
                        BloqueiaCampos();
                        LimpaCampos();
                    }
                    else
                    {
                        // On a rejected operation the fields stay filled and enabled so the user
                        // can retry.
                        await DisplayAlert("Erro", resultPut.message, "Ok");
                    }
                    indLoading.IsVisible = false;
                }
                else
                {
                    await DisplayAlert("Erro", "Quantidade não pode ser vazia.", "Ok");
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
                indLoading.IsVisible = false;
                await DisplayAlert("Erro", "WebService não conectado.", "Ok");
                LimpaCampos();
                BloqueiaCampos();
            }
            catch (Exception ex)
            {
                indLoading.IsVisible = false;
                await DisplayAlert("Erro", ex.Message, "Ok");
            }
        }
        private void Verifica()
        {
            // Strips separators and then requires at least one digit and nothing else: "12,5"
            // becomes "125" and passes, while "1a" and a lone "," fail.
            if (!Regex.IsMatch(txtQtdNova.Text.Replace(",", "").Replace(".", ""), @"^\d+$"))
            {
                throw new ArgumentException("Quantidade deve conter apenas numeros e virgula.");
            }
            // Number of parts minus one is the number of commas, e.g. "1,2,3" splits into 3 parts,
            // giving 2 commas, which is rejected.
            if (txtQtdNova.Text.Split(',').Length - 1 > 1)
            {
                throw new ArgumentException("Quantidade deve conter apenas uma virgula.");
            }
            if (!rbSomar.IsChecked && !rbInventariar.IsChecked && !rbColeta.IsChecked)
            {
                throw new ArgumentException("Escolha o tipo de operação a ser feita");
            }
        }

        /// <summary>
        /// Reads a barcode through the platform scanning service and runs the same lookup as the
        /// focus handler. It clears _estoque first so a failed lookup leaves no earlier item
        /// behind. A cancelled or empty scan does nothing.
        /// </summary>
        async Task OpenScan()
        {
            var scanner = DependencyService.Get<IQrCodeScanningService>();
            var codbar = await scanner.ScanAsync();
            if (!string.IsNullOrEmpty(codbar))
            {
                txtCodBar.Text = codbar;
                try
                {
                    _estoque = null;
                    var resultado = await service.GetProduto(codbar);
                    if (resultado.success == 1)
                    {
                        _estoque = resultado.estoques[0];
                        PreencheProduto(resultado.estoques[0]);
                        LiberaCampos();
                    }
                    else
                    {
                        BloqueiaCampos();
                    }
                }
                catch (System.Net.Http.HttpRequestException)
                {
                    await DisplayAlert("Erro", "WebService não conectado.", "Ok");
                    LimpaCampos();
                    BloqueiaCampos();
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Erro", ex.Message, "Ok");
                    LimpaCampos();
                    BloqueiaCampos();
                }
            }
        }
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            await OpenScan();
        }
        private void PreencheProduto(Unit estoque)
        {
            // The quantity arrives with a dot decimal. It is swapped to a comma and parsed as
            // pt-BR, e.g. "12.5" becomes 12.5 and is shown as "12,500" with three decimals.
            var qtdItem = Convert.ToDouble(estoque.qtd.Replace(".", ","), System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtCodBar.Text = estoque.codbar;
            txtDescricao.Text = estoque.descricao;
            txtQtdAtual.Text = qtdItem.ToString("N3", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            // Commas are dropped as thousands separators and the dot becomes the decimal comma,
            // e.g. "1,234.50" becomes "1234,50", parses to 1234.5 and is shown as "1.234,50". An
            // empty value leaves the box blank.
            txtValor.Text = string.IsNullOrEmpty(estoque.valor) ? "" : (double.Parse(estoque.valor.Replace(",", "").Replace(".", ",").Trim(), System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))).ToString("N2", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
            txtCusto.Text = string.IsNullOrEmpty(estoque.custo) ? "" : (double.Parse(estoque.custo.Replace(",", "").Replace(".", ",").Trim(), System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"))).ToString("N2", System.Globalization.CultureInfo.CreateSpecificCulture("pt-BR"));
        }

        /// <summary>
        /// Picks the quantity label from the first letter of the radio button's text, lowercased:
        /// "i" or "s" gives the new-quantity label, any other letter gives the collection label.
        /// </summary>
        private void rb_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var value = ((RadioButton)sender).Content.ToString().ToLower();
            if (value.StartsWith("i") || value.StartsWith("s"))
            {
                lblQuantidade.Text = "Quantidade Nova:";
            }
            else
            {
                lblQuantidade.Text = "Coleta:";
            }
        }
    }
}
