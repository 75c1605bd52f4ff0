/*
 * Test fixture that builds a dependency injection container from four registrations and exposes
 * the message bus, the component table and the fertilizer controller service. Each Maquina
 * instance builds its own provider, so every test starts from its own container. Static identities
 * give a fixed requester, dosing device and microcontroller. The helpers read and write the dosing
 * device's record through RepositorioDispositivoControlandoFertil and restore started controllers
 * from the service repository.
 */
using Microsoft.Extensions.DependencyInjection;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.DependencyInversion;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.DependencyInversion;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.CasosDeUso.Fertil.DependencyInversion;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Modelo.DependencyInversion;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.DependencyInversion;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using ControladorFertil = Solribex.Maquina.Controladores.Modelo.AgregadoControladores.Controlador<Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores.MetasSensorFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes.MetasAlarmeFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores.MetasIndicadorFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao.ParametroTipoAplicacaoFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores.IndicadoresFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores.SensoresFertil, Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil>;
using ServicoControladorFertil = Solribex.Maquina.Controladores.Modelo.AgregadoControladores.ServicoControlador<Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores.MetasSensorFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes.MetasAlarmeFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores.MetasIndicadorFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao.ParametroTipoAplicacaoFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores.IndicadoresFertil, Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores.SensoresFertil, Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil>;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.Tests;

/// <summary>
/// One container built as the example builds it, and the ways the tests reach the machine's table,
/// the device registry and the started controllers.
/// </summary>
sealed class Maquina
{
    /// <summary>
    /// Sender identity 100 used in every message the fixture sends.
    /// </summary>
    public static readonly IdentidadeDispositivo Solicitante = new(100);
    /// <summary>
    /// Dosing device identity 1: the target of every start and the default in Identidade.
    /// </summary>
    public static readonly IdentidadeDispositivo Dosador = new(1);
    /// <summary>
    /// Microcontroller 1, on which Componente places every component it builds.
    /// </summary>
    public static readonly IdentidadeMicrocontrolador Microcontrolador = new(1);

    /// <summary>
    /// Built once per instance when the field is initialized, from the casos-de-uso, modelo,
    /// cadastro and componentes registrations.
    /// </summary>
    private readonly IServiceProvider servicos = ImmutableContainerBuilder.Build(new ControladorCasosDeUsoFertilRegistration(), new ControladorModeloRegistration(),
        new CadastroFertilRegistration(), new ComponentesRegistration());

    /// <summary>
    /// Each of these properties asks the provider again on every access.
    /// </summary>
    public Bus Bus => servicos.GetRequiredService<Bus>();
    public TabelaComponentes Tabela => servicos.GetRequiredService<TabelaComponentes>();
    public ServicoControladorFertil Servico => servicos.GetRequiredService<ServicoControladorFertil>();

    /// <summary>
    /// For example, Componente(10) is component number 10 on microcontroller 1.
    /// </summary>
    public static IdentidadeComponente Componente(byte valor) => new(Microcontrolador, valor);

    /// <summary>
    /// Combines the device, Dosador when none is given, with a controller type made of the Fertil
    /// application type and the byte value of the given enum.
    /// </summary>
    public static IdentidadeDispositivoControlando Identidade(IdentidadeTipoControladorFertil tipo, IdentidadeDispositivo? dispositivo = null) =>
        new(dispositivo ?? Dosador, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)tipo));

    /// <summary>
    /// Reads the dosing device's record of the given type on behalf of Solicitante.
    /// </summary>
    public async Task<DispositivoControlando<ParametroTipoAplicacaoFertil>> Registro(IdentidadeTipoControladorFertil tipo)
    {
        (await RepositorioDispositivoControlandoFertil.Obter(Bus, Solicitante, Dosador, tipo, default)).TryGetValue(out var registro, out _);
        // The second value from TryGetValue is discarded, so a missing record comes back here as
        // null, and callers dereference it.
        return registro!;
    }

    /// <summary>Stores the dosing device's record, changed as the registry's user would.</summary>
    public async Task Cadastrar(IdentidadeTipoControladorFertil tipo, Action<DispositivoControlando<ParametroTipoAplicacaoFertil>> alterar, int secoes = 1)
    {
        (await RepositorioDispositivoControlandoFertil.ObterOuInicializar(Bus, Solicitante, Dosador, tipo, [.. Enumerable.Repeat(new Metre(3), secoes)], default)).TryGetValue(out var registro, out _);
        // The change is applied before saving, so the stored record reflects it.
        alterar(registro!);
        // Writes the changed record back through the bus.
        await RepositorioDispositivoControlandoFertil.Alterar(Bus, Solicitante, registro!, default);
    }

    /// <summary>
    /// The null-forgiving operator passes on null when no controller is stored for the identity.
    /// </summary>
    public async Task<ControladorFertil> Controlador(IdentidadeDispositivoControlando identidade) => (await Servico.Repositorio.Restaurar(identidade, default))!;

    /// <summary>
    /// Reaches the command held by the restored controller.
    /// </summary>
    public async Task<ComandoFertil> Comando(IdentidadeDispositivoControlando identidade) => (await Controlador(identidade)).Comando.Comando;

    /// <summary>Starts the dosing device's controller without Reconfigurar.</summary>
    public Task<TAvisos> Iniciar<TAvisos>() => Bus.Send(new IniciarControlador<TAvisos>(Solicitante, Dosador, Guid.Empty, false));

    /// <summary>
    /// Fails the test unless exactly one published event of type T exists.
    /// </summary>
    public T Evento<T>() => Assert.Single(Bus.PublishedEvents.OfType<T>());
}
