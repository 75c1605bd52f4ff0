/*
 * Keeps started controllers in memory, one per controlled-device identity, and lets their command
 * be changed. ServicoControlador.Inicializar builds a Controlador from the device, its
 * ControladorEspecifico and the configurado flag, and saves it through RepositorioControlador;
 * indicators and command come from parameterless constructors. AlterarComando later reads that
 * same stored instance, swaps its command and saves it again, so it finds a controller only after
 * Inicializar has run for that identity. Both methods answer with a DomainEvent, and
 * CriarAvisosControlador turns that event into the warning to report.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Controladores.Modelo.AgregadoControladores;

/// <summary>
/// Controlador iniciado de um dispositivo: o dispositivo com que foi iniciado, se iniciou
/// configurado (Status), os indicadores e o comando corrente.
/// </summary>
public sealed class Controlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando>(
    DispositivoControlando<TParametro> dispositivoControlando, ControladorEspecifico controladorEspecifico, bool status, TIndicador indicador, TComando comando)
    where TParametro : new()
{
    public DispositivoControlando<TParametro> DispositivoControlando { get; } = dispositivoControlando;
    public ControladorEspecifico ControladorEspecifico { get; } = controladorEspecifico;
    public bool Status { get; } = status;
    public TIndicador Indicador { get; } = indicador;
    /// <summary>
    /// This is the only settable member. AlterarComando replaces the wrapper on the instance the
    /// repository holds, so Restaurar callers see the change even before Salvar runs.
    /// </summary>
    public ComandoControlador<TComando> Comando { get; set; } = new(comando);

    /// <summary>
    /// Soma das larguras das seções.
    /// </summary>
    public Metre Largura => new(DispositivoControlando.Secoes.Sum(secao => secao.Largura.Value));
}

public sealed record ComandoControlador<TComando>(TComando Comando);

/// <summary>
/// Controladores iniciados, guardados em memória pela vida do contêiner.
/// </summary>
public sealed class RepositorioControlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando>
    where TParametro : new()
{
    /// <summary>
    /// The dictionary holds the controller objects themselves, not copies, so a change made through
    /// a returned controller changes the stored one. There is one entry per identity, and the last
    /// Salvar for that identity wins.
    /// </summary>
    private readonly Dictionary<IdentidadeDispositivoControlando, Controlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando>> controladores = [];

    /// <summary>
    /// Gives null for an identity that was never saved, as an already completed task.
    /// </summary>
    public Task<Controlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando>?> Restaurar(IdentidadeDispositivoControlando identidade, CancellationToken cancellationToken) =>
        Task.FromResult(controladores.GetValueOrDefault(identidade));

    /// <summary>
    /// Performs the same lookup as Restaurar and returns the stored instance, which AlterarComando
    /// edits and then passes back to Salvar.
    /// </summary>
    public Task<Controlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando>?> ObterParaSalvar(IdentidadeDispositivoControlando identidade, CancellationToken cancellationToken) =>
        Restaurar(identidade, cancellationToken);

    public Task Salvar(Controlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando> controlador, CancellationToken cancellationToken)
    {
        // The key comes from the controller's own device, so saving a controller whose identity is
        // already present overwrites that entry rather than adding a second one.
        controladores[controlador.DispositivoControlando.Identidade] = controlador;
        return Task.CompletedTask;
    }
}

public sealed class ServicoControlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando>(
    RepositorioControlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando> repositorio)
    where TParametro : new() where TIndicador : new() where TComando : new()
{
    public RepositorioControlador<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando> Repositorio { get; } = repositorio;

    /// <summary>
    /// Guarda o controlador do dispositivo com o comando padrão, substituindo o que já houver. Os
    /// tempos e opções de execução são do laço de controle, que este serviço não executa.
    /// </summary>
    public async Task<DomainEvent> Inicializar(IdentidadeDispositivo solicitante, DispositivoControlando<TParametro> dispositivoControlando, Guid sessaoDoDispositivo,
        ControladorEspecifico controladorEspecifico, Millisecond periodoControle, bool configurado, bool alarmes, bool indicadores, Minute alteracaoIndicadores,
        Second telemetriaContinua, bool telemetriaResumida, Metre sobreAplicacao, Millisecond tempoAcionamento, bool compensacaoCurva, bool compensacaoRelevo,
        float fatorEficiencia, CancellationToken cancellationToken)
    {
        // Of the many arguments, only the device, the specific controller and configurado (kept as
        // Status) are stored. Indicators and command start as new TIndicador() and new TComando(),
        // which is why the class requires those constructors; a repeated call therefore also
        // resets the command.
        await Repositorio.Salvar(new(dispositivoControlando, controladorEspecifico, configurado, new TIndicador(), new TComando()), cancellationToken).NoSync();
        return new ControladorInicializado(dispositivoControlando.Identidade);
    }

    public async Task<DomainEvent> AlterarComando(IdentidadeDispositivoControlando identidade, TComando comando, CancellationToken cancellationToken)
    {
        var controlador = await Repositorio.ObterParaSalvar(identidade, cancellationToken).NoSync();
        // An identity that Inicializar never saved ends here with the SemDispositivoControlando
        // warning, and nothing is written.
        if (controlador == null)
            return AlteracaoRealizada.ControladorNaoEncontrado;
        controlador.Comando = new(comando);
        await Repositorio.Salvar(controlador, cancellationToken).NoSync();
        return AlteracaoRealizada.Corretamente;
    }
}

public sealed record ControladorInicializado(IdentidadeDispositivoControlando IdentidadeDispositivoControlando) : DomainEvent;

public sealed record AlteracaoRealizada(AvisosControlador Aviso) : DomainEvent
{
    /// <summary>
    /// These are shared instances, so each outcome returns the same object every time.
    /// </summary>
    public static AlteracaoRealizada Corretamente { get; } = new(AvisosControlador.Nenhum);
    public static AlteracaoRealizada ControladorNaoEncontrado { get; } = new(AvisosControlador.SemDispositivoControlando);
}

public static class AdaptadorControlador
{
    /// <summary>
    /// Only AlteracaoRealizada carries a warning. Any other event, such as ControladorInicializado,
    /// maps to Nenhum.
    /// </summary>
    public static AvisosControlador CriarAvisosControlador(this DomainEvent evento) =>
        evento is AlteracaoRealizada alteracao ? alteracao.Aviso : AvisosControlador.Nenhum;
}
