/*
 * Plain settings record defaulting to Tipo "Luz", Icone "Lamp", empty DispositivoSmartLife, Estado
 * false.
 */
namespace JALNEVEX
{
    public class SmartButtonConfig
    {
        public string Nome { get; set; } = "BOTÃO";
        public string Tipo { get; set; } = "Luz";
        public string DispositivoSmartLife { get; set; } = "";
        public string Icone { get; set; } = "Lamp";
        public bool Estado { get; set; } = false;
    }
}
