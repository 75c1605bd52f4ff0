/*
 * Handles the command that starts a fertilizer controller driven by electric motors. Handle loads
 * the controlling device, creating the applying device and then the controlling device when the
 * first lookup fails. It then checks through ChegarConfiguracao that the position sensor and the
 * motor controller of each section answer on the bus. When asked, it rebuilds those assignments
 * with Configurar and saves them, and finally starts the controller through the shared controller
 * service. Both ChegarConfiguracao and Configurar end in ConfigurarControladorMotor, which fills
 * default PID values into the device parameters and sends a configure command to a motor
 * controller only when its settings differ.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Modelo.AgregadoDispositivosAplicando;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorEletrico;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorEletrico.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilMotorEletrico;

/// <summary>
/// Registered as the handler for IniciarControlador typed with the fertilizer electric-motor
/// warnings, so every outcome, success or failure, comes back as a value of that enum.
/// </summary>
internal sealed class IniciandoControladorFertilMotorEletrico : CommandHandler<IniciarControlador<AvisosFertilMotorEletrico>,
    AvisosFertilMotorEletrico>
{
    private readonly Bus bus;
    /// <summary>
    /// Starts the controller in the last step of Handle; its generic arguments tie it to fertilizer
    /// sensors, alarms, indicators, parameters and commands.
    /// </summary>
    private readonly ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador;

    /// <summary>
    /// Builds the type-specific controller handed to Inicializar, chosen by the type stored on the
    /// loaded device rather than by the IdentidadeTipoControlador constant.
    /// </summary>
    private readonly ServicoControladorEspecificoFabrica<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> fabricaControladorEspecifico;

    public IniciandoControladorFertilMotorEletrico(Bus bus,
        ServicoControladorEspecificoFabrica<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil>
            fabricaControladorEspecifico, ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador)
    {
        this.servicoControlador = servicoControlador;
        this.bus = bus;
        this.fabricaControladorEspecifico = fabricaControladorEspecifico;
    }

    /// <summary>
    /// Controller type used in both repository lookups of the controlling device, so Obter and
    /// ObterOuInicializar address the same kind of record.
    /// </summary>
    private const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.ControladorFertilMotorEletrico;

    public async Task<AvisosFertilMotorEletrico> Handle(IniciarControlador<AvisosFertilMotorEletrico> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
    {
        // This first attempt only reads; its failure is not returned but sends control into the
        // creation path below.
        Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando> cstDispositivoControlando =
            await RepositorioDispositivoControlandoFertil.Obter(bus, request.Solicitante, request.IdentidadeDispositivo,
                IdentidadeTipoControlador, cancellationToken).NoSync();

        DispositivoControlando<ParametroTipoAplicacaoFertil>? dispositivoControlando;
        AvisosDispositivoControlando? avisosDispositivoControlando;

        if (cstDispositivoControlando.TryGetValue(out dispositivoControlando, out avisosDispositivoControlando) == false)
        {
            // Creation path: the applying device is obtained or created first; only its warning
            // matters, and it is returned cast to the fertilizer warning enum when this step
            // fails.
            Result<DispositivoAplicando<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil>, AvisosDispositivoAplicando>
                cstDispositivoAplicando = await RepositorioDispositivoAplicandoFertil.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo, cancellationToken).NoSync();

            AvisosDispositivoAplicando? avisosDispositivoAplicando;

            if (cstDispositivoAplicando.TryGetValue(out _, out avisosDispositivoAplicando) == false)
                return (AvisosFertilMotorEletrico)avisosDispositivoAplicando;

            // The second attempt creates the controlling device if needed, with a single length
            // value of 3 metres; if it still fails, its warning is returned and nothing is
            // started.
            cstDispositivoControlando = await RepositorioDispositivoControlandoFertil.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo, IdentidadeTipoControlador,
                new Metre[] { new Metre(3) }, cancellationToken).NoSync();

            if (cstDispositivoControlando.TryGetValue(out dispositivoControlando, out avisosDispositivoControlando) == false)
                return (AvisosFertilMotorEletrico)avisosDispositivoControlando;
        }

        // Besides reporting completeness, this check pushes PID settings to each section motor it
        // reaches, so it has effects even when it returns false partway.
        bool chegouConfiguracao = await ChegarConfiguracao(request.Solicitante, dispositivoControlando, cancellationToken).NoSync();

        // Reassignment runs only when the check failed and the caller asked for it; without
        // Reconfigurar the controller is started with the flag false.
        if (!chegouConfiguracao && request.Reconfigurar)
        {
            // A failed reassignment, from no precise sensors or fewer motor controllers than
            // sections, is reported as the controlled device not being found.
            chegouConfiguracao = await Configurar(request.Solicitante, dispositivoControlando, cancellationToken).NoSync();
            if (!chegouConfiguracao)
                return AvisosFertilMotorEletrico.DispositivoControladoNaoEncontrado;

            // Configurar changed component identities in memory only; Alterar persists them, and
            // any warning other than Nenhum stops before the start.
            AvisosDispositivoControlando avisosAlteracao = await RepositorioDispositivoControlandoFertil.Alterar(bus, request.Solicitante, dispositivoControlando,
                cancellationToken).NoSync();
            if (avisosAlteracao != AvisosDispositivoControlando.Nenhum)
                return (AvisosFertilMotorEletrico)avisosAlteracao;
        }

        // The controller is started even when the setup is incomplete. The `chegouConfiguracao` flag
        // is passed so the controller knows which case applies.
        DomainEvent eventoControlador = await servicoControlador.Inicializar(request.Solicitante,
            dispositivoControlando, request.SessaoDoDispositivo,
            fabricaControladorEspecifico.Criar(dispositivoControlando.Identidade.IdentidadeTipoControlador),
            new Millisecond(100), chegouConfiguracao, true, true, new Minute(5), new Second(1), false,
            new Metre(0),
            new Millisecond(0), false, false, 1, cancellationToken).NoSync();

        // The outcome of the start is read from the returned event and converted to the fertilizer
        // warning enum.
        return (AvisosFertilMotorEletrico)AdaptadorControlador.CriarAvisosControlador(eventoControlador);
    }

    /// <summary>
    /// Returns true only when every required component is set and answers on the bus: a position
    /// sensor of either kind, a ComponenteTeorico1 identity, and a motor controller for each
    /// section. Checks stop at the first miss. With zero sections the loop is skipped and the
    /// result rests on the first two checks. Example: with three sections where the second motor
    /// lookup fails, the first motor has already been tuned and false is returned.
    /// </summary>
    private async Task<bool> ChegarConfiguracao(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando
        , CancellationToken cancellationToken)
    {
        if (dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente == null)
            return false;

        Result<SensorPosicao, AvisosSensorPosicao>
            sensorPosicao = await bus.Send(new ObterSensorPosicao(solicitante, dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false), cancellationToken).NoSync();

        // The plain position sensor lookup is tried first; the precise kind is tried only when it
        // fails, and either one counts as present.
        if (!sensorPosicao.TryGetValue(out _, out _))
        {
            Result<SensorPosicaoPreciso, AvisosSensorPosicaoPreciso>
                sensorPosicaoPreciso = await bus.Send(
                    new ObterSensorPosicaoPreciso(solicitante, dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false),
                    cancellationToken).NoSync();

            if (sensorPosicaoPreciso.TryGetValue(out _, out _) == false)
                return false;
        }

        // Only the presence of this identity is checked; no bus lookup confirms it.
        if(dispositivoControlando.ComponenteTeorico1.IdentidadeComponente == null)
            return false;

        foreach (DispositivoControlandoSecao<ParametroTipoAplicacaoFertil> secao in dispositivoControlando.Secoes)
        {
            if (secao.ComponenteTeorico0.IdentidadeComponente == null)
                return false;

            // The motor lookup passes both flags as true, unlike the sensor lookups, which pass
            // false.
            Result<ControladorMotorEletrico, AvisosControladorMotorEletrico>
                motorEletrico = await bus.Send(new ObterControladorMotorEletrico(solicitante, secao.ComponenteTeorico0.IdentidadeComponente, true, true), cancellationToken).NoSync();

            ControladorMotorEletrico? controladorMotor;

            if (motorEletrico.TryGetValue(out controladorMotor, out _))
                await ConfigurarControladorMotor(controladorMotor, dispositivoControlando).NoSync();
            else
                return false;
        }

        return true;
    }

    /// <summary>
    /// Rebuilds the assignments from what the device's microcontroller reports: the first precise
    /// position sensor becomes the position sensor, and sections get fixed component numbers on the
    /// microcontroller of the last motor controller listed. Returns false, possibly with the sensor
    /// already reassigned, when there are no precise sensors or fewer motor controllers than
    /// sections. Changes stay in memory until Handle calls Alterar.
    /// </summary>
    private async Task<bool> Configurar(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando
        , CancellationToken cancellationToken)
    {
        IdentidadeMicrocontrolador identidadeMicrocontrolador = await ServicoSessaoDeTrabalho.ObterMicrocontrolador(bus, solicitante, dispositivoControlando.IdentidadeEletronica,
            cancellationToken).NoSync();

        Result<SensorPosicaoPreciso[], AvisosSensorPosicaoPreciso> cstSensoresPosicaoPreciso =
            await bus.Send(new ObterTodosSensoresPosicaoPreciso(solicitante, identidadeMicrocontrolador), cancellationToken).NoSync();

        SensorPosicaoPreciso[]? sensoresPosicaoPreciso;

        // A failed lookup and an empty list are treated alike, so indexing element 0 below cannot
        // go out of range.
        if (!cstSensoresPosicaoPreciso.TryGetValue(out sensoresPosicaoPreciso, out _) || sensoresPosicaoPreciso.Length == 0)
            return false;

        dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensoresPosicaoPreciso[0].Identidade;

        Result<ControladorMotorEletrico[], AvisosControladorMotorEletrico> cstControladorMotorEletrico =
            await bus.Send(new ObterTodosControladoresMotorEletrico(solicitante, identidadeMicrocontrolador), cancellationToken).NoSync();

        ControladorMotorEletrico[]? controladorMotor;

        // Example: two sections with three controllers listed passes; four sections with three
        // controllers returns false before any section is touched.
        if (!(cstControladorMotorEletrico.TryGetValue(out controladorMotor, out _) && controladorMotor.Length >= dispositivoControlando.Secoes.Count))
            return false;

        // Section 0, when there is one, is set to component 45 on the microcontroller of the last
        // motor controller listed. An identity already at 45 is left alone, even if it is on
        // another microcontroller.
        if (dispositivoControlando.Secoes.Count > 0 && (
            dispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente == null || dispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente.Valor !=
            45))
            dispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente = new IdentidadeComponente(
                controladorMotor[controladorMotor.Length - 1].Identidade.IdentidadeMicrocontrolador, 45);


        // Sections 1 and 2 get components 38 and 39 only when there are exactly three sections;
        // with two or four sections, sections from 1 on keep their identity. Unlike section 0,
        // these compare the whole identity, so a 38 or 39 on another microcontroller is replaced.
        if (dispositivoControlando.Secoes.Count == 3)
        {
            if (dispositivoControlando.Secoes[1].ComponenteTeorico0.IdentidadeComponente == null || dispositivoControlando.Secoes[1].ComponenteTeorico0.IdentidadeComponente != new IdentidadeComponente(
                    controladorMotor[controladorMotor.Length - 1].Identidade.IdentidadeMicrocontrolador, 38))
                dispositivoControlando.Secoes[1].ComponenteTeorico0.IdentidadeComponente = new IdentidadeComponente(
                    controladorMotor[controladorMotor.Length - 1].Identidade.IdentidadeMicrocontrolador, 38);

            if (dispositivoControlando.Secoes[2].ComponenteTeorico0.IdentidadeComponente == null || dispositivoControlando.Secoes[2].ComponenteTeorico0.IdentidadeComponente != new IdentidadeComponente(
                    controladorMotor[controladorMotor.Length - 1].Identidade.IdentidadeMicrocontrolador, 39))
                dispositivoControlando.Secoes[2].ComponenteTeorico0.IdentidadeComponente = new IdentidadeComponente(
                    controladorMotor[controladorMotor.Length - 1].Identidade.IdentidadeMicrocontrolador, 39);
        }


        // Up to the first three controllers in the returned list are tuned, not through the
        // section assignments made above.
        foreach (ControladorMotorEletrico controlador in controladorMotor.Take(3))
            await ConfigurarControladorMotor(controlador, dispositivoControlando).NoSync();


        return true;
    }

    /// <summary>
    /// Brings one motor controller's PID gains and pulses per revolution in line with the device
    /// parameters, sending a single configure command when at least one value differs. The returned
    /// device is the same object passed in, and both callers ignore it.
    /// </summary>
    private async Task<DispositivoControlando<ParametroTipoAplicacaoFertil>> ConfigurarControladorMotor(ControladorMotorEletrico controladorMotorEletrico, DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando)
    {
        bool config = false;

        // Defaults apply only when the proportional gain is zero or null and the other three are
        // exactly zero; a null derivative, integral or pulse count blocks them. Example: all four
        // at 0 become P=7, I=4, D=0.5 and 8 pulses, written into the device parameters themselves,
        // so they persist if the device is later saved through Alterar.
        if ((dispositivoControlando.Parametros.ProporcionalP1 == 0f || dispositivoControlando.Parametros.ProporcionalP1 == null) &&
            dispositivoControlando.Parametros.DerivativaP1 == 0f &&
            dispositivoControlando.Parametros.IntegralP1 == 0f &&
            dispositivoControlando.Parametros.QuantidadePulsosPorVoltaP1 == 0f)
        {
            dispositivoControlando.Parametros.ProporcionalP1 = 7;
            dispositivoControlando.Parametros.IntegralP1 = 4;
            dispositivoControlando.Parametros.DerivativaP1 = 0.5f;
            dispositivoControlando.Parametros.QuantidadePulsosPorVoltaP1 = 8;
        }

        // Each value is copied only when it is set and different; a null parameter leaves the
        // controller's current setting. Example: a controller at P=7, I=3, D=0.5 and 8 pulses
        // against the defaults gets only Integral changed to 4, and one command is sent.
        if (dispositivoControlando.Parametros.ProporcionalP1 != null && controladorMotorEletrico.Configuracao.Proporcional != (float)dispositivoControlando.Parametros.ProporcionalP1)
        {
            controladorMotorEletrico.Configuracao.Proporcional = (float)dispositivoControlando.Parametros.ProporcionalP1;
            config = true;
        }

        if (dispositivoControlando.Parametros.DerivativaP1 != null && controladorMotorEletrico.Configuracao.Derivativa != (float)dispositivoControlando.Parametros.DerivativaP1)
        {
            controladorMotorEletrico.Configuracao.Derivativa = (float)dispositivoControlando.Parametros.DerivativaP1;
            config = true;
        }

        if (dispositivoControlando.Parametros.IntegralP1 != null && controladorMotorEletrico.Configuracao.Integral != (float)dispositivoControlando.Parametros.IntegralP1)
        {
            controladorMotorEletrico.Configuracao.Integral = (float)dispositivoControlando.Parametros.IntegralP1;
            config = true;
        }

        if (dispositivoControlando.Parametros.QuantidadePulsosPorVoltaP1 != null && controladorMotorEletrico.Configuracao.PulsosPorVolta !=
            (float)dispositivoControlando.Parametros.QuantidadePulsosPorVoltaP1)
        {
            // Compared as a float but stored after conversion to ushort, so a fractional pulse
            // count is truncated when written.
            controladorMotorEletrico.Configuracao.PulsosPorVolta = (ushort)dispositivoControlando.Parametros.QuantidadePulsosPorVoltaP1;
            config = true;
        }

        if (config)
        {
            // The configure command targets the controller passed in.
            ConfigurarControladorMotorEletrico configurar = new ConfigurarControladorMotorEletrico(dispositivoControlando.Identidade.IdentidadeDispositivo,
                controladorMotorEletrico.Identidade,
                controladorMotorEletrico.Configuracao);
            // Sent without the cancellation token, so cancelling the request does not cancel this
            // command.
            await bus.Send(configurar).NoSync();
        }

        return dispositivoControlando;
    }
}
