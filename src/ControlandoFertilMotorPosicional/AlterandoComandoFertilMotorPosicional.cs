using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilMotorPosicional;

/// <summary>
/// Replaces the command of the device's positional-motor controller with the request's command, and publishes
/// the change only when it was made.
/// </summary>
internal sealed class AlterandoComandoFertilMotorPosicional : CommandHandler<AlterarComandoControlador<ComandoFertilMotorPosicional>, AvisosControlador>
{
    private const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.MotorPosicional;

    private readonly ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador;

    public AlterandoComandoFertilMotorPosicional(ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador)
    {
        this.servicoControlador = servicoControlador;
    }

    public async Task<AvisosControlador> Handle(AlterarComandoControlador<ComandoFertilMotorPosicional> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
    {
        var identidadeDispositivoControlando = new IdentidadeDispositivoControlando(request.IdentidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)IdentidadeTipoControlador));

        var ret = await servicoControlador.AlterarComando(identidadeDispositivoControlando, AdaptadorControladorFertil.CriarModelo(request.Comando), cancellationToken).NoSync();

        if (object.Equals(ret, AlteracaoRealizada.Corretamente))
            eventPublisher.Publish(new ComandoControladorAlterado<ComandoFertilMotorPosicional>(identidadeDispositivoControlando, request.Comando));

        return ret.CriarAvisosControlador();
    }
}
