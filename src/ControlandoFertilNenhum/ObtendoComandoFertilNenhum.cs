using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilNenhum;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilNenhum;

/// <summary>
/// Answers the current command of the device's "none" controller, or a controller warning.
/// </summary>
internal sealed class ObtendoComandoFertilNenhum : QueryHandler<ObterComandoControlador<ComandoFertilNenhum>, Result<ComandoFertilNenhum, AvisosControlador>>
{
    private const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.Nenhum;

    private readonly RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorioControlador;

    public ObtendoComandoFertilNenhum(RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorioControlador)
    {
        this.repositorioControlador = repositorioControlador;
    }

    public async Task<Result<ComandoFertilNenhum, AvisosControlador>> Handle(ObterComandoControlador<ComandoFertilNenhum> request, CancellationToken cancellationToken)
    {
        var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)IdentidadeTipoControlador));

        var controlador = await repositorioControlador.Restaurar(identidadeDispositivoControlando, cancellationToken).NoSync();
        if (controlador == null)
            return AvisosControlador.FALHA_RESTAURAR_DISPOSITIVO_CONTROLANDO;

        return AdaptadorControladorFertil.CriarDadoFertilNenhum(controlador.Comando.Comando);
    }
}
