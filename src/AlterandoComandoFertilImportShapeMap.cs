/*
 * Applies an import-shape-map change to a fertilizer controller's command. It builds a
 * device-plus-controller-type identity from the request and restores the controller through the
 * service's repository. It then turns the controller's stored command into typed data for its
 * motor family and merges that data with the request into a new ComandoFertil. The merged model
 * goes to the service's AlterarComando, and a change event is published only when that call
 * reports a correct change. Early exits return warning codes from AvisosControlador.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulicoDoisProdutos;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulicoTresProdutos;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil {
    /// <summary>
    /// Takes a request wrapping ComandoFertilImportShapeMap and reports its result as an
    /// AvisosControlador value.
    /// </summary>
    internal sealed class AlterandoComandoFertilImportShapeMap : CommandHandler<AlterarComandoControlador<ComandoFertilImportShapeMap>, AvisosControlador> {
        /// <summary>
        /// One service serves two purposes: its Repositorio restores the controller, and
        /// AlterarComando applies the change. Its type arguments fix it to fertilizer metas,
        /// sensors, indicators, parameters and commands.
        /// </summary>
        private readonly ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador;

        public AlterandoComandoFertilImportShapeMap(ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador) {
            this.servicoControlador = servicoControlador;
        }

        public async Task<AvisosControlador> Handle(AlterarComandoControlador<ComandoFertilImportShapeMap> request, EventPublisher eventPublisher, CancellationToken cancellationToken) {
            // The identity pairs the request's device with a controller type built from the Fertil
            // application type and the command's controller type cast to byte. The same identity
            // is used for both the restore and AlterarComando, so both address the same
            // controller.
            var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao.Fertil, (byte)request.Comando.IdentidadeTipoControlador));

            Controlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> controlador = await servicoControlador.Repositorio.Restaurar(identidadeDispositivoControlando, cancellationToken).NoSync();
            // If no controller is stored for this device and type pair, the handler stops here
            // with an error code before any conversion.
            if (controlador == null) return AvisosControlador.ErroNaoHaControladorParaOsIdentificadoresInformado;

            // This stays null when the controller type matches no case below, and the check after
            // the switch relies on that.
            ComandoFertil modelo = null;
            // Each case converts the restored controller's current command into the data shape of
            // its motor family, then CriarModelo overlays the request on that data. All four
            // electric gear-motor variants (single, duo, triple, and triple with elevator) use the
            // same positional electric-motor conversion.
            switch (request.Comando.IdentidadeTipoControlador) {
                case IdentidadeTipoControladorFertil.Motoredutor:
                    {
                        ComandoFertilMotorPosicional dado = AdaptadorControladorFertil.CriarDadoFertilMotorEletrico(controlador.Comando.Comando);
                        modelo = AdaptadorControladorFertil.CriarModelo(request.Comando, dado);
                        break;
                    }
                // Each hydraulic variant (one, two or three products) has its own conversion and
                // its own data type.
                case IdentidadeTipoControladorFertil.MotorHidraulico:
                    {
                        ComandoFertilMotorHidraulico dado = AdaptadorControladorFertil.CriarDadoFertilMotorHidraulico(controlador.Comando.Comando);
                        modelo = AdaptadorControladorFertil.CriarModelo(request.Comando, dado);
                        break;
                    }
                case IdentidadeTipoControladorFertil.MotorHidraulicoDuoProduto:
                    {
                        ComandoFertilMotorHidraulicoDoisProdutos dado = AdaptadorControladorFertil.CriarDadoFertilMotorHidraulicoDoisProdutos(controlador.Comando.Comando);
                        modelo = AdaptadorControladorFertil.CriarModelo(request.Comando, dado);
                        break;
                    }
                case IdentidadeTipoControladorFertil.MotorHidraulicoTripleProduto:
                    {
                        ComandoFertilMotorHidraulicoTresProdutos dado = AdaptadorControladorFertil.CriarDadoFertilMotorHidraulicoTresProdutos(controlador.Comando.Comando);
                        modelo = AdaptadorControladorFertil.CriarModelo(request.Comando, dado);
                        break;
                    }
                case IdentidadeTipoControladorFertil.MotoredutorDuoProduto:
                    {
                        ComandoFertilMotorPosicional dado = AdaptadorControladorFertil.CriarDadoFertilMotorEletrico(controlador.Comando.Comando);
                        modelo = AdaptadorControladorFertil.CriarModelo(request.Comando, dado);
                        break;
                    }
                case IdentidadeTipoControladorFertil.MotoredutorTripleProduto:
                    {
                        ComandoFertilMotorPosicional dado = AdaptadorControladorFertil.CriarDadoFertilMotorEletrico(controlador.Comando.Comando);
                        modelo = AdaptadorControladorFertil.CriarModelo(request.Comando, dado);
                        break;
                    }
                case IdentidadeTipoControladorFertil.MotoredutorTriploProdutoComElevador:
                    {
                        ComandoFertilMotorPosicional dado = AdaptadorControladorFertil.CriarDadoFertilMotorEletrico(controlador.Comando.Comando);
                        modelo = AdaptadorControladorFertil.CriarModelo(request.Comando, dado);
                        break;
                    }
            }
            // The model is null here when no case matched or when the adapter returned null, and
            // both are reported as no calibration found.
            if (modelo == null) return AvisosControlador.ErroNenhumaCalibracaoEncontrada;

            // AlterarComando reports its outcome as a DomainEvent rather than as a warning code.
            DomainEvent eventoAlteracaoRealizada = await servicoControlador.AlterarComando(identidadeDispositivoControlando, modelo, cancellationToken).NoSync();
            // object.Equals tolerates a null result. The published event carries the restored
            // controller's device identity and the request's original command, not the merged
            // model.
            if (object.Equals(eventoAlteracaoRealizada, AlteracaoRealizada.Corretamente)) eventPublisher.Publish(new ComandoControladorAlterado<ComandoFertilImportShapeMap>(controlador.DispositivoControlando.Identidade, request.Comando));

            // This is returned both after a correct change and when AlterarComando reports some
            // other outcome, because that outcome is not mapped to a warning.
            return AvisosControlador.Nenhum;
        }
    }
}
