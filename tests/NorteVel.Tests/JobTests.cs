/*
 * Runs the app end to end. Each Run builds a new Phone, which starts a fresh App, feeds it
 * commands, and returns every line the phone wrote. The tests check show listings, alert and toast
 * lines, and the Config row read back from the local database. One StockService, started once on a
 * free port, serves every test and keeps stock changes in memory, so a row changed by one test
 * stays changed for later ones. The constructor empties Config and points it at that service, and
 * any setting a test needs must be stored before the Run that needs it.
 */
using NorteVel.DB;
using NorteVel.Models;
using PhoneHost;
using System.IO;
using System.Net;
using System.Net.Sockets;
using WebService;
using Xunit;

namespace NorteVel.Tests
{
    // Drives the app as its user does, on the phone stand-in, against the web service stand-in.
    public class JobTests
    {
        /// <summary>
        /// Picked before the service below, since static fields initialize in text order and the
        /// service constructor needs this port.
        /// </summary>
        static readonly int port = FreePort();
        /// <summary>
        /// Built once for the class; its constructor starts listening on the port, so each Phone's
        /// app can reach it, and stock it changes stays changed until the process ends.
        /// </summary>
        static readonly StockService service = new StockService(port);
        readonly DBConnection db = DBConnection.Instance();

        public JobTests()
        {
            // xUnit makes a new instance for each test, so this reset runs before every test.
            db.Connect();
            db.CreateDataBaseConfig();
            // Emptying Config drops any user, flag or address a previous test stored; the Store
            // call below then writes the address back.
            db.connection.DeleteAll<Config>();
            // StockService picks its answer by the last URL segment only, so the du/inventario/
            // path is accepted as is; the port ties the app to this class's service.
            Store(config => config.WebService = $"127.0.0.1:{port}/du/inventario/");
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port; stopping the listener releases
            // it for the caller to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>
        /// Reads the stored Config, applies one change and writes it back, so the other stored
        /// fields keep their values.
        /// </summary>
        void Store(System.Action<Config> change)
        {
            var config = db.SelectConfig();
            change(config);
            db.UpdateConfig(config);
        }

        /// <summary>
        /// Stores a user as a successful login would, so a test can begin on the unlocked screen
        /// without going through LoginPage.
        /// </summary>
        void LoggedIn() => Store(config => { config.CodUsu = "1"; config.Nome = "Maria Souza"; });

        static string Run(params string[] commands)
        {
            var output = new StringWriter();
            // A new Phone per call starts a new App, which is how a test sees settings stored
            // between two Runs.
            var phone = new Phone(output);
            foreach (var command in commands)
            {
                // Phone.Run catches command failures and writes them as error lines, so a bad
                // command shows up in the output instead of throwing here.
                phone.Run(command);
            }
            return output.ToString();
        }

        [Fact]
        public void StartIsLockedWithoutUserAndUnlockedWithStoredUser()
        {
            // With Config just emptied there is no user, so the app opens on LogoPage inside
            // MainPage, with Inventario disabled and Sair hidden.
            var locked = Run("show");
            Assert.Contains("page: MainPage > LogoPage", locked);
            // The trailing newline asserts that no [disabled] or [hidden] mark follows the text,
            // so the view is enabled and visible.
            Assert.Contains("btnInventario: Inventario [disabled]\n", locked);
            Assert.Contains("btnEntrar: Entrar\n", locked);
            Assert.Contains("btnSair: Sair [disabled] [hidden]", locked);

            // The user is stored between the two Runs, so only the second app, started afresh,
            // sees it and opens InventarioPage.
            LoggedIn();
            var unlocked = Run("show");
            Assert.Contains("page: MainPage > InventarioPage", unlocked);
            Assert.Contains("btnInventario: Inventario\n", unlocked);
            Assert.Contains("btnEntrar: Entrar [disabled] [hidden]", unlocked);
            Assert.Contains("lblUsuario: Maria Souza", unlocked);
        }

        [Fact]
        public void SettingsAreSavedAndAnEmptyAddressIsRefused()
        {
            // The check box starts unchecked, so one tap turns it on and the saved flag is 1.
            var output = Run("tap btnConfig", "type txtWebService 127.0.0.1:9/ws/", "tap cbMostraPreco", "tap btnSalvar");
            Assert.Contains("toast: Configurações salvas com sucesso.", output);
            Assert.Equal("127.0.0.1:9/ws/", db.SelectConfig().WebService);
            Assert.Equal(1, db.SelectConfig().MostraPreco);

            // The Phone trims each command, so "type txtWebService " becomes an empty text. The
            // second tap unchecks the box, and the refused save leaves both stored values as they
            // were.
            output = Run("tap btnConfig", "show", "type txtWebService ", "tap cbMostraPreco", "tap btnSalvar");
            Assert.Contains("txtWebService: 127.0.0.1:9/ws/", output);
            // The two spaces come from the check box's empty text in the listing, followed by the
            // checked mark.
            Assert.Contains("cbMostraPreco:  [checked]", output);
            Assert.Contains("alert: Erro: WebService não pode estar vazio", output);
            Assert.Equal("127.0.0.1:9/ws/", db.SelectConfig().WebService);
            Assert.Equal(1, db.SelectConfig().MostraPreco);
        }

        [Fact]
        public void LoginStoresTheUserAndUnlocks()
        {
            // A successful confirm takes the app back to LogoPage, now unlocked, and stores code 1
            // in Config.
            var output = Run("tap btnEntrar", "type txtCodigo 1", "type txtSenha 1234", "tap btnConfirmar", "show");
            Assert.DoesNotContain("alert:", output);
            Assert.Contains("page: MainPage > LogoPage", output);
            Assert.Contains("btnInventario: Inventario\n", output);
            Assert.Contains("lblUsuario: Maria Souza", output);
            Assert.Equal("1", db.SelectConfig().CodUsu);
        }

        [Fact]
        public void LoginRefusesWrongPasswordEmptyFieldsAndUnreachableService()
        {
            // Password 9999 gives the wrong-password alert. Clearing the password then gives the
            // empty-fields alert, and the app stays on LoginPage, the only page listed because it
            // is not a MasterDetailPage.
            var output = Run("tap btnEntrar", "type txtCodigo 1", "type txtSenha 9999", "tap btnConfirmar",
                "type txtSenha ", "tap btnConfirmar", "show");
            Assert.Contains("alert: Login: Codigo ou senha incorreto, verifique e tente novamente.", output);
            Assert.Contains("alert: Login: Os campos não podem estar vazios.", output);
            Assert.Contains("page: LoginPage", output);

            // This port is freed just before and left unbound, so the login request cannot
            // connect.
            Store(config => config.WebService = $"127.0.0.1:{FreePort()}/");
            output = Run("tap btnEntrar", "type txtCodigo 1", "type txtSenha 1234", "tap btnConfirmar");
            Assert.Contains("alert: Erro: WebService não conectado.", output);
            // No user was stored after the Config reset, so CodUsu stays null.
            Assert.Null(db.SelectConfig().CodUsu);
        }

        [Fact]
        public void LogoutClearsTheUserAndLocks()
        {
            LoggedIn();
            var output = Run("tap btnSair", "show");
            Assert.Contains("page: MainPage > LogoPage", output);
            Assert.Contains("btnEntrar: Entrar\n", output);
            Assert.Contains("btnInventario: Inventario [disabled]", output);
            // Logout stores an empty code rather than null.
            Assert.Equal("", db.SelectConfig().CodUsu);
        }

        [Fact]
        public void TypedBarcodeFillsTheProduct()
        {
            LoggedIn();
            // The typed code is looked up through wsproduto.php; the product fields fill in but
            // stay disabled.
            var output = Run("type txtCodBar 7896004000015", "show");
            Assert.Contains("txtDescricao: Arroz Branco 5kg [disabled]", output);
            // The stock shows with a comma and three decimals, as the page formats it.
            Assert.Contains("txtQtdAtual: 40,000 [disabled]", output);
            // The quantity is still empty while Confirmar is already enabled; an empty quantity is
            // only refused on confirm.
            Assert.Contains("txtQtdNova: \n", output);
            Assert.Contains("btnConfirmar: Confirmar\n", output);
        }

        [Fact]
        public void UnknownBarcodeLocksAndEmptyBarcodeClears()
        {
            LoggedIn();
            // Code 1 matches no stock row, so the earlier product is cleared and Confirmar
            // disabled, while the typed code stays.
            var output = Run("type txtCodBar 7896004000015", "type txtCodBar 1", "show");
            Assert.Contains("txtCodBar: 1\n", output);
            Assert.Contains("txtDescricao:  [disabled]", output);
            Assert.Contains("btnConfirmar: Confirmar [disabled]", output);

            // Trimming makes this an empty code, which clears the product the same way.
            output = Run("type txtCodBar 7896004000015", "type txtCodBar ", "show");
            Assert.Contains("txtCodBar: \n", output);
            Assert.Contains("txtDescricao:  [disabled]", output);
            Assert.Contains("btnConfirmar: Confirmar [disabled]", output);
        }

        [Fact]
        public void PriceAndCostShowOnlyWithTheFlag()
        {
            LoggedIn();
            // Without the flag, price and cost are filled but hidden.
            var output = Run("type txtCodBar 7891000100103", "show");
            // StockService formats valor with invariant separators, for example 1234.5 as
            // 1,234.50, and the page shows 1.234,50.
            Assert.Contains("txtValor: 1.234,50 [disabled] [hidden]", output);

            // The flag is stored before the next Run, whose new app reads it and shows both
            // fields.
            Store(config => config.MostraPreco = 1);
            output = Run("type txtCodBar 7891000100103", "show");
            Assert.Contains("txtValor: 1.234,50 [disabled]\n", output);
            Assert.Contains("txtCusto: 987,25 [disabled]\n", output);
        }

        [Fact]
        public void ScannedBarcodeFillsTheProduct()
        {
            LoggedIn();
            // scan hands the code to the scanner service and triggers the top page's first toolbar
            // item, which fills the barcode and looks the product up as typing does.
            var output = Run("scan 7896004000015", "show");
            Assert.Contains("txtCodBar: 7896004000015", output);
            Assert.Contains("txtDescricao: Arroz Branco 5kg [disabled]", output);
            Assert.Contains("btnConfirmar: Confirmar\n", output);
        }

        [Fact]
        public void InventariarSetsTheStock()
        {
            LoggedIn();
            // Typed 3.25 shows as 3,25. After confirm the barcode clears, and looking the code up
            // again reads 3,250, so wsinventaria.php replaced the stock with the quantity. The row
            // keeps 3.25 for the rest of the run.
            var output = Run("type txtCodBar 7891000100103", "type txtQtdNova 3.25", "show", "tap btnConfirmar", "show",
                "type txtCodBar 7891000100103", "show");
            Assert.Contains("txtQtdNova: 3,25\n", output);
            Assert.Contains("txtCodBar: \n", output);
            Assert.Contains("txtQtdAtual: 3,250 [disabled]", output);
            Assert.DoesNotContain("alert:", output);
        }

        [Fact]
        public void SomarAddsToTheStock()
        {
            LoggedIn();
            // After tapping rbSomar, the quantity goes to wssoma.php, which adds it to the stock.
            // The expected 1,500 after adding 1,5 holds only while this row starts at zero and no
            // other test adds to it.
            var output = Run("tap rbSomar", "type txtCodBar 7894900011517", "type txtQtdNova 1,5", "tap btnConfirmar", "show",
                "type txtCodBar 7894900011517", "show");
            Assert.Contains("txtCodBar: \n", output);
            Assert.Contains("txtQtdAtual: 1,500 [disabled]", output);
            Assert.DoesNotContain("alert:", output);
        }

        [Fact]
        public void ColetaSendsTheCollectedQuantity()
        {
            LoggedIn();
            // Coleta goes to wscoleta.php, which keeps its totals apart from the stock row, so the
            // stock still reads 40,000 afterwards.
            var output = Run("tap rbColeta", "type txtCodBar 7896004000015", "type txtQtdNova 2", "tap btnConfirmar", "show",
                "type txtCodBar 7896004000015", "show");
            Assert.Contains("lblQuantidade: Coleta:", output);
            Assert.Contains("txtCodBar: \n", output);
            Assert.Contains("txtQtdAtual: 40,000 [disabled]", output);
            Assert.DoesNotContain("alert:", output);
        }

        [Fact]
        public void QuantityMustBeANumberWithOneComma()
        {
            LoggedIn();
            // The test confirms with no quantity, then with 1a, then with 1,2,3. Each is refused
            // with its own alert, and the stock is left at 40,000.
            var output = Run("type txtCodBar 7896004000015", "tap btnConfirmar", "type txtQtdNova 1a", "tap btnConfirmar",
                "type txtQtdNova 1,2,3", "tap btnConfirmar", "show");
            Assert.Contains("alert: Erro: Quantidade não pode ser vazia.", output);
            Assert.Contains("alert: Erro: Quantidade deve conter apenas numeros e virgula.", output);
            Assert.Contains("alert: Erro: Quantidade deve conter apenas uma virgula.", output);
            Assert.Contains("txtQtdAtual: 40,000 [disabled]", output);
        }
    }
}
