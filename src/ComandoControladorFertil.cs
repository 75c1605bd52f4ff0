/*
 * Generic handlers that change and read the command of a fertilizer controller. Each handler is
 * fixed to one controller type by a subclass, which supplies the type and the conversion between
 * the message's command and the model's ComandoFertil. Both handlers build the controlling-device
 * identity the same way: the request's device, the Fertil application type, and the controller
 * type cast to a byte. A change and a later read of the same device and type therefore reach the
 * same controller. The change goes through the controller service. The read restores the
 * controller from the repository and converts its current command back.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil;

/// <summary>
/// Replaces the command of the device's controller of one type with the request's command, and
/// publishes the change only when it was made.
/// </summary>
internal abstract class AlterandoComandoControladorFertil<TComando>(
    ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador,
    IdentidadeTipoControladorFertil identidadeTipoControlador, Func<TComando, ComandoFertil> criarModelo)
    : CommandHandler<AlterarComandoControlador<TComando>, AvisosControlador>
{
    public async Task<AvisosControlador> Handle(AlterarComandoControlador<TComando> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
    {
        // The controller type comes from the subclass, not the request, so a request for one
        // command type can only reach the controller of that type.
        var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)identidadeTipoControlador));

        // The request's command is converted to the model command before the service call. The
        // single result ret then decides both whether an event is published and which warning is
        // answered.
        var ret = await servicoControlador.AlterarComando(identidadeDispositivoControlando, criarModelo(request.Comando), cancellationToken).NoSync();

        // Any result other than AlteracaoRealizada.Corretamente still produces an answer, but
        // publishes nothing.
        if (object.Equals(ret, AlteracaoRealizada.Corretamente))
            eventPublisher.Publish(new ComandoControladorAlterado<TComando>(identidadeDispositivoControlando, request.Comando));

        // The answer is built from ret whether or not the event was published.
        return ret.CriarAvisosControlador();
    }
}

/// <summary>
/// Answers the current command of the device's controller of one type, or a controller warning.
/// </summary>
internal abstract class ObtendoComandoControladorFertil<TComando>(
    RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorioControlador,
    IdentidadeTipoControladorFertil identidadeTipoControlador, Func<ComandoFertil, TComando> criarDado)
    : QueryHandler<ObterComandoControlador<TComando>, Result<TComando, AvisosControlador>>
{
    public async Task<Result<TComando, AvisosControlador>> Handle(ObterComandoControlador<TComando> request, CancellationToken cancellationToken)
    {
        var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)identidadeTipoControlador));

        // Restaurar is used for reading only; nothing here is saved.
        var controlador = await repositorioControlador.Restaurar(identidadeDispositivoControlando, cancellationToken).NoSync();
        // A controller that cannot be restored turns into the failure side of the Result, through
        // the implicit conversion from the warning.
        if (controlador == null)
            return AvisosControlador.FALHA_RESTAURAR_DISPOSITIVO_CONTROLANDO;

        // Comando.Comando is the model ComandoFertil held by the controller. criarDado turns it
        // into the message command, which becomes the success side of the Result.
        return criarDado(controlador.Comando.Comando);
    }
}
