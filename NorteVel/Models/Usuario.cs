/*
 * Defines the JSON shapes for the login reply: a success code, a message and a list of users, each
 * with a user code and a name.
 */
using System.Collections.Generic;

namespace NorteVel.Models
{
    public class Usuario
    {
        public Usuario() { }

        public class Units
        {
            public List<Unit> usuarios { set; get; }
            public int success { set; get; }
            public string message { get; set; }
        }

        public class Unit
        {
            public string codusu { set; get; }
            public string nome { set; get; }
        }
    }
}
