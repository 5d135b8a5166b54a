/*
 * Defines the JSON shapes for stock data. Units is a reply with a success code and a list of
 * entries. Each Unit describes one product's stock, with every field kept as a string.
 */
using System.Collections.Generic;

namespace NorteVel.Models
{
    public class Estoque
    {
        public Estoque() { }

        public class Units
        {
            public List<Unit> estoques { set; get; }
            public int success { set; get; }
        }

        public class Unit
        {
            public string seq { set; get; }
            public string seqproduto { set; get; }
            public string qtd { set; get; }
            public string empresa { set; get; }
            public string codbar { set; get; }
            public string descricao { set; get; }
            /// <summary>
            /// The counted quantity; DataService sends it next to the previous qtd.
            /// </summary>
            public string qtdnova { set; get; }
            public string valor { set; get; }
            public string custo { set; get; }
        }
    }
}
