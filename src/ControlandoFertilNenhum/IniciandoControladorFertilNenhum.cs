/*
 * Starts the controller of the Nenhum type. The handler first looks up the controlling device. If
 * that fails, it obtains or creates the applying device and then creates the controlling device.
 * The device then goes to the controller service together with a specific controller that the
 * factory makes for the device's controller type, plus fixed start settings. Registry warnings are
 * returned cast by value to AvisosFertilNenhum, whose members repeat those values. The service's
 * result is converted to controller warnings and cast the same way.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilNenhum;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilNenhum;

/// <summary>
/// Starts a controller that drives no component, so there is no setup to check or reconfigure.
/// </summary>
sealed class IniciandoControladorFertilNenhum(Bus bus,
    ServicoControladorEspecificoFabrica<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> fabricaControladorEspecifico,
    ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador)
        : CommandHandler<IniciarControlador<AvisosFertilNenhum>, AvisosFertilNenhum>
{
    /// <summary>
    /// One constant feeds both the lookup and the creation, so both address the same controlling
    /// device.
    /// </summary>
    const IdentidadeTipoControladorFertil IdentidadeTipoControlador = IdentidadeTipoControladorFertil.Nenhum;

    public async Task<AvisosFertilNenhum> Handle(IniciarControlador<AvisosFertilNenhum> request, EventPublisher eventPublisher, CancellationToken cancellationToken)
    {
        // A plain lookup comes first; creation is tried only when it fails.
        var cstDispositivoControlando = await RepositorioDispositivoControlandoFertil.Obter(bus, request.Solicitante, request.IdentidadeDispositivo, IdentidadeTipoControlador, cancellationToken).NoSync();
        if (!cstDispositivoControlando.TryGetValue(out var dispositivoControlando, out var aviso))
        {
            // As in the other starts, the applying device is obtained or created before the
            // controlling device is created with a single width of 3 metres.
            var cstDispositivoAplicando = await RepositorioDispositivoAplicandoFertil.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo, cancellationToken).NoSync();
            // A failure to obtain the applying device stops the start with that warning, before
            // any controlling device is created.
            if (!cstDispositivoAplicando.TryGetValue(out _, out var avisoAplicacao))
                return (AvisosFertilNenhum)avisoAplicacao;

            cstDispositivoControlando = await RepositorioDispositivoControlandoFertil.ObterOuInicializar(bus, request.Solicitante, request.IdentidadeDispositivo, IdentidadeTipoControlador, new Metre[] { new Metre(3.0) }, cancellationToken).NoSync();
            // If creating also fails, its warning is returned, and the start never reaches the
            // service.
            if (!cstDispositivoControlando.TryGetValue(out dispositivoControlando, out aviso))
                return (AvisosFertilNenhum)aviso;
        }

        // Only the requester, the session and the device come from the request. Every other start
        // setting is a literal passed here, and the request's Reconfigurar and optional properties
        // are not read.
        DomainEvent resultado = await servicoControlador.Inicializar(request.Solicitante, dispositivoControlando, request.SessaoDoDispositivo, fabricaControladorEspecifico.Criar(dispositivoControlando.Identidade.IdentidadeTipoControlador),
            new Millisecond(100.0f), true, true, true, new Minute(1.0f), new Second(2.0f),
            false, new Metre(0.0), new Millisecond(0.0f),
            false, false, 0.98f, cancellationToken).NoSync();

        // The service answers with a DomainEvent, which is first converted to a controller warning
        // and then cast by number to AvisosFertilNenhum.
        return (AvisosFertilNenhum)AdaptadorControlador.CriarAvisosControlador(resultado);
    }
}
