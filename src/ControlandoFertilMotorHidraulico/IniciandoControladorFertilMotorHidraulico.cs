/*
 * Handles the start-controller command for the FertilMotorHidraulico fertilizer controller type.
 * It reports problems as a warning value rather than throwing. Handle loads the controlling
 * device; when none exists, it first obtains or creates the applying device and then creates the
 * controlling device. It then checks over the bus that every component the stored configuration
 * points at can be found. When that check fails and the request asks for reconfiguration,
 * Configurar reassigns components listed on the device's microcontroller, and the changed device
 * is saved. Finally the shared controller service is initialized with a controller built by the
 * factory, and its result is turned into warnings.
 */
using System;
using System.Linq;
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
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulico;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Enumeradores;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Enumeradores;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotor;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoDispositivosAplicando;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilMotorHidraulico
{
    /// <summary>
    /// Holds no per-request state of its own; each call works only on the device objects it loads,
    /// plus the injected dependencies.
    /// </summary>
    sealed class IniciandoControladorFertilMotorHidraulico : CommandHandler<IniciarControlador<AvisosFertilMotorHidraulico>,
                                                                             AvisosFertilMotorHidraulico>
    {
        /// <summary>
        /// Type key passed to both repository calls, so the device read or created here is always
        /// of this controller type; the factory call later reads the type back from the loaded
        /// device identity instead.
        /// </summary>
        private const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.FertilMotorHidraulico;
        /// <summary>
        /// Shared controller service that performs the actual start at the end of Handle; its
        /// generic arguments fix it to the fertilizer message and parameter types.
        /// </summary>
        private readonly ServicoControlador
            <MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil>
            servicoControlador;
        /// <summary>
        /// Every repository call and component query goes through this bus with Send, and each is
        /// awaited before the next one starts.
        /// </summary>
        private readonly Bus bus;
        /// <summary>
        /// Builds the type-specific controller object that Handle passes into Inicializar.
        /// </summary>
        private readonly ServicoControladorEspecificoFabrica
            <MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil>
            fabricaControladorEspecifico;
        /// <summary>
        /// Only stores the three dependencies; nothing is validated or called here.
        /// </summary>
        public IniciandoControladorFertilMotorHidraulico(Bus bus,
                                                         ServicoControladorEspecificoFabrica
                                                             <MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil>
                                                             fabricaControladorEspecifico,
                                                         ServicoControlador
                                                             <MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil>
                                                             servicoControlador)
        {
            // Assigned once here and never replaced, so every request uses the same service
            // instance.
            this.servicoControlador = servicoControlador;
            this.bus = bus;
            this.fabricaControladorEspecifico = fabricaControladorEspecifico;
        }
        /// <summary>
        /// Each early return casts another enum to AvisosFertilMotorHidraulico; an enum cast keeps
        /// the underlying number, so the caller receives the member with the same numeric value.
        /// </summary>
        public async Task<AvisosFertilMotorHidraulico> Handle(IniciarControlador<AvisosFertilMotorHidraulico> request,
                                                              EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            // Container de dispositivo da configuração
            var cstDispositivoControlando = await RepositorioDispositivoControlandoFertil.Obter(bus,
                                                                                                request.Solicitante,
                                                                                                request.IdentidadeDispositivo,
                                                                                                IdentidadeTipoControlador,
                                                                                                cancellationToken).NoSync();
            // A failed lookup leads to creation: the applying device for the same identity is
            // obtained or created first, and if that fails the command stops before any
            // controlling device is created.
            if (!cstDispositivoControlando.TryGetValue(out var dispositivoControlando, out var avisosDispositivoControlando))
            {
                // Container de dispositivo da aplicação
                var cstDispositivoAplicando = await RepositorioDispositivoAplicandoFertil.ObterOuInicializar(bus,
                                                                                                             request.Solicitante,
                                                                                                             request.IdentidadeDispositivo,
                                                                                                             cancellationToken).NoSync();
                // The applying device itself is discarded; only its success matters here, and its
                // warnings are returned by numeric cast when it fails.
                if (!cstDispositivoAplicando.TryGetValue(out _, out var avisosDispositivoAplicando))
                    return (AvisosFertilMotorHidraulico)avisosDispositivoAplicando;
                // Creates the controlling device with the same identity and type key as the first
                // lookup, passing a single-element array holding 3 metres.
                cstDispositivoControlando = await RepositorioDispositivoControlandoFertil.ObterOuInicializar(bus,
                                                                                                            request.Solicitante,
                                                                                                            request.IdentidadeDispositivo,
                                                                                                            IdentidadeTipoControlador,
                                                                                                            new Metre[] { new Metre(3d) },
                                                                                                            cancellationToken).NoSync();
                // If creation also fails its warnings are returned; otherwise
                // dispositivoControlando is set for the rest of Handle, on both paths.
                if (!cstDispositivoControlando.TryGetValue(out dispositivoControlando, out avisosDispositivoControlando))
                    return (AvisosFertilMotorHidraulico)avisosDispositivoControlando;
            }
            // False means that a required reference is empty or that a referenced component was
            // not found on the bus.
            Boolean chegouConfiguracao = await ChegarConfiguracao(request.Solicitante, dispositivoControlando, cancellationToken).NoSync();
            // Without Reconfigurar a failed check does not stop the command: initialization still
            // runs, receiving chegouConfiguracao as false.
            if (!chegouConfiguracao && request.Reconfigurar)
            {
                // Configurar writes component identities into dispositivoControlando in place.
                // After this call chegouConfiguracao holds Configurar's own result, not a second
                // run of ChegarConfiguracao.
                chegouConfiguracao = await Configurar(request.Solicitante, dispositivoControlando, cancellationToken).NoSync();
                // On failure the else branch returns DispositivoFaltaComponenteFisico; the
                // references Configurar already changed stay only in memory, because Alterar is
                // not called.
                if (chegouConfiguracao)
                {
                    // Saves the mutated device so the new component references persist; it must
                    // come after Configurar, which changed only the in-memory object.
                    avisosDispositivoControlando = await RepositorioDispositivoControlandoFertil.Alterar(bus,
                                                                                                         request.Solicitante,
                                                                                                         dispositivoControlando,
                                                                                                         cancellationToken).NoSync();
                    // Any warning other than Nenhum aborts before initialization, so the
                    // controller never starts with an unsaved configuration.
                    if (avisosDispositivoControlando != AvisosDispositivoControlando.Nenhum)
                        return (AvisosFertilMotorHidraulico)avisosDispositivoControlando;
                }
                else
                    return AvisosFertilMotorHidraulico.DispositivoFaltaComponenteFisico;
            }
            // The factory is keyed by the type stored on the device, and chegouConfiguracao tells
            // the service whether the configuration was confirmed. The other arguments are fixed
            // literals for this controller type (100 ms, 1 minute, 2 seconds, 0 metres, 0 ms, 0.98
            // and boolean flags), whose meaning is defined by the service.
            var cstInicializacao = await servicoControlador.Inicializar(request.Solicitante,
                                                                        dispositivoControlando,
                                                                        request.SessaoDoDispositivo,
                                                                        fabricaControladorEspecifico.Criar(dispositivoControlando.Identidade.IdentidadeTipoControlador),
                                                                        new Millisecond(100f),
                                                                        chegouConfiguracao,
                                                                        true,
                                                                        true,
                                                                        new Minute(1),
                                                                        new Second(2),
                                                                        false,
                                                                        new Metre(0d),
                                                                        new Millisecond(0),
                                                                        false,
                                                                        false,
                                                                        0.98f,
                                                                        cancellationToken).NoSync();
            // The adapter turns the service result into generic controller warnings, and the cast
            // maps them by numeric value as on the early returns.
            return (AvisosFertilMotorHidraulico)AdaptadorControlador.CriarAvisosControlador(cstInicializacao);
        }
        /// <summary>
        /// Existe a configuração? Se existe o componente físico correspondente referenciado na configuração? 
        /// </summary>
        private async Task<Boolean> ChegarConfiguracao(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando, CancellationToken cancellationToken)
        {
            // Caixa de posição
            if (dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente is null) return false;
            // A position sensor reference passes if it resolves as either a basic or a precise
            // position sensor. The basic lookup is tried first.
            var sensorPosicao = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.ObterSensorPosicao(solicitante,
                                                                                                                                                 dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente,
                                                                                                                                                 false,
                                                                                                                                                 false),
                                               cancellationToken).NoSync();
            // Both out values are discarded; only whether the query produced a value matters. The
            // precise lookup runs only after the basic one fails.
            if (!sensorPosicao.TryGetValue(out var _, out var _))
            {
                var sensorPosicaoPreciso = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.ObterSensorPosicaoPreciso(solicitante,
                                                                                                                                                                          dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente,
                                                                                                                                                                          false,
                                                                                                                                                                          false),
                                                          cancellationToken).NoSync();
                // The same identity matches neither sensor kind, so the configuration counts as
                // not present.
                if (!sensorPosicaoPreciso.TryGetValue(out var _, out var _))
                    return false;
            }
            // Pressão no regulador de rotação
            if (dispositivoControlando.ComponenteTeorico1.IdentidadeComponente is not null)
            {
                // The depth sensor is optional: an empty reference passes, but a reference that is
                // set must resolve.
                var sensorProfundidade = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade.ObterSensorProfundidade(solicitante,
                                                                                                                                                                       dispositivoControlando.ComponenteTeorico1.IdentidadeComponente,
                                                                                                                                                                       true,
                                                                                                                                                                       true),
                                                        cancellationToken).NoSync();
                // A set but unresolvable depth sensor reference fails the whole check, even though
                // an empty one would pass.
                if (!sensorProfundidade.TryGetValue(out var _, out var _))
                    return false;
            }
            // Every section must resolve both its motor controller and its fertilizer sensor, and
            // the first one missing ends the check with false. With zero sections the loop adds no
            // condition.
            foreach (var secao in dispositivoControlando.Secoes)
            {
                // Motor hidráulico
                if (secao.ComponenteTeorico0.IdentidadeComponente is null) return false;
                // The motor controller reference of each section is required; an empty one returns
                // false before any query is sent.
                var motorHidraulico = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotor.ObterControladorMotor(solicitante,
                                                                                                                                                                     secao.ComponenteTeorico0.IdentidadeComponente,
                                                                                                                                                                     true,
                                                                                                                                                                     true),
                                                    cancellationToken).NoSync();
                // A reference that is set but not found on the bus also fails the check.
                if (!motorHidraulico.TryGetValue(out var _, out var _))
                    return false;
                // sensor de consumo de adubo
                var sensorAdubo = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo.ObterSensorAdubo(solicitante,
                                                                                                                                                   secao.ComponenteTeorico1.IdentidadeComponente,
                                                                                                                                                   true,
                                                                                                                                                   true),
                                                 cancellationToken).NoSync();
                // The fertilizer sensor query for this section must return a value; otherwise the
                // check returns false.
                if (!sensorAdubo.TryGetValue(out var _, out var _))
                    return false;
            }
            // Reached only after the position sensor, any depth sensor that is set and the
            // components of every section have all resolved.
            return true;
        }

        /// <summary>
        /// Configura 
        /// </summary>
        private async Task<Boolean> Configurar(IdentidadeDispositivo solicitante, DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando, CancellationToken cancellationToken)
        {
            // Identidade Eletrônica
            IdentidadeMicrocontrolador identidadeMicrocontrolador
                = await ServicoSessaoDeTrabalho.ObterMicrocontrolador(bus, solicitante, dispositivoControlando.IdentidadeEletronica, cancellationToken).NoSync();
            // Caixa de posição
            var cstSensoresPosicaoPreciso = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso
                                                                                                                                 .ObterTodosSensoresPosicaoPreciso(solicitante, identidadeMicrocontrolador),
                                                           cancellationToken).NoSync();
            // Precise position sensors on this microcontroller are preferred. The code falls back
            // to the basic list when the precise query fails or returns an empty array.
            if (!cstSensoresPosicaoPreciso.TryGetValue(out var sensoresPosicaoPreciso, out _)
             || sensoresPosicaoPreciso.Length == 0)
            {
                // Caixa de posição
                var cstSensoresPosicao = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao
                                                                                                                      .ObterTodosSensoresPosicao(solicitante, null),
                                                        cancellationToken).NoSync();
                // Without any position sensor there is nothing to assign, and the method reports
                // failure.
                if (!cstSensoresPosicao.TryGetValue(out var sensoresPosicao, out _) || sensoresPosicao.Length == 0)
                    return false;
                // Takes the first basic sensor in the order returned, without sorting.
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensoresPosicao[0].Identidade;
            }
            else
            {
                // Takes the first precise sensor in the order returned by the query, again without
                // sorting.
                dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensoresPosicaoPreciso[0].Identidade;
            }
            // Pressão no regulador de rotação
            // Tentar cinco vezes porque pode haver sobrecarga nos processamentos internos
            Int32 tentativas = 0;
            // Only the motor controller query is retried. The depth and fertilizer queries run
            // once, after that query succeeds, and then the loop breaks.
            while (true)
            {
                var cstControladorMotorHidraulico = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotor
                                                                                                                          .ObterTodosControladoresMotor(solicitante, identidadeMicrocontrolador),
                                                                   cancellationToken).NoSync();
                // The query must return at least one motor controller per section; for example, 3
                // sections with only 2 controllers counts as a failure and is retried.
                if (!cstControladorMotorHidraulico.TryGetValue(out var controladorMotor, out _)
                 || controladorMotor.Length < dispositivoControlando.Secoes.Count)
                {
                    // Para liberar processador com o serviço de escrita de dados
                    await Task.Delay(1000, cancellationToken).NoSync();
                    // Trace: tentativas is checked as 0, 1, 2 and 3 without stopping, and on the
                    // fifth failure it is 4 > 3, so the method returns false after five one-second
                    // delays. A cancellation during the delay propagates out of Task.Delay.
                    if (tentativas++ > 3) 
                        return false;
                    // Repeats the whole motor controller query; the position sensor already
                    // assigned above is not looked up again.
                    continue;
                }
                // Sorts controllers by ascending Identidade.Valor and assigns them by index.
                // Example: values 7, 3 and 5 with 2 sections become 3, 5, 7; section 0 gets 3,
                // section 1 gets 5, and 7 stays unassigned.
                controladorMotor = controladorMotor.OrderBy(x => x.Identidade.Valor).ToArray();
                for (Int32 i = 0; i < dispositivoControlando.Secoes.Count; i++)
                {
                    // Writes only when the reference is empty or different, so every section ends
                    // up pointing at controladorMotor[i] either way.
                    if (dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente is null
                     || dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente != controladorMotor[i].Identidade)
                        dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente = controladorMotor[i].Identidade;
                }
                // The depth sensor is best effort: if the query fails or returns nothing, the
                // existing reference is left as it was.
                var cstSensorProfundidade = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade
                                                                                                                            .ObterTodosSensoresProfundidade(solicitante, identidadeMicrocontrolador),
                                                           cancellationToken).NoSync();
                if (cstSensorProfundidade.TryGetValue(out var sensorProfundidades, out _)
                 && sensorProfundidades.Length > 0)
                {
                    // The sensor with the lowest Valor is chosen, so the result does not depend on
                    // the order the query returns.
                    sensorProfundidades = sensorProfundidades.OrderBy(x => x.Identidade.Valor).ToArray();
                    if (dispositivoControlando.ComponenteTeorico1.IdentidadeComponente is null
                     || dispositivoControlando.ComponenteTeorico1.IdentidadeComponente != sensorProfundidades[0].Identidade)
                        dispositivoControlando.ComponenteTeorico1.IdentidadeComponente = sensorProfundidades[0].Identidade;
                }
                var cstSensorAdubo = await bus.Send(new Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo.ObterTodosSensoresAdubo(solicitante, identidadeMicrocontrolador),
                                                    cancellationToken).NoSync();
                // If the fertilizer sensor query fails, the loop ends and the method still returns
                // true; the sections keep their previous fertilizer references.
                if (!cstSensorAdubo.TryGetValue(out var sensorAdubo, out _))
                    break;
                // Sorted ascending by Valor so that section i is paired with the i-th sensor, the
                // same pairing as the motor controllers.
                sensorAdubo = sensorAdubo.OrderBy(x => x.Identidade.Valor).ToArray();
                // Uses the smaller count. Example: 3 sections and 2 sensors give tam = 2, so
                // section 2 keeps its earlier reference.
                Int32 tam = sensorAdubo.Length < dispositivoControlando.Secoes.Count ? sensorAdubo.Length : dispositivoControlando.Secoes.Count;
                for (Int32 i = 0; i < tam; i++)
                {
                    if (dispositivoControlando.Secoes[i].ComponenteTeorico1.IdentidadeComponente is null
                     || dispositivoControlando.Secoes[i].ComponenteTeorico1.IdentidadeComponente != sensorAdubo[i].Identidade)
                        dispositivoControlando.Secoes[i].ComponenteTeorico1.IdentidadeComponente = sensorAdubo[i].Identidade;
                }
                // Leaves the retry loop after a single pass that found enough motor controllers.
                break;
            }
            // True means the position sensor and every section's motor controller were assigned;
            // the depth and fertilizer sensors may be unchanged.
            return true;
        }
    }
}
