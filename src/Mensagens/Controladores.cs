using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Time;

namespace Solribex.Maquina.Controladores.Mensagens.Controladores
{
    /// <summary>
    /// Avisos dos controladores. Os avisos de cada controlador repetem o valor de Nenhum, e os dos
    /// cadastros de dispositivos os valores dos seus avisos, para que a conversão por valor caia
    /// no aviso do mesmo sentido.
    /// </summary>
    public enum AvisosControlador
    {
        Nenhum = 0,
        FUNCIONANDOCORRETAMENTE,
        NoticacoesControlador,
        ComandoInvalido,
        ControladorInvalido,
        ControladorForaDoMercado,
        ControladorEmLeitura,
        CalibracaoProdutoInvalida,
        PROBLEMACOMUNICACAO,
        NAOLIGADO,
        MENSSANGEMDEVOLUMECONTINUANDO,
        SemDispositivoControlando,
        ErroNaoHaControladorParaOsIdentificadoresInformado,
        ErroNenhumaCalibracaoEncontrada,
        IdentidadeTipoControladorIncompativel,
        FALHA_RESTAURAR_DISPOSITIVO_CONTROLANDO,
    }

    /// <summary>
    /// Inicia o controlador de um dispositivo; com Reconfigurar, os componentes que faltam são
    /// atribuídos a partir dos componentes da máquina.
    /// </summary>
    public sealed record IniciarControlador<TAvisos>(IdentidadeDispositivo Solicitante, IdentidadeDispositivo IdentidadeDispositivo, Guid SessaoDoDispositivo, bool Reconfigurar)
        : Command<TAvisos>
    {
        public Minute AlteracaoIndicadores { get; init; }
        public Second TelemetriaContinua { get; init; }
        public bool TelemetriaResumida { get; init; }
        public Metre SobreAplicacao { get; init; }
        public Millisecond TempoAcionamento { get; init; }
    }

    public sealed record AlterarComandoControlador<TComando>(IdentidadeDispositivo IdentidadeDispositivo, TComando Comando) : Command<AvisosControlador>;

    public sealed record ObterComandoControlador<TComando>(IdentidadeDispositivo IdentidadeDispositivo) : Query<Result<TComando, AvisosControlador>>;
}

namespace Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos
{
    public sealed record ComandoControladorAlterado<TComando>(IdentidadeDispositivoControlando IdentidadeDispositivoControlando, TComando Comando) : DomainEvent;
}
