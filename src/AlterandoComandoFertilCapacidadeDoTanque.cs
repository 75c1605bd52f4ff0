/*
 * Adds a signed amount to the product 1 quantity in a Fertil controller's indicators and keeps the
 * result between zero and the product 1 tank capacity. The handler checks the application type,
 * loads the controller with ObterParaSalvar, adjusts and clamps the quantity, saves it with
 * Salvar, and only then publishes ComandoFertilCapacidadeDoTanqueAlterado. A wrong application
 * type and a missing controller both return PROBLEMACOMUNICACAO early, so in those cases nothing
 * is saved or published.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao;
using Solribex.Framework.Aplicacao.Messaging;
using TiposAplicacao = Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.Eventos;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using ComandoFertil = Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil;

internal sealed class AlterandoComandoFertilCapacidadeDoTanque : CommandHandler<ComandoFertilCapacidadeDoTanque, AvisosControlador>
{
    private readonly RepositorioControlador<
        MetasSensorFertil,
        MetasAlarmeFertil,
        MetasIndicadorFertil,
        ParametroTipoAplicacaoFertil,
        IndicadoresFertil,
        SensoresFertil,
        ComandoFertil> repositorioControlador;

    public AlterandoComandoFertilCapacidadeDoTanque(
        RepositorioControlador<
            MetasSensorFertil,
            MetasAlarmeFertil,
            MetasIndicadorFertil,
            ParametroTipoAplicacaoFertil,
            IndicadoresFertil,
            SensoresFertil,
            ComandoFertil> repositorioControlador)
    {
        this.repositorioControlador = repositorioControlador;
    }

    public async Task<AvisosControlador> Handle(
        ComandoFertilCapacidadeDoTanque request,
        EventPublisher eventPublisher,
        CancellationToken cancellationToken)
    {
        // The type check runs first, so a request for another application type never reaches the
        // repository.
        if (request.IdentidadeDispositivoControlando.IdentidadeTipoControlador.IdentidadeTipoAplicacao !=
            TiposAplicacao.FabricaIdentidadeTipoAplicacao.Fertil)
        {
            return AvisosControlador.PROBLEMACOMUNICACAO;
        }

        var controlador =
            await repositorioControlador.ObterParaSalvar(request.IdentidadeDispositivoControlando, cancellationToken).NoSync();
        if (controlador == null)
        {
            return AvisosControlador.PROBLEMACOMUNICACAO;
        }

        // The request amount is added without any check, so a negative value drains the tank. For
        // example, 800 plus 300 gives 1100, which the next check cuts back to a capacity of 1000.
        controlador.Indicador.QuantidadeProduto1 =
            (controlador.Indicador.QuantidadeProduto1 + request.QuantidadeProduto);
        if (controlador.Indicador.QuantidadeProduto1 > controlador.DispositivoControlando.Parametros.CapacidadeDoTanqueP1.Value)
        {
            controlador.Indicador.QuantidadeProduto1 =
                controlador.DispositivoControlando.Parametros.CapacidadeDoTanqueP1.Value;
        }

        // A withdrawal larger than the stock, such as 800 minus 900, would leave -100, so the
        // quantity is floored at zero.
        if (controlador.Indicador.QuantidadeProduto1 < 0)
        {
            controlador.Indicador.QuantidadeProduto1 = 0;
        }

        await repositorioControlador.Salvar(controlador, cancellationToken).NoSync();

        // The event carries the requested amount, not the change actually applied after clamping.
        // With 200 of room left, a request of 300 is still reported as 300.
        var evento = new ComandoFertilCapacidadeDoTanqueAlterado(
            request.IdentidadeDispositivoControlando, request.QuantidadeProduto);

        eventPublisher.Publish(evento);

        return AvisosControlador.FUNCIONANDOCORRETAMENTE;
    }
}
