/*
 * Generic service reply carrying a success code and a message.
 */
namespace NorteVel.Models
{
    public class RespostaService
    {
        public int success { get; set; }
        public string message { get; set; }
    }    
}
