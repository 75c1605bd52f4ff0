/*
 * Describes the fertilizer controller's command and the specific-controller record. ComandoFertil
 * is built through its three constructors and its static factories. Each of these sets only the
 * fields its kind uses and leaves the rest at their defaults, and TipoComando tells a reader which
 * fields are meaningful. ServicoControladorEspecificoFabrica wraps a controller-type identity in a
 * ControladorEspecifico.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;

public enum TipoComandoFertil
{
    /// <summary>
    /// Normal is the first member, so it is the default: every ComandoFertil not built by a factory
    /// is a Normal command.
    /// </summary>
    Normal,
    CalibrarProduto1,
    CalibrarProduto2,
    CalibrarProduto3,
    RpmMaximoProduto1,
    RpmMaximoProduto2,
    RpmMaximoProduto3,
    VelocidadeSimulada,
}

/// <summary>
/// Comando do controlador fertil. O comando Normal dá a dose do produto 1, fixa ou por uma coluna
/// de taxa variada; as calibrações, o teste de rotação máxima e a velocidade simulada guardam as
/// suas entradas.
/// </summary>
public sealed record ComandoFertil
{
    public readonly record struct TaxaVariadaColuna(string Coluna);

    public ComandoFertil() { }

    /// <summary>
    /// Sets a variable rate for product 1. TaxaVariada becomes true, while DoseProduto1 stays 0 and
    /// TipoComando stays Normal.
    /// </summary>
    public ComandoFertil(TaxaVariadaColuna taxaVariadaColunaP1) => (TaxaVariada, TaxaVariadaColunaP1) = (true, taxaVariadaColunaP1);

    /// <summary>
    /// Sets a fixed rate: TaxaVariada stays false. For example, ComandoFertil(2.5f) is a Normal
    /// command with DoseProduto1 set to 2.5.
    /// </summary>
    public ComandoFertil(float doseProduto1) => DoseProduto1 = doseProduto1;

    public TipoComandoFertil TipoComando { get; private init; }
    public bool TaxaVariada { get; private init; }
    public TaxaVariadaColuna TaxaVariadaColunaP1 { get; private init; }
    /// <summary>
    /// DoseProduto1 and Rpm have public init, so a caller may still set them in an object
    /// initializer after any constructor. The other fields are set only inside this record.
    /// </summary>
    public float DoseProduto1 { get; init; }
    public float DoseProduto2 { get; private init; }
    public float DoseProduto3 { get; private init; }
    public float Rpm { get; init; }
    public int QuantidadeDeVoltas { get; private init; }
    public Second TempoParaMotorRodar { get; private init; }
    public byte Secao { get; private init; }
    public int Velocidade { get; private init; }

    /// <summary>
    /// Calibration leaves every dose at 0. For example, CalibrarProduto2(300, 10, 1) gives
    /// TipoComando CalibrarProduto2, Rpm 300, QuantidadeDeVoltas 10 and Secao 1.
    /// </summary>
    public static ComandoFertil CalibrarProduto1(float rpmTeste, int voltas, byte secao) => Calibrar(TipoComandoFertil.CalibrarProduto1, rpmTeste, voltas, secao);

    public static ComandoFertil CalibrarProduto2(float rpmTeste, int voltas, byte secao) => Calibrar(TipoComandoFertil.CalibrarProduto2, rpmTeste, voltas, secao);

    public static ComandoFertil CalibrarProduto3(float rpmTeste, int voltas, byte secao) => Calibrar(TipoComandoFertil.CalibrarProduto3, rpmTeste, voltas, secao);

    /// <summary>
    /// The maximum rotation goes into the same Rpm field, so Rpm reads as a test speed or a maximum
    /// depending on TipoComando. QuantidadeDeVoltas stays 0.
    /// </summary>
    public static ComandoFertil RpmMaximoProduto1(float rpmMaximo, Second tempo, byte secao) => RpmMaximo(TipoComandoFertil.RpmMaximoProduto1, rpmMaximo, tempo, secao);

    public static ComandoFertil RpmMaximoProduto2(float rpmMaximo, Second tempo, byte secao) => RpmMaximo(TipoComandoFertil.RpmMaximoProduto2, rpmMaximo, tempo, secao);

    public static ComandoFertil RpmMaximoProduto3(float rpmMaximo, Second tempo, byte secao) => RpmMaximo(TipoComandoFertil.RpmMaximoProduto3, rpmMaximo, tempo, secao);

    /// <summary>
    /// This is the only kind that sets the doses of products 2 and 3; Rpm and Secao stay 0.
    /// </summary>
    public static ComandoFertil VelocidadeSimulada(int velocidade, float dose1, float dose2, float dose3) =>
        new() { TipoComando = TipoComandoFertil.VelocidadeSimulada, Velocidade = velocidade, DoseProduto1 = dose1, DoseProduto2 = dose2, DoseProduto3 = dose3 };

    private static ComandoFertil Calibrar(TipoComandoFertil tipo, float rpmTeste, int voltas, byte secao) =>
        new() { TipoComando = tipo, Rpm = rpmTeste, QuantidadeDeVoltas = voltas, Secao = secao };

    private static ComandoFertil RpmMaximo(TipoComandoFertil tipo, float rpmMaximo, Second tempo, byte secao) =>
        new() { TipoComando = tipo, Rpm = rpmMaximo, TempoParaMotorRodar = tempo, Secao = secao };
}

/// <summary>
/// O controle próprio de um tipo de controlador.
/// </summary>
public sealed record ControladorEspecifico(IdentidadeTipoControlador IdentidadeTipoControlador);

public sealed class ServicoControladorEspecificoFabrica<TMetasSensor, TMetasAlarme, TMetasIndicador, TParametro, TIndicador, TSensor, TComando>
{
    /// <summary>
    /// Returns a new record on each call; records created from the same identity compare equal.
    /// </summary>
    public ControladorEspecifico Criar(IdentidadeTipoControlador identidadeTipoControlador) => new(identidadeTipoControlador);
}
