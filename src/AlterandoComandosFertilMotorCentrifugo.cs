/*
 * Handles three fertilizer-controller requests: two commands that change a controller's active
 * command, and one query that builds a table of minimum and maximum doses. Both command handlers
 * follow the same path. They reject a device that is not of the fertilizer application type,
 * restore the controller from the repository, and refuse when it is missing or busy with a
 * non-Normal command. They then pass a model built by AdaptadorControladorFertil to
 * ServicoControlador.AlterarComando. Only a result equal to AlteracaoRealizada.Corretamente
 * publishes a change event. The query instead derives dose limits from the restored controller's
 * rpm limits, calibration and width at a requested speed.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.Eventos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil;

/// <summary>
/// Applies a simulated-speed command, with its three doses, to a fertilizer controller.
/// </summary>
internal sealed class AlterandoComandoFertilVelocidadeSimulada : CommandHandler<ComandoFertilVelocidadeSimulada, AvisosControlador>
{
    /// <summary>
    /// Its Repositorio is read for the checks before the change, and AlterarComando performs the
    /// change itself.
    /// </summary>
    private readonly ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador;

    public AlterandoComandoFertilVelocidadeSimulada(ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador) => this.servicoControlador = servicoControlador;

    public async Task<AvisosControlador> Handle(ComandoFertilVelocidadeSimulada request, EventPublisher eventPublisher, CancellationToken cancellationToken)
    {
        // This runs before any repository access, so a request for another application type costs
        // no lookup and is answered as an invalid command.
        if (request.IdentidadeDispositivoControlando.IdentidadeTipoControlador.IdentidadeTipoAplicacao != FabricaIdentidadeTipoAplicacao.Fertil) return AvisosControlador.ComandoInvalido;
        var controlador = await this.servicoControlador.Repositorio.Restaurar(request.IdentidadeDispositivoControlando, cancellationToken).NoSync();
        // A null restore means no controller exists for this device identity.
        if (controlador == null) return AvisosControlador.ControladorForaDoMercado;
        // A controller with Status set accepts changes only while its current command is of type
        // Normal; otherwise it is reported as being in reading.
        if (controlador.Status) if (controlador.Comando.Comando.TipoComando != TipoComandoFertil.Normal) return AvisosControlador.ControladorEmLeitura;
        var ret = await this.servicoControlador.AlterarComando(request.IdentidadeDispositivoControlando, AdaptadorControladorFertil.CriarModelo(request), cancellationToken).NoSync();
        // Any other result still reaches CriarAvisosControlador below but publishes no event, so
        // event listeners only see changes that were applied.
        if (object.Equals(ret, AlteracaoRealizada.Corretamente))
        {
            var evento = new ComandoFertilVelocidadeSimuladaAlterado(request.IdentidadeDispositivoControlando, request.VelocidadeSimulada, request.Dose1, request.Dose2, request.Dose3);
            eventPublisher.Publish(evento);
        }
        return AdaptadorControlador.CriarAvisosControlador(ret);
    }
}

/// <summary>
/// Converts a requested weight into the command value by dividing it by a product calibration taken
/// either from the machine or from one section.
/// </summary>
internal sealed class AlterandoComandoFertilVolume : CommandHandler<ComandoFertilVolume, AvisosControlador>
{
    private readonly ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador;

    public AlterandoComandoFertilVolume(ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador) => this.servicoControlador = servicoControlador;

    public async Task<AvisosControlador> Handle(ComandoFertilVolume request, EventPublisher eventPublisher, CancellationToken cancellationToken)
    {
        if (request.IdentidadeDispositivoControlando.IdentidadeTipoControlador.IdentidadeTipoAplicacao != FabricaIdentidadeTipoAplicacao.Fertil) return AvisosControlador.ComandoInvalido;
        var controlador = await this.servicoControlador.Repositorio.Restaurar(request.IdentidadeDispositivoControlando, cancellationToken).NoSync();
        if (controlador == null) return AvisosControlador.ControladorForaDoMercado;
        // While Status is set, only a current command of type Normal allows a change here too.
        if (controlador.Status) if (controlador.Comando.Comando.TipoComando != TipoComandoFertil.Normal) return AvisosControlador.ControladorEmLeitura;

        // Product one is the fallback, so any EnumProduto other than Dois or Tres keeps this
        // calibration.
        var calib = controlador.DispositivoControlando.Parametros.CalibracaoProdutoUm;
        // A default Secao selects the machine-level parameters; any other value is read as a
        // 1-based section number.
        if (request.Secao == default)
        {
            if (request.EnumProduto == EnumProduto.Dois) calib = controlador.DispositivoControlando.Parametros.CalibracaoProdutoDois;
            if (request.EnumProduto == EnumProduto.Tres) calib = controlador.DispositivoControlando.Parametros.CalibracaoProdutoTres;
        }
        else
        {
            // Converts the number to a 0-based index into Secoes, e.g. Secao 3 reads Secoes[2].
            byte secao = (byte)(request.Secao - 1);
            // An index past the last section is rejected before Secoes is indexed.
            if (secao >= controlador.DispositivoControlando.Secoes.Count) return AvisosControlador.ControladorInvalido;
            calib = controlador.DispositivoControlando.Secoes[secao].Parametros.CalibracaoProdutoUm;
            if (request.EnumProduto == EnumProduto.Dois) calib = controlador.DispositivoControlando.Secoes[secao].Parametros.CalibracaoProdutoDois;
            if (request.EnumProduto == EnumProduto.Tres) calib = controlador.DispositivoControlando.Secoes[secao].Parametros.CalibracaoProdutoTres;
        }
        // Keeps the division below from running with a missing, zero or negative calibration.
        if (calib == null || calib <= 0) return AvisosControlador.CalibracaoProdutoInvalida;

        // The cast truncates toward zero, e.g. Peso 50 with calibration 2.5 gives 20, and Peso 7
        // with calibration 2 gives 3.
        var ret = await this.servicoControlador.AlterarComando(request.IdentidadeDispositivoControlando, AdaptadorControladorFertil.CriarModelo(request, (int)(request.Peso.Value / calib.Value)), cancellationToken).NoSync();
        if (object.Equals(ret, AlteracaoRealizada.Corretamente))
        {
            // The event carries the request's own values (section, weight, test rpm, product), not
            // the computed quotient.
            var evento = new ComandoFertilVolumeAlterado(request.IdentidadeDispositivoControlando, request.Secao, request.Peso, request.RpmTeste, request.EnumProduto);
            eventPublisher.Publish(evento);
        }
        return AdaptadorControlador.CriarAvisosControlador(ret);
    }
}

/// <summary>
/// Returns either the table or an AvisosControlador; unlike the command handlers it uses only the
/// repository and makes no type or busy check.
/// </summary>
internal sealed class ObtendoTabelaDoseMinimaMaxima : QueryHandler<ObterTabelaDoseMinimaMaxima, Result<TabelaDoseMinimaMaxima, AvisosControlador>>
{
    private readonly RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorio;

    public ObtendoTabelaDoseMinimaMaxima(RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorio) => this.repositorio = repositorio;

    public async Task<Result<TabelaDoseMinimaMaxima, AvisosControlador>> Handle(ObterTabelaDoseMinimaMaxima request, CancellationToken cancellationToken)
    {
        var controlador = await this.repositorio.Restaurar(request.IdentidadeDispositivoControlando, cancellationToken).NoSync();
        if (controlador == null) return AvisosControlador.ControladorForaDoMercado;

        // Missing product-one rpm limits fall back to 10 for the maximum and 1 for the minimum.
        float rpmMax = controlador.DispositivoControlando.Parametros.RpmLimiteMaximoP1 ?? 10;
        float rpmMin = controlador.DispositivoControlando.Parametros.RpmLimiteMinimoP1 ?? 1;

        if (controlador.DispositivoControlando.Parametros.CalibracaoProdutoUm == null) return AvisosControlador.CalibracaoProdutoInvalida;
        float calibracao = controlador.DispositivoControlando.Parametros.CalibracaoProdutoUm.Value;
        float largura = (float)controlador.Largura.Value;

        // Speed is converted to metres per second before it enters the formula.
        float velocidade = Mathematics.Model.Dimensions.Speed.Conversion.ToMetrePerSecond(request.Velocidade).Value;
        // Example: rpmMax 10, calibration 2, speed 2 m/s and width 5 give 10·2·10000/(2·5·60) =
        // 200000/600 ≈ 333.3; doseMin uses the same formula, so rpmMin 1 gives ≈ 33.3.
        float doseMax = rpmMax * calibracao * 10000 / (velocidade * largura * 60);
        float doseMin = rpmMin * calibracao * 10000 / (velocidade * largura * 60);
        // The last argument tells whether the requested dose lies inclusively between doseMin and
        // doseMax.
        return new TabelaDoseMinimaMaxima(request.Velocidade, rpmMax, doseMax, rpmMin, doseMin, request.Dose.Value >= doseMin && request.Dose.Value <= doseMax);
    }
}
