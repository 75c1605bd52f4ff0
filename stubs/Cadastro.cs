// Stand-in for the machine's device registry (Solribex.Maquina.Cadastro): the fertilizer device
// records, their parameters and controller types, and the repositories that ask for them over the
// bus. RegistroDispositivosFertil keeps the records for the life of the container; records go in
// and out as copies, as they would crossing the bus between the machine's parts.
using System.Text.Json;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.DependencyInversion;
using Solribex.Framework.Modelo;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosAplicando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina
{
    internal static class CopiaPeloBarramento
    {
        public static T De<T>(T valor) => JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(valor))!;
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao
{
    public static class FabricaIdentidadeTipoAplicacao
    {
        public static IdentidadeTipoAplicacao Fertil { get; } = new(1);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando
{
    /// <summary>A slot of the device that a physical component is assigned to.</summary>
    public sealed class ComponenteTeorico
    {
        public IdentidadeComponente? IdentidadeComponente { get; set; }
    }

    public sealed class DispositivoControlandoSecao<TParametro> where TParametro : new()
    {
        public Metre Largura { get; init; }
        public TParametro Parametros { get; init; } = new();
        public ComponenteTeorico ComponenteTeorico0 { get; init; } = new();
        public ComponenteTeorico ComponenteTeorico1 { get; init; } = new();
    }

    public sealed class DispositivoControlando<TParametro> where TParametro : new()
    {
        public required IdentidadeDispositivoControlando Identidade { get; init; }
        /// <summary>The electronics the device is wired to.</summary>
        public required IdentidadeDispositivo IdentidadeEletronica { get; init; }
        public TParametro Parametros { get; init; } = new();
        public ComponenteTeorico ComponenteTeoricoSensorPosicao { get; init; } = new();
        public ComponenteTeorico ComponenteTeorico1 { get; init; } = new();
        public List<DispositivoControlandoSecao<TParametro>> Secoes { get; init; } = [];
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosAplicando
{
    public sealed class DispositivoAplicando<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro>(IdentidadeDispositivo identidade)
    {
        public IdentidadeDispositivo Identidade { get; } = identidade;
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes
{
    public sealed class MetasAlarmeFertil;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores
{
    public sealed class MetasSensorFertil;

    public sealed class SensoresFertil;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores
{
    public sealed class MetasIndicadorFertil;

    public sealed class IndicadoresFertil
    {
        public float QuantidadeProduto1 { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao
{
    public enum EnumTamanhoDoMotor
    {
        BombaRegPeriferica,
        Micro,
        Pequeno,
        Medio,
        Grande,
        Grande_Partida_Assistida,
        Grande_Partida_Assistida_Dupla,
    }

    public sealed class ParametroTipoAplicacaoFertil
    {
        public float? CapacidadeDoTanqueP1 { get; set; }
        public float? CalibracaoProdutoUm { get; set; }
        public float? CalibracaoProdutoDois { get; set; }
        public float? CalibracaoProdutoTres { get; set; }
        public float? RpmLimiteMaximoP1 { get; set; }
        public float? RpmLimiteMinimoP1 { get; set; }
        public float? ProporcionalP1 { get; set; }
        public float? IntegralP1 { get; set; }
        public float? DerivativaP1 { get; set; }
        public float? QuantidadePulsosPorVoltaP1 { get; set; }
        public EnumTamanhoDoMotor TamanhoDoMotorP1 { get; set; }
        public Percent? AberturaInicialValvulaP1 { get; set; }
        public Percent? AberturaMaximaDaValvulaP1 { get; set; }
        public Percent? NivelSensibilidadeValvulaP1 { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador
{
    /// <summary>The fertilizer controller types. Several names of one type share its value.</summary>
    public enum IdentidadeTipoControladorFertil : byte
    {
        Nenhum = 0,
        MotorPosicional = 1,
        FertilMotorEletrico = 2,
        ControladorFertilMotorEletrico = FertilMotorEletrico,
        Motoredutor = FertilMotorEletrico,
        FertilMotorHidraulico = 3,
        MotorHidraulico = FertilMotorHidraulico,
        FertilMotorHidraulicoDoisProdutos = 4,
        MotorHidraulicoDuoProduto = FertilMotorHidraulicoDoisProdutos,
        FertilMotorHidraulicoTresProdutos = 5,
        MotorHidraulicoTripleProduto = FertilMotorHidraulicoTresProdutos,
        MotoredutorDuoProduto = 6,
        MotoredutorTripleProduto = 7,
        MotoredutorTriploProdutoComElevador = 8,
        TransbordoMotorEletrico = 9,
        ReagenteMotorEletrico = 10,
        SucoMotorEletrico = 11,
        FertilIsoBus = 12,
        Simulado = 13,
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando
{
    public sealed record ObterDispositivoControlandoFertil(IdentidadeDispositivo Solicitante, IdentidadeDispositivoControlando Identidade)
        : Query<Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>>;

    /// <summary>Answers the stored record, or stores a new one with one section per width given.</summary>
    public sealed record ObterOuInicializarDispositivoControlandoFertil(IdentidadeDispositivo Solicitante, IdentidadeDispositivoControlando Identidade, Metre[] Larguras)
        : Command<Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>>;

    public sealed record AlterarDispositivoControlandoFertil(IdentidadeDispositivo Solicitante, DispositivoControlando<ParametroTipoAplicacaoFertil> Dispositivo)
        : Command<AvisosDispositivoControlando>;

    public static class RepositorioDispositivoControlandoFertil
    {
        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>> Obter(Bus bus, IdentidadeDispositivo solicitante,
            IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorFertil tipo, CancellationToken cancellationToken) =>
            bus.Send(new ObterDispositivoControlandoFertil(solicitante, Identidade(identidadeDispositivo, tipo)), cancellationToken);

        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>> ObterOuInicializar(Bus bus, IdentidadeDispositivo solicitante,
            IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorFertil tipo, Metre[] larguras, CancellationToken cancellationToken) =>
            bus.Send(new ObterOuInicializarDispositivoControlandoFertil(solicitante, Identidade(identidadeDispositivo, tipo), larguras), cancellationToken);

        public static Task<AvisosDispositivoControlando> Alterar(Bus bus, IdentidadeDispositivo solicitante,
            DispositivoControlando<ParametroTipoAplicacaoFertil> dispositivo, CancellationToken cancellationToken) =>
            bus.Send(new AlterarDispositivoControlandoFertil(solicitante, dispositivo), cancellationToken);

        private static IdentidadeDispositivoControlando Identidade(IdentidadeDispositivo identidadeDispositivo, IdentidadeTipoControladorFertil tipo) =>
            new(identidadeDispositivo, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)tipo));
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosAplicando
{
    public sealed record ObterOuInicializarDispositivoAplicandoFertil(IdentidadeDispositivo Solicitante, IdentidadeDispositivo IdentidadeDispositivo)
        : Command<Result<DispositivoAplicando<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil>, AvisosDispositivoAplicando>>;

    public static class RepositorioDispositivoAplicandoFertil
    {
        public static Task<Result<DispositivoAplicando<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil>, AvisosDispositivoAplicando>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeDispositivo, CancellationToken cancellationToken) =>
            bus.Send(new ObterOuInicializarDispositivoAplicandoFertil(solicitante, identidadeDispositivo), cancellationToken);
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.DependencyInversion
{
    /// <summary>The device records, kept for the life of the container.</summary>
    public sealed class RegistroDispositivosFertil
    {
        internal Dictionary<IdentidadeDispositivoControlando, DispositivoControlando<ParametroTipoAplicacaoFertil>> Controlando { get; } = [];
        internal Dictionary<IdentidadeDispositivo, DispositivoAplicando<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil>> Aplicando { get; } = [];
    }

    internal sealed class CadastrandoDispositivosFertil(RegistroDispositivosFertil registro) :
        QueryHandler<ObterDispositivoControlandoFertil, Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>>,
        CommandHandler<ObterOuInicializarDispositivoControlandoFertil, Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>>,
        CommandHandler<AlterarDispositivoControlandoFertil, AvisosDispositivoControlando>,
        CommandHandler<ObterOuInicializarDispositivoAplicandoFertil, Result<DispositivoAplicando<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil>, AvisosDispositivoAplicando>>
    {
        public Task<Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>> Handle(ObterDispositivoControlandoFertil request, CancellationToken cancellationToken) =>
            Task.FromResult(registro.Controlando.TryGetValue(request.Identidade, out var dispositivo)
                ? (Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>)CopiaPeloBarramento.De(dispositivo)
                : AvisosDispositivoControlando.DispositivoControlandoNaoEncontrado);

        public Task<Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>> Handle(ObterOuInicializarDispositivoControlandoFertil request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            // A stored record is kept only while it has as many sections as widths are given.
            if (!registro.Controlando.TryGetValue(request.Identidade, out var dispositivo) || dispositivo.Secoes.Count != request.Larguras.Length)
                registro.Controlando[request.Identidade] = dispositivo = new DispositivoControlando<ParametroTipoAplicacaoFertil>
                {
                    Identidade = request.Identidade,
                    IdentidadeEletronica = request.Identidade.IdentidadeDispositivo,
                    Secoes = [.. request.Larguras.Select(largura => new DispositivoControlandoSecao<ParametroTipoAplicacaoFertil> { Largura = largura })],
                };
            return Task.FromResult<Result<DispositivoControlando<ParametroTipoAplicacaoFertil>, AvisosDispositivoControlando>>(CopiaPeloBarramento.De(dispositivo));
        }

        public Task<AvisosDispositivoControlando> Handle(AlterarDispositivoControlandoFertil request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            registro.Controlando[request.Dispositivo.Identidade] = CopiaPeloBarramento.De(request.Dispositivo);
            return Task.FromResult(AvisosDispositivoControlando.Nenhum);
        }

        public Task<Result<DispositivoAplicando<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil>, AvisosDispositivoAplicando>> Handle(ObterOuInicializarDispositivoAplicandoFertil request, EventPublisher eventPublisher, CancellationToken cancellationToken)
        {
            if (!registro.Aplicando.TryGetValue(request.IdentidadeDispositivo, out var dispositivo))
                registro.Aplicando[request.IdentidadeDispositivo] = dispositivo = new(request.IdentidadeDispositivo);
            return Task.FromResult<Result<DispositivoAplicando<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil>, AvisosDispositivoAplicando>>(dispositivo);
        }
    }

    public sealed class CadastroFertilRegistration() : ImmutableContainerBuilder(
        new[] { CreateTransient<CadastrandoDispositivosFertil>() }.WithAbstractions().Append(CreateSingleton(typeof(RegistroDispositivosFertil))));
}
