/*
 * Sets a new dose by replacing the controller's command with a ComandoFertil built from the
 * request's dose. Three checks come first. The request must address a Fertil controller, or the
 * answer is ComandoInvalido. The controller must restore, or the answer is
 * ControladorForaDoMercado. An active controller must be running a Normal command, or the answer
 * is ControladorEmLeitura. ComandoSetDoseTeoricaAlterado is published only when the service
 * returns AlteracaoRealizada.Corretamente.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.Eventos;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ComandoFertilEspecifico;

/// <summary>
/// Sets product 1's target dose as a Normal dose command, with the busy rule of the simulated speed.
/// </summary>
internal sealed class AlterandoComandoSetDoseTeorica : CommandHandler<ComandoSetDoseTeorica, AvisosControlador>
{
    private readonly ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador;

    public AlterandoComandoSetDoseTeorica(ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador) => this.servicoControlador = servicoControlador;

    public async Task<AvisosControlador> Handle(ComandoSetDoseTeorica request, EventPublisher eventPublisher, CancellationToken cancellationToken)
    {
        if (request.IdentidadeDispositivoControlando.IdentidadeTipoControlador.IdentidadeTipoAplicacao != FabricaIdentidadeTipoAplicacao.Fertil) return AvisosControlador.ComandoInvalido;
        // The service's own repository is read here only for the checks. The change itself goes
        // through AlterarComando below.
        var controlador = await this.servicoControlador.Repositorio.Restaurar(request.IdentidadeDispositivoControlando, cancellationToken).NoSync();
        if (controlador == null) return AvisosControlador.ControladorForaDoMercado;
        // Only an active controller is refused. With Status false the dose is accepted whatever
        // the current command type; with Status true it is accepted only while the command type is
        // Normal.
        if (controlador.Status && controlador.Comando.Comando.TipoComando != TipoComandoFertil.Normal) return AvisosControlador.ControladorEmLeitura;
        // The request's dose becomes a whole new model command that replaces the current one.
        var ret = await this.servicoControlador.AlterarComando(request.IdentidadeDispositivoControlando, new ComandoFertil(request.DoseTeorica), cancellationToken).NoSync();
        if (object.Equals(ret, AlteracaoRealizada.Corretamente))
            eventPublisher.Publish(new ComandoSetDoseTeoricaAlterado(request.IdentidadeDispositivoControlando, request.DoseTeorica));
        return AdaptadorControlador.CriarAvisosControlador(ret);
    }
}
