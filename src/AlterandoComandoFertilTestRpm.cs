/*
 * Turns a maximum-RPM test request into a new command on a Fertil controller, using the same guard
 * sequence as the weight calibration handler. It rejects other application types and restores the
 * controller to check that it exists and is not busy with a non-normal command. It then passes the
 * command built by CriarModelo to the service's AlterarComando. A ComandoFertilRpmAlterado event
 * is published only on a successful change, and the result is mapped to an AvisosControlador
 * value.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using TiposAplicacao = Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.Eventos;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using ComandoFertil = Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil;

    internal sealed class AlterandoComandoFertilTestRpm : CommandHandler<ComandoFertilTestRpm, AvisosControlador>
    {
        private readonly ServicoControlador<
            MetasSensorFertil,
            MetasAlarmeFertil,
            MetasIndicadorFertil,
            ParametroTipoAplicacaoFertil,
            IndicadoresFertil,
            SensoresFertil,
            ComandoFertil> servicoControlador;

        public AlterandoComandoFertilTestRpm(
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
        }

        public async Task<AvisosControlador> Handle(
            ComandoFertilTestRpm request,
            EventPublisher eventPublisher,
            CancellationToken cancellationToken)
        {
            if (request.IdentidadeDispositivoControlando.IdentidadeTipoControlador.IdentidadeTipoAplicacao !=
                TiposAplicacao.FabricaIdentidadeTipoAplicacao.Fertil)
            {
                return AvisosControlador.PROBLEMACOMUNICACAO;
            }

            // The restored controller is only read for the checks below. The change itself goes
            // through AlterarComando.
            var controlador =
                await servicoControlador.Repositorio.Restaurar(request.IdentidadeDispositivoControlando,
                    cancellationToken).NoSync();
            if (controlador == null)
            {
                // NAOLIGADO separates an absent controller from the PROBLEMACOMUNICACAO returned
                // for a wrong application type.
                return AvisosControlador.NAOLIGADO;
            }

            // A controller whose Status is true and whose current command is not Normal blocks the
            // test. When Status is false, the test proceeds whatever the current command type is.
            if (controlador.Status && controlador.Comando.Comando.TipoComando != TipoComandoFertil.Normal)
            {
                return AvisosControlador.MENSSANGEMDEVOLUMECONTINUANDO;
            }

            // CriarModelo maps Produto1 and Produto2 to RpmMaximoProduto1 and RpmMaximoProduto2
            // and any other EnumProduto value to RpmMaximoProduto3. RpmMaximo, TempoParaMotorRodar
            // and Secao are carried across unchanged.
            var ret = await servicoControlador.AlterarComando(
                request.IdentidadeDispositivoControlando,
                request.CriarModelo(),
                cancellationToken).NoSync();

            if (object.Equals(ret, AlteracaoRealizada.Corretamente))
            {
                // The event echoes the request fields, including EnumProduto, rather than anything
                // read back from the controller.
                var evento = new ComandoFertilRpmAlterado(
                    request.IdentidadeDispositivoControlando, request.Secao, request.RpmMaximo,
                    request.TempoParaMotorRodar, request.EnumProduto);
                eventPublisher.Publish(evento);
            }

            // Every result of AlterarComando, successful or not, is converted to the
            // AvisosControlador returned to the caller.
            return ret.CriarAvisosControlador();
        }
    }
