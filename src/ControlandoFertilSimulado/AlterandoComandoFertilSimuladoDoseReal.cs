/*
 * Saves a dose-real command change for a simulated fertilizer controller and publishes a change
 * event when the save succeeds. It follows the same path as the plain simulated handler: a fixed
 * Simulado identity, a model built by CriarModelo from the request alone, no prior restore, and no
 * compatibility check. Both handlers use the same Simulado constant, so both kinds of request save
 * to the same device and type identity.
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

    /// <summary>
    /// Command handler for a ComandoFertilSimuladoDoseReal change; the AvisosControlador it returns
    /// reflects the save result.
    /// </summary>
    internal sealed class AlterandoComandoFertilSimuladoDoseReal
        : CommandHandler<AlterarComandoControlador<ComandoFertilSimuladoDoseReal>, AvisosControlador>
    {
        /// <summary>
        /// Same Simulado value as the plain simulated handler; the request carries no type of its
        /// own here.
        /// </summary>
        private const IdentidadeTipoControladorFertil IdentidadeTipoControlador =
            IdentidadeTipoControladorFertil.Simulado;

        /// <summary>
        /// Shared fertilizer controller service; only its AlterarComando is used in this handler.
        /// </summary>
        private readonly ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador;

        public AlterandoComandoFertilSimuladoDoseReal(ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador)
        {
            this.servicoControlador = servicoControlador;
        }

        public async Task<AvisosControlador> Handle(AlterarComandoControlador<ComandoFertilSimuladoDoseReal> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            // Device from the request, fertilizer application type and the fixed Simulado type,
            // cast to byte.
            var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(
                request.IdentidadeDispositivo,
                new IdentidadeTipoControlador(
                    FabricaIdentidadeTipoAplicacao.Fertil,
                    (byte)IdentidadeTipoControlador));

            // CriarModelo receives a ComandoFertilSimuladoDoseReal here, so the dose-real command
            // is converted straight into the stored model without reading the current one.
            var ret = await this.servicoControlador.AlterarComando(
                identidadeDispositivoControlando,
                AdaptadorControladorFertil.CriarModelo(request.Comando),
                cancellationToken).NoSync();

            // The event is published only when the save reports success. Every other result
            // returns the save's warning.
            if (object.Equals(ret, AlteracaoRealizada.Corretamente))
            {
                // The event is typed on the dose-real command, which lets listeners tell it apart
                // from a plain simulated change that targets the same identity.
                var evento = new ComandoControladorAlterado<ComandoFertilSimuladoDoseReal>(identidadeDispositivoControlando, request.Comando);
                eventPublisher.Publish(evento);
                return AvisosControlador.NoticacoesControlador;
            }

            // Non-success results are converted into a warning by CriarAvisosControlador, and no
            // event is raised.
            return ret.CriarAvisosControlador();
        }
    }
}
