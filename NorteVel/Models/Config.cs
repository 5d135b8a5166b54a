/*
 * Holds the persisted settings: the web service prefix, the logged-in user code and name, and a
 * price display flag.
 */
using SQLite;

namespace NorteVel.Models
{
    public class Config
    {
        [PrimaryKey, AutoIncrement]
        public int Seq { get; set; }
        public string WebService { get; set; } = "www.stock-service.example:8181/du/inventario/";
        public string CodUsu { get; set; }
        public string Nome { get; set; }
        public int MostraPreco { get; set; }
    }
}
