/*
 * Starts a simulated fertilizer controller for one device in response to an IniciarControlador
 * command. Handle first loads or creates the controlling-device record, creating the
 * applying-device record it depends on when needed. It then checks whether the record's position
 * sensor, its ComponenteTeorico1 slot and each section's motor driver can be found on the bus.
 * When they can't and the request asks for reconfiguration, it binds the sections to internal
 * simulated motor drivers and persists the change. Next it pushes the device parameters into each
 * motor driver's configuration and gives the device to the controller service to initialize. The
 * same device object is changed in place and passed through every step, so the steps depend on
 * their order.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilSimulado;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotor;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorEletrico;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloFrequencia;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorEletrico.Dados;
using Solribex.Maquina.Controladores.Modelo.AgregadoDispositivosAplicando;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilSimulado
{
   /// <summary>
   /// Gerencia comandos para iniciar uma aplicação.
   /// </summary>
   internal sealed class IniciandoControladorFertilSimulado :
      CommandHandler<
         IniciarControlador<AvisosFertilSimulado>,
         AvisosFertilSimulado>
   {
      /// <summary>
      /// Carries every repository call, component query and component command made by this handler.
      /// </summary>
      private readonly Bus bus;
      /// <summary>
      /// Runs the final initialization in Handle; its result is the domain event that becomes the
      /// returned warnings.
      /// </summary>
      private readonly ServicoControlador<
      MetasSensorFertil,
      MetasAlarmeFertil,
      MetasIndicadorFertil,
      ParametroTipoAplicacaoFertil,
      IndicadoresFertil,
      SensoresFertil,
      ComandoFertil> servicoControlador;

      /// <summary>
      /// Builds the controller-type-specific service handed to Inicializar, chosen from the
      /// device's own controller type identity.
      /// </summary>
      private readonly ServicoControladorEspecificoFabrica<
      MetasSensorFertil,
      MetasAlarmeFertil,
      MetasIndicadorFertil,
      ParametroTipoAplicacaoFertil,
      IndicadoresFertil,
      SensoresFertil,
      ComandoFertil> fabricaControladorEspecifico;

      /// <summary>
      /// Only stores the three dependencies; nothing is called here.
      /// </summary>
      public IniciandoControladorFertilSimulado(
         Bus bus,
         ServicoControladorEspecificoFabrica<
         MetasSensorFertil,
         MetasAlarmeFertil,
         MetasIndicadorFertil,
         ParametroTipoAplicacaoFertil,
         IndicadoresFertil,
         SensoresFertil,
         ComandoFertil> fabricaControladorEspecifico,
         ServicoControlador<
         MetasSensorFertil,
         MetasAlarmeFertil,
         MetasIndicadorFertil,
         ParametroTipoAplicacaoFertil,
         IndicadoresFertil,
         SensoresFertil,
         ComandoFertil> servicoControlador)
      {
         this.servicoControlador = servicoControlador;
         this.bus = bus;
         this.fabricaControladorEspecifico = fabricaControladorEspecifico;
      }

      /// <summary>
      /// Every repository lookup and creation in Handle uses this Simulado type, so records of
      /// other controller types for the same device are never touched here.
      /// </summary>
      const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.Simulado;

      /// <summary>
      /// Works as a chain of steps where each failing step returns its own warnings at once. The
      /// steps are: load or create the record, cap the section count, check the bindings,
      /// optionally rebind and persist, configure the motor drivers, and initialize.
      /// </summary>
      public async Task<AvisosFertilSimulado> Handle(
         IniciarControlador<AvisosFertilSimulado> request,
         EventPublisher eventPublisher,
         CancellationToken cancellationToken)
      {
         // The result holds either the device or warnings; TryGetValue yields one or the other.
         var cstDispositivoControlando =
            await RepositorioDispositivoControlandoFertil.Obter(
               bus,
               request.Solicitante,
               request.IdentidadeDispositivo,
               IdentidadeTipoControlador,
               cancellationToken).NoSync();
         if (!cstDispositivoControlando.TryGetValue(out var dispositivoControlando,
                                                    out var avisosDispositivoControlando))
         {
            // Before a controlling record is created, the applying-device record for the same
            // device must be obtained or initialized; if that fails, its warnings are returned and
            // nothing else runs.
            var cstAplicacao =
               await RepositorioDispositivoAplicandoFertil.ObterOuInicializar(
                  bus,
                  request.Solicitante,
                  request.IdentidadeDispositivo,
                  cancellationToken).NoSync();
            if (!cstAplicacao.TryGetValue(out _, out var avisosDispositivoAplicando))
               return avisosDispositivoAplicando;

            // A newly created record gets a single section of 3 metres.
            var cstDispositivoControlandoNovo =
               await RepositorioDispositivoControlandoFertil.ObterOuInicializar(
                  bus,
                  request.Solicitante,
                  request.IdentidadeDispositivo,
                  IdentidadeTipoControlador,
                  new[]
                  {
                     new Metre(3),
                  },
                  cancellationToken).NoSync();
            // The out variables declared by the first TryGetValue are reused, so after this block
            // dispositivoControlando holds the created record.
            if (!cstDispositivoControlandoNovo.TryGetValue(out dispositivoControlando, out avisosDispositivoControlando))
               return avisosDispositivoControlando;
         }

         // A record with more than five sections is requested again with three 3-metre sections,
         // and the device that comes back replaces the local one. For example, a stored record
         // with 6 sections leads to this call, while one with 5 skips it.
         if (dispositivoControlando.Secoes.Count > 5)
         {
            var cstDispositivoControlandoNovo =
               await RepositorioDispositivoControlandoFertil.ObterOuInicializar(
                  bus,
                  request.Solicitante,
                  request.IdentidadeDispositivo,
                  IdentidadeTipoControlador,
                  new[]
                  {
                     new Metre(3),
                     new Metre(3),
                     new Metre(3)
                  },
                  cancellationToken).NoSync();
            if (!cstDispositivoControlandoNovo.TryGetValue(out dispositivoControlando, out avisosDispositivoControlando))
               return avisosDispositivoControlando;
         }

         // True only when every binding already resolves on the bus; this flag is later passed to
         // Inicializar.
         var configurouAutomaticamente = await ChegarConfiguracao(request.Solicitante,
                                                                  dispositivoControlando,
                                                                  cancellationToken).NoSync();

         // When the bindings don't resolve and Reconfigurar isn't true, nothing is rebound and
         // initialization goes ahead with the flag still false.
         if(configurouAutomaticamente == false && request.Reconfigurar == true)
         {
            configurouAutomaticamente = await ConfigurarSimulado(request.Solicitante,
                                                                 dispositivoControlando,
                                                                 cancellationToken).NoSync();
            // When ConfigurarSimulado fails, ConfiguracaoPadrao is returned and nothing is
            // persisted.
            if (!configurouAutomaticamente)
               return FabricaAvisoControladorFertilSimulado.ConfiguracaoPadrao;

            // Persists the bindings that ConfigurarSimulado just wrote into the device; any result
            // other than Nenhum stops before initialization.
            var avisosAlteracao = await RepositorioDispositivoControlandoFertil.Alterar(
                                       bus,
                                       request.Solicitante,
                                       dispositivoControlando,
                                       cancellationToken).NoSync();
            if (avisosAlteracao != AvisosDispositivoControlando.Nenhum)
               return avisosAlteracao;
         }

         // Must run before Inicializar so that the motor drivers already hold the device
         // parameters when the controller starts.
         await ConfiguracaoControladorSimuladoTamanhoMotor(dispositivoControlando).NoSync();

         // The specific service is created here from the device's controller type. The
         // configuration flag reports whether the bindings were found or rebuilt, and the
         // telemetry, over-application and timing options come straight from the request.
         var domainEvent = await servicoControlador.Inicializar(
            request.Solicitante,
            dispositivoControlando,
            request.SessaoDoDispositivo,
            fabricaControladorEspecifico.Criar(dispositivoControlando.Identidade.IdentidadeTipoControlador),
            new Millisecond(100),
            configurouAutomaticamente,
            false,
            false,
            request.AlteracaoIndicadores,
            request.TelemetriaContinua,
            request.TelemetriaResumida,
            request.SobreAplicacao,
            request.TempoAcionamento,
            false,
            false,
            1,
            cancellationToken).NoSync();

         // The initialization event is translated into the handler's warning type, which is the
         // only value returned on success.
         return AdaptadorControlador.CriarAvisosControlador(domainEvent);
      }

      /// <summary>
      /// Sets the first product's tank capacity to 1000 and its calibration to 10 on the in-memory
      /// parameters only; nothing is persisted and the returned task is already complete.
      /// </summary>
      private Task ConfiguracaoRapida(DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando)
      {
         dispositivoControlando.Parametros.CapacidadeDoTanqueP1 = 1000f;
         dispositivoControlando.Parametros.CalibracaoProdutoUm = 10;

         return Task.CompletedTask;
      }
      /// <summary>
      /// Sets AberturaInicialValvulaP1 from the motor size. It then copies that value and the other
      /// P1 valve parameters into each section's electric motor driver and sends the updated
      /// configuration back. A null device returns without doing anything.
      /// </summary>
      private async Task ConfiguracaoControladorSimuladoTamanhoMotor(DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando)
      {
         if(dispositivoControlando == null)
            return;

         // For example, Medio sets an initial opening of 11 percent, which later becomes each
         // driver's PotenciaInicial. A size that matches none of these branches keeps whatever
         // opening was already stored.
         if (dispositivoControlando.Parametros.TamanhoDoMotorP1 == EnumTamanhoDoMotor.BombaRegPeriferica)
            dispositivoControlando.Parametros.AberturaInicialValvulaP1 = new Percent(4);
         else if (dispositivoControlando.Parametros.TamanhoDoMotorP1 == EnumTamanhoDoMotor.Micro)
            dispositivoControlando.Parametros.AberturaInicialValvulaP1 = new Percent(6);
         else if (dispositivoControlando.Parametros.TamanhoDoMotorP1 == EnumTamanhoDoMotor.Pequeno)
            dispositivoControlando.Parametros.AberturaInicialValvulaP1 = new Percent(9);
         else if (dispositivoControlando.Parametros.TamanhoDoMotorP1 == EnumTamanhoDoMotor.Medio)
            dispositivoControlando.Parametros.AberturaInicialValvulaP1 = new Percent(11);
         else if (dispositivoControlando.Parametros.TamanhoDoMotorP1 == EnumTamanhoDoMotor.Grande)
            dispositivoControlando.Parametros.AberturaInicialValvulaP1 = new Percent(18);
         else if (dispositivoControlando.Parametros.TamanhoDoMotorP1 == EnumTamanhoDoMotor.Grande_Partida_Assistida)
            dispositivoControlando.Parametros.AberturaInicialValvulaP1 = new Percent(22);
         else if (dispositivoControlando.Parametros.TamanhoDoMotorP1 == EnumTamanhoDoMotor.Grande_Partida_Assistida_Dupla)
            dispositivoControlando.Parametros.AberturaInicialValvulaP1 = new Percent(44);

         // Sections are walked in order, and the first one without a motor driver identity ends
         // the loop, so no later section is configured even if it has a driver.
         foreach (var secao in dispositivoControlando.Secoes)
         {
            if (secao.ComponenteTeorico0.IdentidadeComponente == null)
               break;
            // Lookup only, with no creation; a section whose driver isn't found is skipped and no
            // configuration is sent for it.
            var motorEletrico =
               await bus.Send(
                  new ObterControladorMotorEletrico(
                     dispositivoControlando.Identidade.IdentidadeDispositivo,
                     secao.ComponenteTeorico0.IdentidadeComponente,
                     toCreateIfNotExists: false)).NoSync();
            if (motorEletrico.TryGetValue(out var controladorMotor, out _))
            {
               // Each driver setting is replaced only when the matching parameter is set; a null
               // parameter leaves the driver's current value in place.
               controladorMotor.Configuracao.PulsosPorVolta =
                  dispositivoControlando.Parametros.QuantidadePulsosPorVoltaP1 ??
                  controladorMotor.Configuracao.PulsosPorVolta;
               controladorMotor.Configuracao.PotenciaInicial =
                  dispositivoControlando.Parametros.AberturaInicialValvulaP1 ??
                  controladorMotor.Configuracao.PotenciaInicial;
               controladorMotor.Configuracao.PotenciaMaxima =
                  dispositivoControlando.Parametros.AberturaMaximaDaValvulaP1 ??
                  controladorMotor.Configuracao.PotenciaMaxima;
               // The sensitivity level wraps its number in a second Value, so the inner number is
               // read only after the null check.
               controladorMotor.Configuracao.Proporcional =
                  dispositivoControlando.Parametros.NivelSensibilidadeValvulaP1 == null ? controladorMotor.Configuracao.Proporcional : dispositivoControlando.Parametros.NivelSensibilidadeValvulaP1.Value.Value;
               // Sends the whole configuration back for this driver, including the fields that
               // were left unchanged.
               await bus.Send(
                  new ConfigurarControladorMotorEletrico(
                     dispositivoControlando.Identidade.IdentidadeDispositivo,
                     controladorMotor.Identidade,
                     controladorMotor.Configuracao)
               ).NoSync();
            }
         }
      }
      /// <summary>
      /// Tells Handle whether the stored bindings are usable. It returns false at the first missing
      /// identity or failed lookup and true only when the position sensor, ComponenteTeorico1 and
      /// every section's motor driver all pass.
      /// </summary>
      private async Task<bool> ChegarConfiguracao(
         IdentidadeDispositivo solicitante,
         DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando,
         CancellationToken cancellationToken)
      {
         if (dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente == null)
            return false;
         var sensorPosicao =
            await bus.Send(
               new ObterSensorPosicao(
                  solicitante,
                  dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente,
                  toCreateIfNotExists: false),
               cancellationToken).NoSync();
         // The identity may belong to either sensor kind, so a failed normal lookup falls back to
         // the precise sensor, and only both failing counts as unconfigured.
         if (!sensorPosicao.TryGetValue(out var _, out var _))
         {
            var sensorPosicaoPreciso =
               await bus.Send(
                  new ObterSensorPosicaoPreciso(
                     solicitante,
                     dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente,
                     toCreateIfNotExists: false),
                  cancellationToken).NoSync();
            if (!sensorPosicaoPreciso.TryGetValue(out var _, out var _))
               return false;
         }

         // Only the presence of this identity is checked; unlike the other bindings, it isn't
         // looked up on the bus.
         if (dispositivoControlando.ComponenteTeorico1.IdentidadeComponente == null)
            return false;

         // A device with no sections passes this loop and counts as configured once the sensor
         // checks succeed.
         foreach (var secao in dispositivoControlando.Secoes)
         {
            if (secao.ComponenteTeorico0.IdentidadeComponente == null)
               return false;
            // Unlike the lookup in ConfiguracaoControladorSimuladoTamanhoMotor, this call passes
            // true for both trailing arguments.
            var motorEletrico =
               await bus.Send(
                  new ObterControladorMotorEletrico(
                     solicitante,
                     secao.ComponenteTeorico0.IdentidadeComponente,
                     true,
                     true),
                  cancellationToken).NoSync();
            if (!motorEletrico.TryGetValue(out var _, out var _))
               return false;
         }

         return true;
      }

      /// <summary>
      /// Binds components found on the device's own microcontroller. The position sensor is
      /// required, the depth sensor is optional, motor drivers are required and fertilizer sensors
      /// are optional. Bindings are written into the device as they are found, so a false result
      /// can leave the position sensor or the depth slot already changed.
      /// </summary>
      private async Task<bool> Configurar(
         IdentidadeDispositivo solicitante,
         DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando,
         CancellationToken cancellationToken)
      {
         var identidadeMicrocontrolador =
            await ServicoSessaoDeTrabalho.ObterMicrocontrolador(bus, solicitante, dispositivoControlando.IdentidadeEletronica,
               cancellationToken).NoSync();
         //Sensor de Posição
         var cstSensoresPosicao =
            await bus.Send(
               new ObterTodosSensoresPosicao(
                  solicitante,
                  identidadeMicrocontrolador),
               cancellationToken).NoSync();
         // A failed query and an empty list are handled alike: both fall back to precise position
         // sensors, and the first sensor of whichever kind exists is the one bound.
         if (!cstSensoresPosicao.TryGetValue(out var sensoresPosicao, out var _) || sensoresPosicao.Length == 0)
         {
            var cstSensoresPosicaoPreciso =
               await bus.Send(
                  new ObterTodosSensoresPosicaoPreciso(
                     solicitante,
                     identidadeMicrocontrolador),
                  cancellationToken).NoSync();
            if (!cstSensoresPosicaoPreciso.TryGetValue(out var sensoresPosicaoPreciso, out var _)
                || sensoresPosicaoPreciso.Length == 0)
               return false;

            dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente =
               sensoresPosicaoPreciso[0].Identidade;
         }
         else
         {
            dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensoresPosicao[0].Identidade;
         }

         var cstSensorProfundidade =
            await bus.Send(
               new ObterTodosSensoresProfundidade(
                  solicitante,
                  identidadeMicrocontrolador),
               cancellationToken).NoSync();
         // The depth sensor is optional; when none is found, ComponenteTeorico1 keeps its previous
         // identity and configuration still goes on.
         if (cstSensorProfundidade.TryGetValue(out var sensorProfundidade, out var _)
             && sensorProfundidade.Length != 0)
            dispositivoControlando.ComponenteTeorico1.IdentidadeComponente =
               sensorProfundidade[0].Identidade;

         var cstControladorMotor =
            await bus.Send(
               new ObterTodosControladoresMotor(
                  solicitante,
                  identidadeMicrocontrolador),
               cancellationToken).NoSync();
         // There must be at least one motor driver per section. For example, 3 sections with 2
         // drivers return false, while 3 sections with 4 drivers continue and the fourth driver is
         // left unused.
         if (!cstControladorMotor.TryGetValue(out var controladorMotor, out var _) ||
             controladorMotor.Length < dispositivoControlando.Secoes.Count)
            return false;

         var cstSensorAdubo =
            await bus.Send(
               new ObterTodosSensoresAdubo(
                  solicitante,
                  identidadeMicrocontrolador),
               cancellationToken).NoSync();
         // Fertilizer sensors are bound only when there are at least as many as sections;
         // otherwise every section keeps its previous sensor identity.
         if (cstSensorAdubo.TryGetValue(out var sensorAdubo, out var _)
             && !(sensorAdubo.Length < dispositivoControlando.Secoes.Count))
         {
            for (var i = 0; i < dispositivoControlando.Secoes.Count; i++)
            {
               dispositivoControlando.Secoes[i].ComponenteTeorico1.IdentidadeComponente = sensorAdubo[i].Identidade;
            }
         }
         // Drivers are assigned by index, so section i gets the i-th driver in the order the query
         // returned them.
         for (var i = 0; i < dispositivoControlando.Secoes.Count; i++)
         {
            dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente = controladorMotor[i].Identidade;
         }

         return true;
      }
      /// <summary>
      /// Binds the sections to simulated components on the internal microcontroller instead of
      /// querying real drivers. It chooses the position sensor the same way as Configurar, then
      /// enables one simulated driver per section. A false result can leave earlier sections
      /// already rebound in memory.
      /// </summary>
      async private Task<bool> ConfigurarSimulado(
        IdentidadeDispositivo solicitante,
        DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivoControlando,
        CancellationToken cancellationToken)
      {
         // A fixed internal microcontroller is used here, so no work session lookup is needed,
         // unlike in Configurar.
         IdentidadeMicrocontrolador identidadeMicrocontrolador = FabricaIdentidadeMicrocontrolador.MicrocontroladorInterno;
         //Sensor de Posição
         var cstSensoresPosicao =
            await bus.Send(
               new ObterTodosSensoresPosicao(
                  solicitante,
                  identidadeMicrocontrolador),
               cancellationToken).NoSync();
         if (!cstSensoresPosicao.TryGetValue(out var sensoresPosicao, out var _) || sensoresPosicao.Length == 0)
         {
            var cstSensoresPosicaoPreciso =
               await bus.Send(
                  new ObterTodosSensoresPosicaoPreciso(
                     solicitante,
                     identidadeMicrocontrolador),
                  cancellationToken).NoSync();
            if (!cstSensoresPosicaoPreciso.TryGetValue(out var sensoresPosicaoPreciso, out var _)
                || sensoresPosicaoPreciso.Length == 0)
               return false;

            dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente =
               sensoresPosicaoPreciso[0].Identidade;
         }
         else
         {
            dispositivoControlando.ComponenteTeoricoSensorPosicao.IdentidadeComponente = sensoresPosicao[0].Identidade;
         }

         for (int i = 0; i < dispositivoControlando.Secoes.Count; i++)
         {
            // Simulated motor drivers are counted on from Secao1, so section 0 gets Secao1,
            // section 1 the next member, and so on; the sections must map onto consecutive enum
            // members starting at Secao1.
            FabricaIdentidadeComponente.ControladorMotorEletricoSimulado controladorMotor = FabricaIdentidadeComponente.ControladorMotorEletricoSimulado.Secao1 + (byte)i;
            // Turns on the simulated driver for this section with a fresh status before its
            // identity is bound.
            var avisoAdicao =
               await bus.Send(
                  new AlterarControladorMotorEletricoManual(solicitante, true, controladorMotor, new StatusControladorMotorEletrico()),
                  cancellationToken).NoSync();
            // Any result other than ComandoExecutado stops the loop, and later sections keep their
            // old bindings.
            if (avisoAdicao != AvisosComponenteSimulado.ComandoExecutado)
               return false;

            dispositivoControlando.Secoes[i].ComponenteTeorico0.IdentidadeComponente = FabricaIdentidadeComponente.IdetidadeComponente(controladorMotor);
         }

         return true;
      }
   }
}
