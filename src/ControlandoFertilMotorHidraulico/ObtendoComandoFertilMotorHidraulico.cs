using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulico;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilMotorHidraulico;

/// <summary>
/// Answers the current command of the device's hydraulic-motor controller, or a controller warning.
/// </summary>
internal sealed class ObtendoComandoFertilMotorHidraulico : QueryHandler<ObterComandoControlador<ComandoFertilMotorHidraulico>, Result<ComandoFertilMotorHidraulico, AvisosControlador>>
{
    private const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.FertilMotorHidraulico;

    private readonly RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorioControlador;

    public ObtendoComandoFertilMotorHidraulico(RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorioControlador)
    {
        this.repositorioControlador = repositorioControlador;
    }

    public async Task<Result<ComandoFertilMotorHidraulico, AvisosControlador>> Handle(ObterComandoControlador<ComandoFertilMotorHidraulico> request, CancellationToken cancellationToken)
    {
        var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)IdentidadeTipoControlador));

        var controlador = await repositorioControlador.Restaurar(identidadeDispositivoControlando, cancellationToken).NoSync();
        if (controlador == null)
            return AvisosControlador.FALHA_RESTAURAR_DISPOSITIVO_CONTROLANDO;

        return AdaptadorControladorFertil.CriarDadoFertilMotorHidraulico(controlador.Comando.Comando);
    }
}
