using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilMotorPosicional;

/// <summary>
/// Answers the current command of the device's positional-motor controller, or a controller warning.
/// </summary>
internal sealed class ObtendoComandoFertilMotorPosicional : QueryHandler<ObterComandoControlador<ComandoFertilMotorPosicional>, Result<ComandoFertilMotorPosicional, AvisosControlador>>
{
    private const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.MotorPosicional;

    private readonly RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorioControlador;

    public ObtendoComandoFertilMotorPosicional(RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorioControlador)
    {
        this.repositorioControlador = repositorioControlador;
    }

    public async Task<Result<ComandoFertilMotorPosicional, AvisosControlador>> Handle(ObterComandoControlador<ComandoFertilMotorPosicional> request, CancellationToken cancellationToken)
    {
        var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)IdentidadeTipoControlador));

        var controlador = await repositorioControlador.Restaurar(identidadeDispositivoControlando, cancellationToken).NoSync();
        if (controlador == null)
            return AvisosControlador.FALHA_RESTAURAR_DISPOSITIVO_CONTROLANDO;

        return AdaptadorControladorFertil.CriarDadoFertilMotorEletrico(controlador.Comando.Comando);
    }
}
