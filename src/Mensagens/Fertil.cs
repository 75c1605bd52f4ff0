/*
 * Message contracts for the fertilizer controllers: commands and queries sent through the bus, the
 * events published when they take effect, and the per-type dose commands and warning enums. Each
 * calibration and tank command answers AvisosControlador and has a matching event record. The
 * motor and IsoBus dose commands derive from ComandoFertilDoseProduto1, which holds either a fixed
 * product 1 dose or a variable-rate column. The per-type warning enums copy Nenhum and the two
 * not-found values by number, so a registry warning cast to them keeps its meaning. The simulated
 * controller instead wraps any Enum in one struct.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosAplicando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Dimensions.Time;
using ComandoFertil = Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos.ComandoFertil;

namespace Solribex.Maquina.Controladores.Mensagens.Fertil
{
    /// <summary>
    /// Produto1 is 0, so default(EnumProduto) selects product 1.
    /// </summary>
    public enum EnumProduto
    {
        Produto1,
        Produto2,
        Produto3,
        /// <summary>
        /// Dois and Tres are second names for the values 1 and 2, so Dois == Produto2. A switch
        /// cannot list both names of the same value.
        /// </summary>
        Dois = Produto2,
        Tres = Produto3,
    }

    /// <summary>
    /// Coluna do mapa de taxa variada que dá a dose.
    /// </summary>
    public readonly record struct TaxaVariadaColuna(string Coluna)
    {
        /// <summary>
        /// Converts to the model's nested column type by copying the column string; the conversion
        /// below goes the other way.
        /// </summary>
        public static implicit operator ComandoFertil.TaxaVariadaColuna(TaxaVariadaColuna taxa) => new(taxa.Coluna);

        public static implicit operator TaxaVariadaColuna(ComandoFertil.TaxaVariadaColuna taxa) => new(taxa.Coluna);
    }

    /// <summary>
    /// Comando de dose de um controlador: uma dose fixa do produto 1 ou uma coluna de taxa variada.
    /// </summary>
    public abstract record ComandoFertilDoseProduto1
    {
        /// <summary>
        /// A fixed dose leaves TaxaVariada false and the column at its default.
        /// </summary>
        protected ComandoFertilDoseProduto1(float doseProduto1) => DoseProduto1 = doseProduto1;

        /// <summary>
        /// A column leaves DoseProduto1 at 0. A reader must check TaxaVariada first, since a
        /// variable-rate command reports a dose of 0.
        /// </summary>
        protected ComandoFertilDoseProduto1(TaxaVariadaColuna taxaVariadaColunaP1) => (TaxaVariada, TaxaVariadaColunaP1) = (true, taxaVariadaColunaP1);

        /// <summary>
        /// Set only by the two protected constructors, which only the derived per-type records can
        /// call.
        /// </summary>
        public bool TaxaVariada { get; }
        public TaxaVariadaColuna TaxaVariadaColunaP1 { get; }
        public float DoseProduto1 { get; }
    }

    /// <summary>
    /// Weight calibration of one section and product, at a test speed in rpm over a number of
    /// turns; the example host sends section 0, 30 rpm and 10 turns.
    /// </summary>
    public sealed record ComandoFertilPeso(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, byte Secao, float RpmTeste, int QuantidadeDeVoltas, EnumProduto EnumProduto)
        : Command<AvisosControlador>;

    /// <summary>
    /// Calibração por volume: o peso é convertido em voltas pela calibração do produto, da máquina
    /// (Secao 0) ou da seção (Secao 1 em diante).
    /// </summary>
    public sealed record ComandoFertilVolume(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, byte Secao, float? Peso, float RpmTeste, EnumProduto EnumProduto)
        : Command<AvisosControlador>;

    /// <summary>
    /// Rpm test of one section and product, running the motor up to RpmMaximo for
    /// TempoParaMotorRodar.
    /// </summary>
    public sealed record ComandoFertilTestRpm(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, byte Secao, float RpmMaximo, Second TempoParaMotorRodar, EnumProduto EnumProduto)
        : Command<AvisosControlador>;

    /// <summary>
    /// One dose for each of the three products in EnumProduto, applied at the simulated speed.
    /// </summary>
    public sealed record ComandoFertilVelocidadeSimulada(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, KilometrePerHour VelocidadeSimulada, float Dose1, float Dose2, float Dose3)
        : Command<AvisosControlador>;

    /// <summary>
    /// Quantidade, com sinal, somada ao nível do tanque do produto 1.
    /// </summary>
    public sealed record ComandoFertilCapacidadeDoTanque(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, float QuantidadeProduto) : Command<AvisosControlador>;

    /// <summary>
    /// The dose becomes a new model command that replaces the controller's current one.
    /// </summary>
    public sealed record ComandoSetDoseTeorica(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, float DoseTeorica) : Command<AvisosControlador>;

    /// <summary>
    /// Carries only the identity; the amount filled comes from the device's product 1 tank
    /// capacity.
    /// </summary>
    public sealed record ComandoAbastecerTanque(IdentidadeDispositivoControlando IdentidadeDispositivoControlando) : Command<AvisosControlador>;

    /// <summary>
    /// Rotação do controlador do tipo informado.
    /// </summary>
    public sealed record ComandoFertilRPM(IdentidadeTipoControladorFertil IdentidadeTipoControlador, float Rpm);

    /// <summary>
    /// Coluna de taxa variada de um mapa importado, para o controlador do tipo informado.
    /// </summary>
    public sealed record ComandoFertilImportShapeMap(IdentidadeTipoControladorFertil IdentidadeTipoControlador, TaxaVariadaColuna TaxaVariadaColunaP1);

    /// <summary>
    /// The dose is optional; the answer is either the table or a controller warning.
    /// </summary>
    public sealed record ObterTabelaDoseMinimaMaxima(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, KilometrePerHour Velocidade, float? Dose)
        : Query<Result<TabelaDoseMinimaMaxima, AvisosControlador>>;

    /// <summary>
    /// The query's speed is echoed back with the rpm and dose at each end of the range, and
    /// DoseAlcancavel reports whether the requested dose lies in reach.
    /// </summary>
    public sealed record TabelaDoseMinimaMaxima(KilometrePerHour Velocidade, float RpmMaximo, float DoseMaxima, float RpmMinimo, float DoseMinima, bool DoseAlcancavel);
}

namespace Solribex.Maquina.Controladores.Mensagens.Fertil.Eventos
{
    public sealed record ComandoFertilPesoAlterado(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, byte Secao, float RpmTeste, int QuantidadeDeVoltas, EnumProduto EnumProduto) : DomainEvent;

    public sealed record ComandoFertilVolumeAlterado(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, byte Secao, float? Peso, float RpmTeste, EnumProduto EnumProduto) : DomainEvent;

    public sealed record ComandoFertilRpmAlterado(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, byte Secao, float RpmMaximo, Second TempoParaMotorRodar, EnumProduto EnumProduto) : DomainEvent;

    public sealed record ComandoFertilVelocidadeSimuladaAlterado(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, KilometrePerHour VelocidadeSimulada, float Dose1, float Dose2, float Dose3) : DomainEvent;

    public sealed record ComandoFertilCapacidadeDoTanqueAlterado(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, float QuantidadeProduto) : DomainEvent;

    public sealed record ComandoSetDoseTeoricaAlterado(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, float DoseTeorica) : DomainEvent;

    /// <summary>
    /// QuantidadeProduto1 is the tank level after filling, not the quantity added.
    /// </summary>
    public sealed record ComandoAbastecerTanqueAlterado(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, float QuantidadeProduto1) : DomainEvent;
}

namespace Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico
{
    /// <summary>
    /// Dose command for the positional motor controller; the example host sends it with a fixed
    /// dose of 600.
    /// </summary>
    public sealed record ComandoFertilMotorPosicional : ComandoFertilDoseProduto1
    {
        public ComandoFertilMotorPosicional(float doseProduto1) : base(doseProduto1) { }

        public ComandoFertilMotorPosicional(TaxaVariadaColuna taxaVariadaColunaP1) : base(taxaVariadaColunaP1) { }
    }

    public enum AvisosFertilMotorPosicional
    {
        /// <summary>
        /// Nenhum is 0, the same number as AvisosControlador.Nenhum, so a cast between them keeps
        /// the meaning.
        /// </summary>
        Nenhum = (int)AvisosControlador.Nenhum,
        DispositivoControlandoNaoEncontrado = (int)AvisosDispositivoControlando.DispositivoControlandoNaoEncontrado,
        DispositivoAplicandoNaoEncontrado = (int)AvisosDispositivoAplicando.DispositivoAplicandoNaoEncontrado,
        /// <summary>
        /// The number 40 is also the per-type warning of the electric and hydraulic motor enums, so
        /// what 40 means depends on which enum it is cast to.
        /// </summary>
        NaoFoiPossivelDefinirConfiguracao = 40,
    }

    public enum AvisosFertilMotorEletrico
    {
        Nenhum = (int)AvisosControlador.Nenhum,
        DispositivoControlandoNaoEncontrado = (int)AvisosDispositivoControlando.DispositivoControlandoNaoEncontrado,
        DispositivoAplicandoNaoEncontrado = (int)AvisosDispositivoAplicando.DispositivoAplicandoNaoEncontrado,
        DispositivoControladoNaoEncontrado = 40,
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulico
{
    public sealed record ComandoFertilMotorHidraulico : ComandoFertilDoseProduto1
    {
        public ComandoFertilMotorHidraulico(float doseProduto1) : base(doseProduto1) { }

        public ComandoFertilMotorHidraulico(TaxaVariadaColuna taxaVariadaColunaP1) : base(taxaVariadaColunaP1) { }
    }

    public enum AvisosFertilMotorHidraulico
    {
        Nenhum = (int)AvisosControlador.Nenhum,
        DispositivoControlandoNaoEncontrado = (int)AvisosDispositivoControlando.DispositivoControlandoNaoEncontrado,
        DispositivoAplicandoNaoEncontrado = (int)AvisosDispositivoAplicando.DispositivoAplicandoNaoEncontrado,
        DispositivoFaltaComponenteFisico = 40,
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulicoDoisProdutos
{
    public sealed record ComandoFertilMotorHidraulicoDoisProdutos : ComandoFertilDoseProduto1
    {
        public ComandoFertilMotorHidraulicoDoisProdutos(float doseProduto1) : base(doseProduto1) { }

        public ComandoFertilMotorHidraulicoDoisProdutos(TaxaVariadaColuna taxaVariadaColunaP1) : base(taxaVariadaColunaP1) { }
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulicoTresProdutos
{
    public sealed record ComandoFertilMotorHidraulicoTresProdutos : ComandoFertilDoseProduto1
    {
        public ComandoFertilMotorHidraulicoTresProdutos(float doseProduto1) : base(doseProduto1) { }

        public ComandoFertilMotorHidraulicoTresProdutos(TaxaVariadaColuna taxaVariadaColunaP1) : base(taxaVariadaColunaP1) { }
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilIsoBus
{
    public sealed record ComandoFertilIsoBus : ComandoFertilDoseProduto1
    {
        public ComandoFertilIsoBus(float doseProduto1) : base(doseProduto1) { }

        public ComandoFertilIsoBus(TaxaVariadaColuna taxaVariadaColunaP1) : base(taxaVariadaColunaP1) { }
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilNenhum
{
    /// <summary>
    /// The record has no members, so any two instances are equal.
    /// </summary>
    public sealed record ComandoFertilNenhum;

    /// <summary>
    /// Only the three shared values exist here, with no per-type warning at 40.
    /// </summary>
    public enum AvisosFertilNenhum
    {
        Nenhum = (int)AvisosControlador.Nenhum,
        DispositivoControlandoNaoEncontrado = (int)AvisosDispositivoControlando.DispositivoControlandoNaoEncontrado,
        DispositivoAplicandoNaoEncontrado = (int)AvisosDispositivoAplicando.DispositivoAplicandoNaoEncontrado,
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilSimulado
{
    /// <summary>
    /// Velocidade simulada e dose do produto 1 do controlador simulado.
    /// </summary>
    public sealed record ComandoFertilSimulado(KilometrePerHour VelocidadeSimulada, float DoseProduto1);

    /// <summary>
    /// Dose real do produto 1 do controlador simulado.
    /// </summary>
    public sealed record ComandoFertilSimuladoDoseReal(float DoseProduto1);

    /// <summary>
    /// Aviso de qualquer etapa da inicialização do controlador simulado.
    /// </summary>
    public readonly record struct AvisosFertilSimulado(Enum Aviso)
    {
        /// <summary>
        /// These conversions let a start return a controller warning or either registry warning
        /// directly, while Aviso keeps the original enum type inside the boxed Enum.
        /// </summary>
        public static implicit operator AvisosFertilSimulado(AvisosControlador aviso) => new(aviso);

        /// <summary>
        /// A null argument makes .Value throw InvalidOperationException.
        /// </summary>
        public static implicit operator AvisosFertilSimulado(AvisosDispositivoControlando? aviso) => new(aviso!.Value);

        public static implicit operator AvisosFertilSimulado(AvisosDispositivoAplicando? aviso) => new(aviso!.Value);
    }

    /// <summary>
    /// ConfiguracaoPadrao is 0, like AvisosControlador.Nenhum. Boxed as Enum, however, the two are
    /// not equal, because their types differ.
    /// </summary>
    public enum AvisoControladorFertilSimulado
    {
        ConfiguracaoPadrao,
    }

    public static class FabricaAvisoControladorFertilSimulado
    {
        /// <summary>
        /// Created once when the class is first used; each read returns a copy of the same struct
        /// value.
        /// </summary>
        public static AvisosFertilSimulado ConfiguracaoPadrao { get; } = new(AvisoControladorFertilSimulado.ConfiguracaoPadrao);
    }
}
