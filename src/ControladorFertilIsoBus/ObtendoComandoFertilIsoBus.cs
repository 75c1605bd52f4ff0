/*
 * Answers a query for a device's current FertilIsoBus command. It builds the controlling-device
 * identity from the requested device and the fixed Fertil/FertilIsoBus controller type, then
 * restores that controller through the injected repository. The controller's stored command is
 * converted into the FertilIsoBus message, and a failed restore yields a warning instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;


namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControladorFertilIsoBus
{
    internal class ObtendoComandoFertilIsoBus : QueryHandler<ObterComandoControlador<Maquina.Controladores.Mensagens.Fertil.ControlandoFertilIsoBus.ComandoFertilIsoBus>, Result<Maquina.Controladores.Mensagens.Fertil.ControlandoFertilIsoBus.ComandoFertilIsoBus, AvisosControlador>>
    {
        #region Propriedades;
        /// <summary>
        /// The controller type is fixed, so each request restores only the FertilIsoBus controller
        /// of the given device.
        /// </summary>
        private const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.FertilIsoBus;

        /// <summary>
        /// Generic repository over the Fertil sensor, alarm, indicator, application-parameter and
        /// command types, shared by the query through the constructor.
        /// </summary>
        private readonly RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorioControlador;

        #endregion

        #region Construtor;

        public ObtendoComandoFertilIsoBus(RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil,SensoresFertil, ComandoFertil> repositorioControlador)
        {
            this.repositorioControlador = repositorioControlador;
        }
        #endregion
        

        #region Métodos;

        public async Task<Result<Maquina.Controladores.Mensagens.Fertil.ControlandoFertilIsoBus.ComandoFertilIsoBus, AvisosControlador>> Handle(ObterComandoControlador<Maquina.Controladores.Mensagens.Fertil.ControlandoFertilIsoBus.ComandoFertilIsoBus> request, CancellationToken cancellationToken)
        {
            // The identity pairs the requested device with the Fertil application type and this
            // controller type, cast to byte, so the same device under another controller type is a
            // different key.
            var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)IdentidadeTipoControlador));

            var controlador = await repositorioControlador.Restaurar(identidadeDispositivoControlando, cancellationToken).NoSync();

            // A missing controller is reported as a warning value returned through the Result type
            // rather than as an exception.
            if (controlador == null)
                return AvisosControlador.FALHA_RESTAURAR_DISPOSITIVO_CONTROLANDO;

            // Only the command part of the restored controller is adapted into the FertilIsoBus
            // message returned to the caller.
            return AdaptadorControladorFertil.CriarDadoFertilIsoBus(controlador.Comando.Comando);
        }
        #endregion
    }
}
