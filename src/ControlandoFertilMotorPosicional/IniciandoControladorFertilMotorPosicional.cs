/*
 * Starts a positional-motor fertilizer controller. It loads the controlling device record, or
 * creates it, creating the applying device record first when needed. It then checks that the
 * components the record points to can still be fetched over the bus. When allowed, it rediscovers
 * components, stores the result and hands the device to the shared controller service to start.
 * ChegarConfiguracao only reads over the bus, while Configurar writes component identities into
 * the in-memory device, so Handle calls Alterar afterwards for those identities to be stored.
 * Failures met along the way come back as warnings cast to AvisosFertilMotorPosicional.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging; 
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando; 
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao; 
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorPosicional;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorPosicional.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo.Dados;

using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;


namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilMotorPosicional;

/// <summary>
/// The bus serves both the repositories and the component queries. The factory builds the
/// type-specific controller that the controller service starts.
/// </summary>
sealed class IniciandoControladorFertilMotorPosicional(Bus bus,
    ServicoControladorEspecificoFabrica<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> fabricaControladorEspecifico,
    ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador)
        : CommandHandler<IniciarControlador<AvisosFertilMotorPosicional>, AvisosFertilMotorPosicional>
{
    /// <summary>
    /// Passed to the repository lookups so that the record read or created is of the
    /// positional-motor controller type.
    /// </summary>
    const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.MotorPosicional; 

    /// <summary>
    /// Order matters: the record must exist before it is checked, and it must be checked (and, if
    /// reconfigured, stored) before Inicializar runs.
    /// </summary>
    public async Task<AvisosFertilMotorPosicional> Handle(IniciarControlador<AvisosFertilMotorPosicional> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
    {
        // A failed read is not final. It falls into the creation path below, and the aviso
        // variable is reused there.
        Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando> cstDispositivoControlando = await RepositorioDispositivoControlandoFertil.Obter(bus, request.Solicitante, request.IdentidadeDispositivo, IdentidadeTipoControlador, cancellationToken).NoSync();
        if (!cstDispositivoControlando.TryGetValue(out DispositivoControlando<ParametroTipoAplicacaoFertil>? dispositivoControlando, out var aviso))
        {
            // The applying device record has to be in place before the controlling one is created.
            // Only its success matters, because the value is discarded.
            Result<DispositivoAplicando<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil>, AvisosDispositivoAplicando> cstDispositivoAplicando = await RepositorioDispositivoAplicandoFertil.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo, cancellationToken).NoSync();
            if (!cstDispositivoAplicando.TryGetValue(out _, out var avisoAplicacao))
                return (AvisosFertilMotorPosicional)avisoAplicacao;

            // Created with a single length of 3.0 metres as its initial list. A failure here ends
            // the start with that warning.
            cstDispositivoControlando = await RepositorioDispositivoControlandoFertil.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo, IdentidadeTipoControlador, new Metre[] { new Metre(3.0) }, cancellationToken).NoSync();
            if (!cstDispositivoControlando.TryGetValue(out dispositivoControlando, out aviso))
                return (AvisosFertilMotorPosicional)aviso;
        }

        // If this check fails and Reconfigurar is false, the start still goes ahead, with
        // chegouConfiguracao passed to Inicializar as false.
        bool chegouConfiguracao = await ChegarConfiguracao(request.Solicitante, dispositivoControlando, cancellationToken).NoSync();
        if (!chegouConfiguracao && request.Reconfigurar)
        {
            // When Configurar finds no position sensor or motor controllers, the start stops here
            // with a warning.
            chegouConfiguracao = await Configurar(request.Solicitante, dispositivoControlando, cancellationToken).NoSync();

            if (!chegouConfiguracao)
                return AvisosFertilMotorPosicional.NaoFoiPossivelDefinirConfiguracao;

            // Stores the identities Configurar wrote into the device. Any result other than Nenhum
            // stops the start.
            aviso = await RepositorioDispositivoControlandoFertil.Alterar(bus, request.Solicitante, dispositivoControlando, cancellationToken).NoSync();
            if (aviso != AvisosDispositivoControlando.Nenhum)
                return (AvisosFertilMotorPosicional)aviso;
        }

        // The factory is keyed by the type identity stored on the device record. The remaining
        // constants are passed positionally to Inicializar, and the domain event it returns is
        // turned into a warning by AdaptadorControlador.
        DomainEvent resultado = await servicoControlador.Inicializar(request.Solicitante, dispositivoControlando, request.SessaoDoDispositivo, fabricaControladorEspecifico.Criar(dispositivoControlando.Identidade.IdentidadeTipoControlador),
            new Millisecond(100.0f), chegouConfiguracao, true, true, new Minute(1.0f), new Second(2.0f),
            false, new Metre(0.0), new Millisecond(0.0f),
            false, false, 0.98f, cancellationToken).NoSync();

        return (AvisosFertilMotorPosicional)AdaptadorControlador.CriarAvisosControlador(resultado);
    }

    /// <summary>
    /// Returns true only when every assigned component is found. A missing position sensor, missing
    /// section motor, or any lookup that fails gives false.
    /// </summary>
    async Task<bool> ChegarConfiguracao(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando, CancellationToken cancellationToken)
    {
        if (dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente == null)
            return false;
        var sensorPosicao = await bus.Send(new ObterSensorPosicao(solicitante, dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false), cancellationToken).NoSync();
        // The same identity is tried first as a regular position sensor and then as a precise one.
        // Finding it as either is enough.
        if (!sensorPosicao.TryGetValue(out SensorPosicao? _, out AvisosSensorPosicao? _))
        {
            var sensorPosicaoPreciso = await bus.Send(new ObterSensorPosicaoPreciso(solicitante, dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente, false, false), cancellationToken).NoSync();
            if (!sensorPosicaoPreciso.TryGetValue(out SensorPosicaoPreciso? _, out AvisosSensorPosicaoPreciso? _))
                return false;
        }
        // The depth sensor is optional: it is checked only when one has been assigned, and an
        // unassigned one does not fail the check.
        if (dispositivoControlando.ComponenteTeorico1.IdentidadeComponente != null)
        {
            var sensorProfundidade = await bus.Send(new ObterSensorProfundidade(solicitante, dispositivoControlando.ComponenteTeorico1.IdentidadeComponente, true, true), cancellationToken).NoSync();
            if (!sensorProfundidade.TryGetValue(out SensorProfundidade? _, out AvisosSensorProfundidade? _))
                return false;
        }

        // Each section needs both its motor controller and its fertilizer sensor to resolve. With
        // no sections, the result depends only on the sensors checked above.
        foreach (DispositivoControlandoSecao<ParametroTipoAplicacaoFertil> secao in dispositivoControlando.Secoes)
        {
            if (secao.ComponenteTeorico0.IdentidadeComponente == null)
                return false;
            var motorEletrico = await bus.Send(new ObterControladorMotorPosicional(solicitante, secao.ComponenteTeorico0.IdentidadeComponente, true, true), cancellationToken).NoSync();
            if (!motorEletrico.TryGetValue(out ControladorMotorPosicional? _, out AvisosControladorMotorPosicional? _))
                return false;

            var sensorAdubo = await bus.Send(new ObterSensorAdubo(solicitante, secao.ComponenteTeorico1.IdentidadeComponente, true, true), cancellationToken).NoSync();
            if (!sensorAdubo.TryGetValue(out SensorAdubo? _, out AvisosSensorAdubo? _))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Writes component identities into dispositivoControlando without storing them. It returns
    /// false only when no position sensor exists or not enough motor controllers appear in time.
    /// </summary>
    async Task<bool> Configurar(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando, CancellationToken cancellationToken)
    {
        var cstSensoresPosicaoPreciso = await bus.Send(new ObterTodosSensoresPosicaoPreciso(solicitante, null), cancellationToken).NoSync();

        // Precise position sensors are preferred, and regular ones are used only when that query
        // fails or returns none. The first element is taken in the order returned, unsorted,
        // unlike the other component lists below.
        if (!cstSensoresPosicaoPreciso.TryGetValue(out SensorPosicaoPreciso[]? sensoresPosicaoPreciso, out _) || sensoresPosicaoPreciso.Length == 0)
        {
            Result<SensorPosicao[], AvisosSensorPosicao> cstSensoresPosicao = await bus.Send(new ObterTodosSensoresPosicao(solicitante, null), cancellationToken).NoSync();
            if (!cstSensoresPosicao.TryGetValue(out SensorPosicao[]? sensoresPosicao, out _) || sensoresPosicao.Length == 0)
                return false;
            dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensoresPosicao[0].Identidade;
        }
        else
        {
            dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensoresPosicaoPreciso[0].Identidade;
        }

        int tentativas = 0;
        while (true)
        {
            Result<ControladorMotorPosicional[], AvisosControladorMotorPosicional> cstControladorMotorPosicional = await bus.Send(new ObterTodosControladoresMotorPosicional(solicitante, null), cancellationToken).NoSync();

            // There must be at least as many motor controllers as sections, and any extra
            // controllers are ignored.
            if (!cstControladorMotorPosicional.TryGetValue(out ControladorMotorPosicional[]? controladorMotor, out _) || controladorMotor.Length < dispositivoControlando.Secoes.Count)
            {
                await Task.Delay(1000, cancellationToken).NoSync();
                // The post-increment compares the old count, so the query runs up to five times
                // with a one-second wait after each miss (about five seconds) before this gives
                // up and reports failure.
                if (tentativas++ > 3)
                {
                    return false;
                }

                continue;
            }

            // Sorting by identity value makes the pairing stable across runs. For example,
            // controllers with values 7, 2 and 5 become 2, 5, 7, so sections 0, 1 and 2 receive 2,
            // 5 and 7.
            controladorMotor = [.. controladorMotor.OrderBy(x => x.Identidade.Valor)];

            for (int i = 0; i < dispositivoControlando.Secoes.Count; i++)
            {
                // Whatever the condition finds, the section ends up holding controller i's
                // identity.
                if (dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente == null || dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente != controladorMotor[i].Identidade)
                    dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente = controladorMotor[i].Identidade;
            }

            Result<SensorProfundidade[], AvisosSensorProfundidade> cstSensorProfundidade = await bus.Send(new ObterTodosSensoresProfundidade(solicitante, null), cancellationToken).NoSync();

            // When the query fails or returns no depth sensors, any previously assigned depth
            // sensor is kept. Otherwise the lowest identity is chosen.
            if (cstSensorProfundidade.TryGetValue(out SensorProfundidade[]? sensorProfundidades, out _) && sensorProfundidades.Length > 0)
            {
                sensorProfundidades = [.. sensorProfundidades.OrderBy(x => x.Identidade.Valor)];
                if (dispositivoControlando.ComponenteTeorico1.IdentidadeComponente == null || dispositivoControlando.ComponenteTeorico1.IdentidadeComponente != sensorProfundidades[0].Identidade)
                    dispositivoControlando.ComponenteTeorico1.IdentidadeComponente = sensorProfundidades[0].Identidade;
            }

            Result<SensorAdubo[], AvisosSensorAdubo> cstSensorAdubo = await bus.Send(new ObterTodosSensoresAdubo(solicitante, null), cancellationToken).NoSync();

            if (cstSensorAdubo.TryGetValue(out SensorAdubo[]? sensorAdubo, out _))
            {
                sensorAdubo = [.. sensorAdubo.OrderBy(x => x.Identidade.Valor)];

                // Pairs only as many sections as there are sensors. With 2 fertilizer sensors and
                // 3 sections, tam is 2 and section 2 keeps whatever sensor it already had.
                int tam = sensorAdubo.Length < dispositivoControlando.Secoes.Count ? sensorAdubo.Length : dispositivoControlando.Secoes.Count;
                for (int i = 0; i < tam; i++)
                {
                    if (dispositivoControlando.Secoes[i].ComponenteTeorico1.IdentidadeComponente == null || dispositivoControlando.Secoes[i].ComponenteTeorico1.IdentidadeComponente != sensorAdubo[i].Identidade)
                        dispositivoControlando.Secoes[i].ComponenteTeorico1.IdentidadeComponente = sensorAdubo[i].Identidade;
                }
            }

            // Only a shortage of motor controllers makes the loop repeat. The depth and fertilizer
            // queries run once, after the motors have been assigned.
            break;
        }

        // Success does not require any depth or fertilizer sensor to have been found.
        // ChegarConfiguracao in the caller will still reject sections left without a resolvable
        // fertilizer sensor.
        return true;
    }
}
