// Stand-in for the machine's embedded components (Solribex.Maquina.Embarcado): the sensors and
// motor drivers on the machine's microcontrollers, asked for over the bus. It answers from
// TabelaComponentes, which the host fills with the machine's components and with the
// microcontroller each device's electronics are on; components go in and out as copies, as they
// would crossing the bus.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.DependencyInversion;
using Solribex.Framework.Modelo;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotor;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotor.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorEletrico;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorEletrico.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorPosicional;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorPosicional.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloFrequencia;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Mathematics.Model.Dimensions;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens
{
    public abstract class Componente
    {
        public IdentidadeComponente Identidade { get; init; } = null!;
    }

    /// <summary>One component by identity; the second flag is not used by the stand-in.</summary>
    public abstract class ObterComponente<TComponente, TAvisos>(IdentidadeDispositivo solicitante, IdentidadeComponente? identidadeComponente, bool toCreateIfNotExists, bool toRefresh)
        : Query<Result<TComponente, TAvisos>> where TAvisos : struct
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeComponente? IdentidadeComponente { get; } = identidadeComponente;
        public bool ToCreateIfNotExists { get; } = toCreateIfNotExists;
        public bool ToRefresh { get; } = toRefresh;
    }

    /// <summary>Every component of a family on one microcontroller, or on all of them for null.</summary>
    public abstract class ObterTodosComponentes<TComponente, TAvisos>(IdentidadeDispositivo solicitante, IdentidadeMicrocontrolador? identidadeMicrocontrolador)
        : Query<Result<TComponente[], TAvisos>> where TAvisos : struct
    {
        public IdentidadeDispositivo Solicitante { get; } = solicitante;
        public IdentidadeMicrocontrolador? IdentidadeMicrocontrolador { get; } = identidadeMicrocontrolador;
    }

    /// <summary>The microcontroller that a device's electronics are on.</summary>
    public sealed record ObterMicrocontroladorSessao(IdentidadeDispositivo Solicitante, IdentidadeDispositivo IdentidadeEletronica) : Query<IdentidadeMicrocontrolador>;

    /// <summary>The machine's components, filled by the host.</summary>
    public sealed class TabelaComponentes
    {
        private readonly List<Componente> componentes = [];
        private readonly Dictionary<IdentidadeDispositivo, IdentidadeMicrocontrolador> microcontroladores = [];

        public void Adicionar(Componente componente) => componentes.Add(componente);

        public void DefinirMicrocontrolador(IdentidadeDispositivo eletronica, IdentidadeMicrocontrolador microcontrolador) => microcontroladores[eletronica] = microcontrolador;

        public IdentidadeMicrocontrolador Microcontrolador(IdentidadeDispositivo eletronica) => microcontroladores[eletronica];

        public T? Obter<T>(IdentidadeComponente? identidade, bool criarSeNaoExistir = false) where T : Componente, new()
        {
            var componente = componentes.OfType<T>().FirstOrDefault(c => c.Identidade == identidade);
            if (componente == null && criarSeNaoExistir && identidade != null)
                Adicionar(componente = new T { Identidade = identidade });
            return componente;
        }

        public T[] ObterTodos<T>(IdentidadeMicrocontrolador? microcontrolador) where T : Componente =>
            [.. componentes.OfType<T>().Where(c => microcontrolador == null || c.Identidade.IdentidadeMicrocontrolador == microcontrolador)];

        public void Remover(IdentidadeComponente identidade) => componentes.RemoveAll(c => c.Identidade == identidade);
    }

    /// <summary>A family's warnings start with the missing component, their default value.</summary>
    internal sealed class ObtendoComponente<TMensagem, TComponente, TAvisos>(TabelaComponentes tabela) : QueryHandler<TMensagem, Result<TComponente, TAvisos>>
        where TMensagem : ObterComponente<TComponente, TAvisos> where TComponente : Componente, new() where TAvisos : struct
    {
        public Task<Result<TComponente, TAvisos>> Handle(TMensagem request, CancellationToken cancellationToken) =>
            Task.FromResult(tabela.Obter<TComponente>(request.IdentidadeComponente, request.ToCreateIfNotExists) is { } componente
                ? (Result<TComponente, TAvisos>)CopiaPeloBarramento.De(componente)
                : default(TAvisos));
    }

    internal sealed class ObtendoTodosComponentes<TMensagem, TComponente, TAvisos>(TabelaComponentes tabela) : QueryHandler<TMensagem, Result<TComponente[], TAvisos>>
        where TMensagem : ObterTodosComponentes<TComponente, TAvisos> where TComponente : Componente where TAvisos : struct
    {
        public Task<Result<TComponente[], TAvisos>> Handle(TMensagem request, CancellationToken cancellationToken) =>
            Task.FromResult<Result<TComponente[], TAvisos>>(CopiaPeloBarramento.De(tabela.ObterTodos<TComponente>(request.IdentidadeMicrocontrolador)));
    }

    internal sealed class ObtendoMicrocontroladorSessao(TabelaComponentes tabela) : QueryHandler<ObterMicrocontroladorSessao, IdentidadeMicrocontrolador>
    {
        public Task<IdentidadeMicrocontrolador> Handle(ObterMicrocontroladorSessao request, CancellationToken cancellationToken) =>
            Task.FromResult(tabela.Microcontrolador(request.IdentidadeEletronica));
    }

    internal sealed class ConfigurandoControladorMotorEletrico(TabelaComponentes tabela) : CommandHandler<ConfigurarControladorMotorEletrico, AvisosControladorMotorEletrico>
    {
        public Task<AvisosControladorMotorEletrico> Handle(ConfigurarControladorMotorEletrico request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            if (tabela.Obter<ControladorMotorEletrico>(request.IdentidadeComponente) is not { } controlador)
                return Task.FromResult(AvisosControladorMotorEletrico.ComponenteNaoEncontrado);
            controlador.Configuracao = CopiaPeloBarramento.De(request.Configuracao);
            return Task.FromResult(AvisosControladorMotorEletrico.ConfiguracaoAplicada);
        }
    }

    internal sealed class AlterandoControladorMotorEletricoManual(TabelaComponentes tabela) : CommandHandler<AlterarControladorMotorEletricoManual, AvisosComponenteSimulado>
    {
        public Task<AvisosComponenteSimulado> Handle(AlterarControladorMotorEletricoManual request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            var identidade = FabricaIdentidadeComponente.IdetidadeComponente(request.Controlador);
            if (request.Adicionar)
                tabela.Obter<ControladorMotorEletrico>(identidade, criarSeNaoExistir: true)!.Status = request.Status;
            else
                tabela.Remover(identidade);
            return Task.FromResult(AvisosComponenteSimulado.ComandoExecutado);
        }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.DependencyInversion
{
    public sealed class ComponentesRegistration() : ImmutableContainerBuilder(Registros())
    {
        private static IEnumerable<ContainerRegistration> Registros() =>
            Familia<ObterSensorPosicao, ObterTodosSensoresPosicao, SensorPosicao, AvisosSensorPosicao>()
            .Concat(Familia<ObterSensorPosicaoPreciso, ObterTodosSensoresPosicaoPreciso, SensorPosicaoPreciso, AvisosSensorPosicaoPreciso>())
            .Concat(Familia<ObterSensorProfundidade, ObterTodosSensoresProfundidade, SensorProfundidade, AvisosSensorProfundidade>())
            .Concat(Familia<ObterSensorAdubo, ObterTodosSensoresAdubo, SensorAdubo, AvisosSensorAdubo>())
            .Concat(Familia<ObterControladorMotorPosicional, ObterTodosControladoresMotorPosicional, ControladorMotorPosicional, AvisosControladorMotorPosicional>())
            .Concat(Familia<ObterControladorMotor, ObterTodosControladoresMotor, ControladorMotor, AvisosControladorMotor>())
            .Concat(Familia<ObterControladorMotorEletrico, ObterTodosControladoresMotorEletrico, ControladorMotorEletrico, AvisosControladorMotorEletrico>())
            .Append(CreateTransient<ObtendoMicrocontroladorSessao>())
            .Append(CreateTransient<ConfigurandoControladorMotorEletrico>())
            .Append(CreateTransient<AlterandoControladorMotorEletricoManual>())
            .WithAbstractions()
            .Append(CreateSingleton(typeof(TabelaComponentes)));

        private static ContainerRegistration[] Familia<TObter, TObterTodos, TComponente, TAvisos>()
            where TObter : ObterComponente<TComponente, TAvisos> where TObterTodos : ObterTodosComponentes<TComponente, TAvisos>
            where TComponente : Componente, new() where TAvisos : struct =>
            [CreateTransient<ObtendoComponente<TObter, TComponente, TAvisos>>(), CreateTransient<ObtendoTodosComponentes<TObterTodos, TComponente, TAvisos>>()];
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados
{
    public sealed class SensorPosicao : Componente;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao
{
    public enum AvisosSensorPosicao { ComponenteNaoEncontrado }

    public sealed class ObterSensorPosicao(IdentidadeDispositivo solicitante, IdentidadeComponente? identidadeComponente, bool toCreateIfNotExists = false, bool toRefresh = false)
        : ObterComponente<SensorPosicao, AvisosSensorPosicao>(solicitante, identidadeComponente, toCreateIfNotExists, toRefresh);

    public sealed class ObterTodosSensoresPosicao(IdentidadeDispositivo solicitante, IdentidadeMicrocontrolador? identidadeMicrocontrolador)
        : ObterTodosComponentes<SensorPosicao, AvisosSensorPosicao>(solicitante, identidadeMicrocontrolador);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Enumeradores
{
    /// <summary>Holds no member the project calls: the handlers import this namespace.</summary>
    internal enum EnumeradoresSensorPosicao { }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados
{
    public sealed class SensorPosicaoPreciso : Componente;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso
{
    public enum AvisosSensorPosicaoPreciso { ComponenteNaoEncontrado }

    public sealed class ObterSensorPosicaoPreciso(IdentidadeDispositivo solicitante, IdentidadeComponente? identidadeComponente, bool toCreateIfNotExists = false, bool toRefresh = false)
        : ObterComponente<SensorPosicaoPreciso, AvisosSensorPosicaoPreciso>(solicitante, identidadeComponente, toCreateIfNotExists, toRefresh);

    public sealed class ObterTodosSensoresPosicaoPreciso(IdentidadeDispositivo solicitante, IdentidadeMicrocontrolador? identidadeMicrocontrolador)
        : ObterTodosComponentes<SensorPosicaoPreciso, AvisosSensorPosicaoPreciso>(solicitante, identidadeMicrocontrolador);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Enumeradores
{
    /// <summary>Holds no member the project calls: the handlers import this namespace.</summary>
    internal enum EnumeradoresSensorPosicaoPreciso { }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade.Dados
{
    public sealed class SensorProfundidade : Componente;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade
{
    public enum AvisosSensorProfundidade { ComponenteNaoEncontrado }

    public sealed class ObterSensorProfundidade(IdentidadeDispositivo solicitante, IdentidadeComponente? identidadeComponente, bool toCreateIfNotExists = false, bool toRefresh = false)
        : ObterComponente<SensorProfundidade, AvisosSensorProfundidade>(solicitante, identidadeComponente, toCreateIfNotExists, toRefresh);

    public sealed class ObterTodosSensoresProfundidade(IdentidadeDispositivo solicitante, IdentidadeMicrocontrolador? identidadeMicrocontrolador)
        : ObterTodosComponentes<SensorProfundidade, AvisosSensorProfundidade>(solicitante, identidadeMicrocontrolador);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo.Dados
{
    public sealed class SensorAdubo : Componente;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo
{
    public enum AvisosSensorAdubo { ComponenteNaoEncontrado }

    public sealed class ObterSensorAdubo(IdentidadeDispositivo solicitante, IdentidadeComponente? identidadeComponente, bool toCreateIfNotExists = false, bool toRefresh = false)
        : ObterComponente<SensorAdubo, AvisosSensorAdubo>(solicitante, identidadeComponente, toCreateIfNotExists, toRefresh);

    public sealed class ObterTodosSensoresAdubo(IdentidadeDispositivo solicitante, IdentidadeMicrocontrolador? identidadeMicrocontrolador)
        : ObterTodosComponentes<SensorAdubo, AvisosSensorAdubo>(solicitante, identidadeMicrocontrolador);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorPosicional.Dados
{
    public sealed class ControladorMotorPosicional : Componente;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorPosicional
{
    public enum AvisosControladorMotorPosicional { ComponenteNaoEncontrado }

    public sealed class ObterControladorMotorPosicional(IdentidadeDispositivo solicitante, IdentidadeComponente? identidadeComponente, bool toCreateIfNotExists = false, bool toRefresh = false)
        : ObterComponente<ControladorMotorPosicional, AvisosControladorMotorPosicional>(solicitante, identidadeComponente, toCreateIfNotExists, toRefresh);

    public sealed class ObterTodosControladoresMotorPosicional(IdentidadeDispositivo solicitante, IdentidadeMicrocontrolador? identidadeMicrocontrolador)
        : ObterTodosComponentes<ControladorMotorPosicional, AvisosControladorMotorPosicional>(solicitante, identidadeMicrocontrolador);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotor.Dados
{
    public sealed class ControladorMotor : Componente;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotor
{
    public enum AvisosControladorMotor { ComponenteNaoEncontrado }

    public sealed class ObterControladorMotor(IdentidadeDispositivo solicitante, IdentidadeComponente? identidadeComponente, bool toCreateIfNotExists = false, bool toRefresh = false)
        : ObterComponente<ControladorMotor, AvisosControladorMotor>(solicitante, identidadeComponente, toCreateIfNotExists, toRefresh);

    public sealed class ObterTodosControladoresMotor(IdentidadeDispositivo solicitante, IdentidadeMicrocontrolador? identidadeMicrocontrolador)
        : ObterTodosComponentes<ControladorMotor, AvisosControladorMotor>(solicitante, identidadeMicrocontrolador);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorEletrico.Dados
{
    public sealed class StatusControladorMotorEletrico;

    public sealed class ConfiguracaoControladorMotorEletrico
    {
        public float Proporcional { get; set; }
        public float Integral { get; set; }
        public float Derivativa { get; set; }
        public float PulsosPorVolta { get; set; }
        public Percent PotenciaInicial { get; set; }
        public Percent PotenciaMaxima { get; set; }
    }

    public sealed class ControladorMotorEletrico : Componente
    {
        public ConfiguracaoControladorMotorEletrico Configuracao { get; set; } = new();
        public StatusControladorMotorEletrico? Status { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorEletrico
{
    public enum AvisosControladorMotorEletrico { ComponenteNaoEncontrado, ConfiguracaoAplicada }

    public sealed class ObterControladorMotorEletrico(IdentidadeDispositivo solicitante, IdentidadeComponente? identidadeComponente, bool toCreateIfNotExists = false, bool toRefresh = false)
        : ObterComponente<ControladorMotorEletrico, AvisosControladorMotorEletrico>(solicitante, identidadeComponente, toCreateIfNotExists, toRefresh);

    public sealed class ObterTodosControladoresMotorEletrico(IdentidadeDispositivo solicitante, IdentidadeMicrocontrolador? identidadeMicrocontrolador)
        : ObterTodosComponentes<ControladorMotorEletrico, AvisosControladorMotorEletrico>(solicitante, identidadeMicrocontrolador);

    public sealed record ConfigurarControladorMotorEletrico(IdentidadeDispositivo Solicitante, IdentidadeComponente IdentidadeComponente, ConfiguracaoControladorMotorEletrico Configuracao)
        : Command<AvisosControladorMotorEletrico>;
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado
{
    public enum AvisosComponenteSimulado { ComandoExecutado }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloFrequencia
{
    /// <summary>Adds (or removes) a simulated motor driver on the internal microcontroller.</summary>
    public sealed record AlterarControladorMotorEletricoManual(IdentidadeDispositivo Solicitante, bool Adicionar,
        FabricaIdentidadeComponente.ControladorMotorEletricoSimulado Controlador, StatusControladorMotorEletrico Status) : Command<AvisosComponenteSimulado>;
}
