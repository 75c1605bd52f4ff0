/*
 * Fills the product 1 tank of a fertilizer controller. The handler checks that the request targets
 * the Fertil application type and loads the controller for saving. It then sets the product 1
 * quantity indicator to the product 1 tank capacity from the device's parameters, saves the
 * controller and publishes the new quantity. A wrong application type and a missing controller
 * both answer PROBLEMACOMUNICACAO. Success answers FUNCIONANDOCORRETAMENTE.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.Eventos;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using TiposAplicacao = Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using ComandoFertil = Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ComandoFertilEspecifico;

/// <summary>
/// Fills the product 1 tank: the level becomes the tank capacity for product 1.
/// </summary>
internal sealed class AlterandoComandoAbastecerTanque : CommandHandler<ComandoAbastecerTanque, AvisosControlador>
{
    /// <summary>
    /// The one repository, given by the constructor, is used both to load the controller and to
    /// save it.
    /// </summary>
    private readonly RepositorioControlador<
        MetasSensorFertil,
        MetasAlarmeFertil,
        MetasIndicadorFertil,
        ParametroTipoAplicacaoFertil,
        IndicadoresFertil,
        SensoresFertil,
        ComandoFertil> repositorioControlador;

    public AlterandoComandoAbastecerTanque(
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
        ComandoAbastecerTanque request,
        EventPublisher eventPublisher,
        CancellationToken cancellationToken)
    {
        // Only the application type is checked; any Fertil controller type is accepted.
        if (request.IdentidadeDispositivoControlando.IdentidadeTipoControlador.IdentidadeTipoAplicacao !=
            TiposAplicacao.FabricaIdentidadeTipoAplicacao.Fertil)
        {
            return AvisosControlador.PROBLEMACOMUNICACAO;
        }

        // ObterParaSalvar loads the controller so it can be changed and then passed to Salvar
        // below.
        var controlador =
            await repositorioControlador.ObterParaSalvar(request.IdentidadeDispositivoControlando, cancellationToken).NoSync();
        if (controlador == null)
        {
            return AvisosControlador.PROBLEMACOMUNICACAO;
        }

        // The level is replaced, not added to: with a capacity of 500 and a current level of 120,
        // the level becomes 500.
        controlador.Indicador.QuantidadeProduto1 =
            controlador.DispositivoControlando.Parametros.CapacidadeDoTanqueP1.Value;

        // The save is awaited before the event is published, so the event describes a stored
        // state.
        await repositorioControlador.Salvar(controlador, cancellationToken).NoSync();

        // The event carries the level after filling, which is the capacity, not the amount added.
        eventPublisher.Publish(new ComandoAbastecerTanqueAlterado(
            request.IdentidadeDispositivoControlando, controlador.Indicador.QuantidadeProduto1));

        return AvisosControlador.FUNCIONANDOCORRETAMENTE;
    }
}
