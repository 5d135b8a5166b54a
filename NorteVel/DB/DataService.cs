using NorteVel.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace NorteVel.DB
{
    public class DataService
    {
        public DBConnection db = DBConnection.Instance();
        public async Task<Usuario.Units> GetUsuario(string codigo, string senha)
        {
            try
            {
                this.db.Connect();
                this.db.CreateDataBaseConfig();
                var config = this.db.SelectConfig();

                using var client = new HttpClient();
                // The code and password go in the form body, so neither shows in the URL.
                var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "codusu", codigo ?? string.Empty }, { "senha", senha ?? string.Empty } });
                var response = await (await client.PostAsync("http://" + config.WebService + "wsusuario.php", form)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<Usuario.Units>(response);
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        public async Task<Estoque.Units> GetProduto(string codbar)
        {
            try
            {
                this.db.Connect();
                this.db.CreateDataBaseConfig();
                var config = this.db.SelectConfig();

                using var client = new HttpClient();
                // The barcode is escaped so a space or '&' stays inside the parameter; for example
                // "12 34" is sent as "12%2034".
                var response = await client.GetStringAsync("http://" + config.WebService + "wsproduto.php?codbar=" + Uri.EscapeDataString(codbar));

                return JsonConvert.DeserializeObject<Estoque.Units>(response);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<RespostaService> Coletar(Estoque.Unit estoque)
        {
            try
            {
                this.db.Connect();
                this.db.CreateDataBaseConfig();
                var config = this.db.SelectConfig();

                using var client = new HttpClient();
                // Only the product sequence and the new quantity are sent, and neither is escaped.
                var response = await client.GetStringAsync("http://" + config.WebService + "wscoleta.php?seq=" + estoque.seqproduto + "&qtd=" + estoque.qtdnova);

                return JsonConvert.DeserializeObject<RespostaService>(response);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<RespostaService> Inventariar(Estoque.Unit estoque)
        {
            try
            {
                this.db.Connect();
                this.db.CreateDataBaseConfig();
                var config = this.db.SelectConfig();

                using var client = new HttpClient();
                // The counted quantity qtdnova is sent as "estoque" and the previous qtd as
                // "estoquea", together with the entry seq, the company and the stored user code.
                var response = await client.GetStringAsync("http://" + config.WebService + "wsinventaria.php?seq=" + estoque.seq + "&sequsu=" + config.CodUsu + "&seqproduto=" + estoque.seqproduto + "&estoque=" + estoque.qtdnova + "&estoquea=" + estoque.qtd + "&empresa=" + estoque.empresa);

                return JsonConvert.DeserializeObject<RespostaService>(response);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<RespostaService> Soma(Estoque.Unit estoque)
        {
            try
            {
                this.db.Connect();
                this.db.CreateDataBaseConfig();
                var config = this.db.SelectConfig();

                using var client = new HttpClient();
                // Sends the same parameters as Inventariar, but to wssoma.php.
                var response = await client.GetStringAsync("http://" + config.WebService + "wssoma.php?seq=" + estoque.seq + "&sequsu=" + config.CodUsu + "&seqproduto=" + estoque.seqproduto + "&estoque=" + estoque.qtdnova + "&estoquea=" + estoque.qtd + "&empresa=" + estoque.empresa);

                return JsonConvert.DeserializeObject<RespostaService>(response);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
