/*
 * Saves a command change for a simulated fertilizer controller and publishes a change event when
 * the save succeeds. The controller type is fixed to Simulado rather than read from the request.
 * The requested command is turned into the stored model by CriarModelo alone. Unlike the RPM
 * handler, it restores nothing first and has no incompatibility check, so the outcome depends only
 * on the result that AlterarComando reports.
 */
namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilSimulado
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
    using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
    using Solribex.Maquina.Controladores.Mensagens.Controladores;
    using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
    using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilSimulado;
    using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
    using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
    using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
    using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

    internal sealed class AlterandoComandoFertilSimulado
        : CommandHandler<AlterarComandoControlador<ComandoFertilSimulado>, AvisosControlador>
    {
        /// <summary>
        /// Every request handled here targets the Simulado type; the byte value of this constant
        /// goes into the identity.
        /// </summary>
        private const IdentidadeTipoControladorFertil IdentidadeTipoControlador =
            IdentidadeTipoControladorFertil.Simulado;

        /// <summary>
        /// Same shared fertilizer controller service as the RPM handler, used here only for
        /// AlterarComando.
        /// </summary>
        private readonly ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador;

        public AlterandoComandoFertilSimulado(ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador)
        {
            this.servicoControlador = servicoControlador;
        }

        /// <summary>
        /// Returns NoticacoesControlador after a successful save and event; otherwise it returns
        /// the warning derived from the save result.
        /// </summary>
        public async Task<AvisosControlador> Handle(AlterarComandoControlador<ComandoFertilSimulado> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            // Identity is the device from the request, the fertilizer application type and the
            // fixed Simulado type.
            var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(
                request.IdentidadeDispositivo,
                new IdentidadeTipoControlador(
                FabricaIdentidadeTipoAplicacao.Fertil,
                    (byte)IdentidadeTipoControlador));

            // The model is built from the requested command with no stored data read first, so the
            // save receives the request as given.
            var ret = await this.servicoControlador.AlterarComando(
                identidadeDispositivoControlando,
                AdaptadorControladorFertil.CriarModelo(request.Comando),
                cancellationToken).NoSync();

            // Only a successful save raises the event. A failed save returns its warning.
            if (object.Equals(ret, AlteracaoRealizada.Corretamente))
            {
                // The event reuses the identity built above and carries the requested command as
                // received.
                var evento = new ComandoControladorAlterado<ComandoFertilSimulado>(identidadeDispositivoControlando, request.Comando);
                eventPublisher.Publish(evento);
                return AvisosControlador.NoticacoesControlador;
            }

            return ret.CriarAvisosControlador();
        }
    }
}
