/*
 * Applies a requested RPM command change to a fertilizer controller that is already stored for a
 * device. The handler builds the device and controller-type identity from the request, restores
 * the stored controller, pulls data for the matching motor variant out of its current command, and
 * builds the new command model from that data together with the requested command. The new model
 * is saved through the shared controller service, and a change event is published only when the
 * save reports success. A missing controller, or a controller type outside the seven handled
 * cases, ends with a warning before anything is saved.
 */
namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Solribex.Framework.Aplicacao.Messaging;
    using Solribex.Framework.Modelo;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
    using Solribex.Maquina.Controladores.Mensagens.Controladores;
    using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
    using Solribex.Maquina.Controladores.Mensagens.Fertil;
    using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
    using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

    /// <summary>
    /// Command handler that takes an AlterarComandoControlador carrying a ComandoFertilRPM and
    /// answers with an AvisosControlador for every outcome shown here, success included.
    /// </summary>
    internal sealed class AlterandoComandoFertilRpm
        : CommandHandler<AlterarComandoControlador<ComandoFertilRPM>, AvisosControlador>
    {
        /// <summary>
        /// Shared fertilizer controller service: its Repositorio restores the stored controller,
        /// and its AlterarComando saves the rebuilt command.
        /// </summary>
        private readonly ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador;

        public AlterandoComandoFertilRpm(ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador)
        {
            this.servicoControlador = servicoControlador;
        }

        public async Task<AvisosControlador> Handle(
            AlterarComandoControlador<ComandoFertilRPM> request,
            EventPublisher eventPublisher,
            CancellationToken cancellationToken)
        {
            // The controller type is read from the request and cast to byte, so one handler serves
            // every fertilizer motor variant; the identity pairs the device with the fertilizer
            // application type and that byte.
            var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(
                request.IdentidadeDispositivo,
                new IdentidadeTipoControlador(
                    FabricaIdentidadeTipoAplicacao.Fertil,
                    (byte)request.Comando.IdentidadeTipoControlador));

            // Restoring must come before the switch, because every case reads the stored
            // controller's current command to build the new one.
            var controlador = await this.servicoControlador.Repositorio.Restaurar(
                identidadeDispositivoControlando,
                cancellationToken).NoSync();

            // No stored controller for this device and type: stop with SemDispositivoControlando,
            // so nothing is saved and no event is published.
            if (controlador == default)
            {
                return AvisosControlador.SemDispositivoControlando;
            }

            // Stays default unless a switch case assigns it; the switch has no default branch, so
            // unlisted types leave it untouched.
            ComandoFertil comandoAlterado = default;

            switch (request.Comando.IdentidadeTipoControlador)
            {
                // Each case extracts the data for its motor variant from the stored command and
                // passes it, with the requested command, to CriarModelo to build the command that
                // will be saved.
                case Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador.
                    IdentidadeTipoControladorFertil.FertilMotorEletrico:

                    var dadosMotorEletrico = AdaptadorControladorFertil.CriarDadoFertilMotorEletrico(controlador.Comando.Comando);
                    comandoAlterado = AdaptadorControladorFertil.CriarModelo(request.Comando, dadosMotorEletrico);
                    break;

                case Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador.
                    IdentidadeTipoControladorFertil.FertilMotorHidraulico:

                    var dadosMotorHidraulico = AdaptadorControladorFertil.CriarDadoFertilMotorHidraulico(controlador.Comando.Comando);
                    comandoAlterado = AdaptadorControladorFertil.CriarModelo(request.Comando, dadosMotorHidraulico);
                    break;

                case Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador.
                    IdentidadeTipoControladorFertil.FertilMotorHidraulicoDoisProdutos:

                    var dadosMotorDoisProdutos = AdaptadorControladorFertil.CriarDadoFertilMotorHidraulicoDoisProdutos(controlador.Comando.Comando);
                    comandoAlterado = AdaptadorControladorFertil.CriarModelo(request.Comando, dadosMotorDoisProdutos);
                    break;

                case Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador.
                    IdentidadeTipoControladorFertil.FertilMotorHidraulicoTresProdutos:

                    var dadosMotorTresProdutos = AdaptadorControladorFertil.CriarDadoFertilMotorHidraulicoTresProdutos(controlador.Comando.Comando);
                    comandoAlterado = AdaptadorControladorFertil.CriarModelo(request.Comando, dadosMotorTresProdutos);
                    break;

                // The transbordo, reagente and suco variants reuse the electric-motor extractor,
                // so they read the same data shape from the stored command as FertilMotorEletrico.
                case Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador.
                    IdentidadeTipoControladorFertil.TransbordoMotorEletrico:

                    var dadosTransbordoEletrico = AdaptadorControladorFertil.CriarDadoFertilMotorEletrico(controlador.Comando.Comando);
                    comandoAlterado = AdaptadorControladorFertil.CriarModelo(request.Comando, dadosTransbordoEletrico);
                    break;

                case Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador.
                    IdentidadeTipoControladorFertil.ReagenteMotorEletrico:

                    var dadosReagenteEletrico = AdaptadorControladorFertil.CriarDadoFertilMotorEletrico(controlador.Comando.Comando);
                    comandoAlterado = AdaptadorControladorFertil.CriarModelo(request.Comando, dadosReagenteEletrico);
                    break;

                case Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador.
                    IdentidadeTipoControladorFertil.SucoMotorEletrico:

                    var dadosSucoEletrico = AdaptadorControladorFertil.CriarDadoFertilMotorEletrico(controlador.Comando.Comando);
                    comandoAlterado = AdaptadorControladorFertil.CriarModelo(request.Comando, dadosSucoEletrico);
                    break;
            }

            // Still default when the requested type matches none of the seven cases. For example,
            // an IdentidadeTipoControladorFertil value not listed above ends here with
            // IdentidadeTipoControladorIncompativel, and no save is attempted.
            if (comandoAlterado == default)
            {
                return AvisosControlador.IdentidadeTipoControladorIncompativel;
            }

            // The save uses the identity built from the request, so it targets the same device and
            // type that were restored above.
            var ret = await this.servicoControlador.AlterarComando(
                identidadeDispositivoControlando,
                comandoAlterado,
                cancellationToken).NoSync();

            // The event is only published when the save reports success. Any other result returns
            // the save's warning without an event.
            if (object.Equals(ret, AlteracaoRealizada.Corretamente))
            {
                // The event carries the identity taken from the restored controller and the
                // requested RPM command as received, not the rebuilt model.
                var evento = new ComandoControladorAlterado<ComandoFertilRPM>(controlador.DispositivoControlando.Identidade, request.Comando);
                eventPublisher.Publish(evento);
                return AvisosControlador.NoticacoesControlador;
            }

            // Any other save result is converted into a warning by CriarAvisosControlador.
            return ret.CriarAvisosControlador();
        }
    }
}
