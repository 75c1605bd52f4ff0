// Stand-in for the identities and warnings of the machine's shared message contracts
// (Solribex.Dominio.Mensagens, Solribex.Maquina.Mensagens): records compared by value.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;

namespace Solribex.Dominio.Mensagens.ModuloCapacidade.Dados
{
    public sealed record IdentidadeDispositivo(int Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados
{
    public sealed record IdentidadeTipoAplicacao(byte Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados
{
    public sealed record IdentidadeTipoControlador(IdentidadeTipoAplicacao IdentidadeTipoAplicacao, byte Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    public sealed record IdentidadeDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoControlador IdentidadeTipoControlador);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando
{
    public enum AvisosDispositivoControlando
    {
        Nenhum = 0,
        DispositivoControlandoNaoEncontrado = 20,
    }
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando
{
    public enum AvisosDispositivoAplicando
    {
        DispositivoAplicandoNaoEncontrado = 30,
    }
}

namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados
{
    public sealed record IdentidadeMicrocontrolador(byte Valor);

    public static class FabricaIdentidadeMicrocontrolador
    {
        public static IdentidadeMicrocontrolador MicrocontroladorInterno { get; } = new(0);
    }
}

namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados
{
    public sealed record IdentidadeComponente(IdentidadeMicrocontrolador IdentidadeMicrocontrolador, byte Valor);

    public static class FabricaIdentidadeComponente
    {
        /// <summary>The simulated motor drivers of the internal microcontroller, one per section.</summary>
        public enum ControladorMotorEletricoSimulado : byte
        {
            Secao1 = 52,
            Secao2,
            Secao3,
            Secao4,
            Secao5,
        }

        public static IdentidadeComponente IdetidadeComponente(ControladorMotorEletricoSimulado controlador) =>
            new(FabricaIdentidadeMicrocontrolador.MicrocontroladorInterno, (byte)controlador);
    }
}
