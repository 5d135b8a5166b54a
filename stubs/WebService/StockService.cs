// Stand-in for the PHP inventory web service that DB/DataService.cs calls. It answers the five
// pages from the users and stock rows in data.json, keeping changes in memory while it runs.
// Start: dotnet run --project stubs/WebService [-- --port 8181]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace WebService
{
    public class StockService
    {
        readonly HttpListener listener = new HttpListener();
        readonly JsonArray usuarios, estoques;
        readonly Dictionary<string, decimal> coletas = new Dictionary<string, decimal>();

        public StockService(int port)
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            usuarios = data["usuarios"].AsArray();
            estoques = data["estoques"].AsArray();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            listener.BeginGetContext(Answer, null);
        }

        static void Main(string[] args)
        {
            var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 8181;
            new StockService(port);
            Console.WriteLine($"listening on http://127.0.0.1:{port}/");
            System.Threading.Thread.Sleep(-1);
        }

        void Answer(IAsyncResult result)
        {
            var context = listener.EndGetContext(result);
            listener.BeginGetContext(Answer, null);
            object answer;
            var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            lock (estoques)
            {
                answer = Page(context.Request.Url.Segments.Last(), context.Request.QueryString, form);
            }
            var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        object Page(string page, NameValueCollection query, NameValueCollection form)
        {
            switch (page)
            {
                case "wsusuario.php": // the code and password come posted as a form
                    var usuario = usuarios.FirstOrDefault(u => (string)u["codusu"] == form["codusu"] && (string)u["senha"] == form["senha"]);
                    return usuario == null
                        ? new { success = 0, message = "Usuário ou senha inválidos." }
                        : new { success = 1, usuarios = new[] { new { codusu = (string)usuario["codusu"], nome = (string)usuario["nome"] } } };
                case "wsproduto.php":
                    var estoque = estoques.FirstOrDefault(e => (string)e["codbar"] == query["codbar"]);
                    return new { success = estoque == null ? 0 : 1, estoques = estoque == null ? new object[0] : new[] { Unit(estoque) } };
                case "wsinventaria.php":
                case "wssoma.php":
                case "wscoleta.php":
                    var coleta = page == "wscoleta.php";
                    var row = estoques.FirstOrDefault(e => (string)e[coleta ? "seqproduto" : "seq"] == query["seq"]);
                    if (row == null) return new { success = 0, message = "Produto não encontrado." };
                    if (!decimal.TryParse(query[coleta ? "qtd" : "estoque"], NumberStyles.Number, CultureInfo.InvariantCulture, out var qtd))
                        return new { success = 0, message = "Quantidade inválida." };
                    var before = (decimal)row["qtd"];
                    if (coleta)
                    {
                        coletas[query["seq"]] = coletas.GetValueOrDefault(query["seq"]) + qtd;
                        Console.WriteLine($"{page}: product {query["seq"]} collected {qtd} (total {coletas[query["seq"]]})");
                        return new { success = 1, message = "Coleta registrada." };
                    }
                    row["qtd"] = page == "wssoma.php" ? before + qtd : qtd;
                    Console.WriteLine($"{page}: row {query["seq"]} stock {before} -> {row["qtd"]} by user {query["sequsu"]}");
                    return new { success = 1, message = "Estoque atualizado." };
                default:
                    return new { success = 0, message = "Página desconhecida." };
            }
        }

        static object Unit(JsonNode row) => new
        {
            seq = (string)row["seq"],
            seqproduto = (string)row["seqproduto"],
            empresa = (string)row["empresa"],
            codbar = (string)row["codbar"],
            descricao = (string)row["descricao"],
            qtd = ((decimal)row["qtd"]).ToString(CultureInfo.InvariantCulture),
            valor = ((decimal)row["valor"]).ToString("#,##0.00", CultureInfo.InvariantCulture),
            custo = ((decimal)row["custo"]).ToString("#,##0.00", CultureInfo.InvariantCulture),
        };
    }
}
