/*
 * Tests the fertilizer-specific commands sent through the bus (weight and volume calibration,
 * maximum-RPM test, simulated speed, tank level, refill and theoretical dose) and the dose-range
 * query ObterTabelaDoseMinimaMaxima. Controllers come from two helpers: a "none" controller
 * registered with parameters the test can edit, which starts configured, and a hydraulic
 * controller started without components, which starts stopped. Each test checks the returned
 * warning, then the stored ComandoFertil, the tank indicator or the range table, and usually the
 * published event. The refusal tests check that a rejected command leaves the stored command as it
 * was.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilNenhum;
using Solribex.Maquina.Controladores.Mensagens.Fertil.Eventos;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposAplicacao.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Dimensions.Time;
using static Solribex.Maquina.Controladores.CasosDeUso.Fertil.Tests.Maquina;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.Tests;

/// <summary>
/// xUnit creates a new instance of the test class for each test, so the maquina field starts fresh
/// every time.
/// </summary>
public class ComandosFertilTests
{
    private readonly Maquina maquina = new();

    /// <summary>A "none" controller starts configured (Status true): the busy rule applies to it.</summary>
    private async Task<IdentidadeDispositivoControlando> IniciarNenhum(Action<DispositivoControlando<ParametroTipoAplicacaoFertil>>? alterar = null)
    {
        // Parameter edits must go through alterar, because Cadastrar runs before Iniciar and the
        // controller starts with whatever was registered.
        await maquina.Cadastrar(IdentidadeTipoControladorFertil.Nenhum, alterar ?? (_ => { }));
        await maquina.Iniciar<AvisosFertilNenhum>();
        return Identidade(IdentidadeTipoControladorFertil.Nenhum);
    }

    /// <summary>A hydraulic controller started without its components is stopped (Status false).</summary>
    private async Task<IdentidadeDispositivoControlando> IniciarParado()
    {
        await maquina.Iniciar<AvisosFertilMotorHidraulico>();
        return Identidade(IdentidadeTipoControladorFertil.FertilMotorHidraulico);
    }

    /// <summary>
    /// The argument is typed Command&lt;AvisosControlador&gt; so the bus uses its command overload.
    /// That overload gives the handler an EventPublisher whose events end up in PublishedEvents.
    /// </summary>
    private Task<AvisosControlador> Enviar(Solribex.Framework.Aplicacao.Messaging.Command<AvisosControlador> comando) => maquina.Bus.Send(comando);

    private async Task<TabelaDoseMinimaMaxima> Faixa(IdentidadeDispositivoControlando identidade, float dose)
    {
        // 36 km/h becomes 10 m/s (36 × 1000 / 3600), which is the speed used in the range
        // arithmetic below. Success is asserted here, so callers receive the table directly.
        Assert.True((await maquina.Bus.Send(new ObterTabelaDoseMinimaMaxima(identidade, new KilometrePerHour(36), dose))).TryGetValue(out var tabela, out _));
        return tabela;
    }

    [Fact]
    public async Task Calibracao_por_peso_inicia_a_calibracao_do_produto()
    {
        var identidade = await IniciarNenhum();

        // The 2 passed in second place (the section) comes out as the last argument of
        // CalibrarProduto2, and 30 and 10 keep their order.
        Assert.Equal(AvisosControlador.Nenhum, await Enviar(new ComandoFertilPeso(identidade, 2, 30, 10, EnumProduto.Produto2)));

        Assert.Equal(ComandoFertil.CalibrarProduto2(30, 10, 2), await maquina.Comando(identidade));
        // The event repeats every argument of the command unchanged.
        Assert.Equal(new ComandoFertilPesoAlterado(identidade, 2, 30, 10, EnumProduto.Produto2), maquina.Evento<ComandoFertilPesoAlterado>());
    }

    [Fact]
    public async Task Calibracao_por_volume_conta_as_voltas_pela_calibracao_truncando()
    {
        var identidade = await IniciarNenhum(dispositivo => dispositivo.Parametros.CalibracaoProdutoUm = 2.5f);

        // The target of 51 is turned into turns using the product calibration of 2.5.
        Assert.Equal(AvisosControlador.Nenhum, await Enviar(new ComandoFertilVolume(identidade, 0, 51, 30, EnumProduto.Produto1)));

        // 51 / 2.5 = 20.4, which truncates to 20 turns; 30 and section 0 pass through unchanged.
        Assert.Equal(ComandoFertil.CalibrarProduto1(30, 20, 0), await maquina.Comando(identidade));
        Assert.Equal(new ComandoFertilVolumeAlterado(identidade, 0, 51, 30, EnumProduto.Produto1), maquina.Evento<ComandoFertilVolumeAlterado>());
    }

    [Fact]
    public async Task Teste_de_rotacao_maxima_inicia_o_teste_do_produto()
    {
        var identidade = await IniciarNenhum();

        Assert.Equal(AvisosControlador.Nenhum, await Enviar(new ComandoFertilTestRpm(identidade, 1, 90, new Second(5), EnumProduto.Produto1)));

        // The RPM of 90 and the 5 s duration pass through, and the section 1 again goes last.
        Assert.Equal(ComandoFertil.RpmMaximoProduto1(90, new Second(5), 1), await maquina.Comando(identidade));
        maquina.Evento<ComandoFertilRpmAlterado>();
    }

    [Fact]
    public async Task Velocidade_simulada_guarda_a_velocidade_inteira_e_as_doses()
    {
        var identidade = await IniciarNenhum();

        Assert.Equal(AvisosControlador.Nenhum, await Enviar(new ComandoFertilVelocidadeSimulada(identidade, new KilometrePerHour(12.7f), 100, 50, 25)));

        // 12.7 km/h is stored as 12, because the fraction is dropped rather than rounded.
        Assert.Equal(ComandoFertil.VelocidadeSimulada(12, 100, 50, 25), await maquina.Comando(identidade));
        maquina.Evento<ComandoFertilVelocidadeSimuladaAlterado>();
    }

    [Fact]
    public async Task Capacidade_do_tanque_soma_a_quantidade_ao_nivel()
    {
        var identidade = await IniciarNenhum(dispositivo => dispositivo.Parametros.CapacidadeDoTanqueP1 = 100);

        // Tank commands answer FUNCIONANDOCORRETAMENTE on success. The level starts at 0 here, so
        // adding 80 gives 80.
        Assert.Equal(AvisosControlador.FUNCIONANDOCORRETAMENTE, await Enviar(new ComandoFertilCapacidadeDoTanque(identidade, 80)));

        Assert.Equal(80, (await maquina.Controlador(identidade)).Indicador.QuantidadeProduto1);
        Assert.Equal(new ComandoFertilCapacidadeDoTanqueAlterado(identidade, 80), maquina.Evento<ComandoFertilCapacidadeDoTanqueAlterado>());
    }

    [Fact]
    public async Task Nivel_do_tanque_fica_entre_zero_e_a_capacidade()
    {
        var identidade = await IniciarNenhum(dispositivo => dispositivo.Parametros.CapacidadeDoTanqueP1 = 100);

        // 0 + 130 = 130, which is clamped to the capacity of 100.
        await Enviar(new ComandoFertilCapacidadeDoTanque(identidade, 130));
        Assert.Equal(100, (await maquina.Controlador(identidade)).Indicador.QuantidadeProduto1);

        // 100 − 150 = −50, which is clamped to 0.
        await Enviar(new ComandoFertilCapacidadeDoTanque(identidade, -150));
        Assert.Equal(0, (await maquina.Controlador(identidade)).Indicador.QuantidadeProduto1);
    }

    [Fact]
    public async Task Abastecer_enche_o_tanque_ate_a_capacidade()
    {
        var identidade = await IniciarNenhum(dispositivo => dispositivo.Parametros.CapacidadeDoTanqueP1 = 100);

        // Refilling needs no quantity: it sets the level to the capacity.
        Assert.Equal(AvisosControlador.FUNCIONANDOCORRETAMENTE, await Enviar(new ComandoAbastecerTanque(identidade)));

        Assert.Equal(100, (await maquina.Controlador(identidade)).Indicador.QuantidadeProduto1);
        // The event carries the level reached, 100, and not the amount added.
        Assert.Equal(new ComandoAbastecerTanqueAlterado(identidade, 100), maquina.Evento<ComandoAbastecerTanqueAlterado>());
    }

    [Fact]
    public async Task Dose_teorica_vira_o_comando_normal_de_dose()
    {
        var identidade = await IniciarNenhum();

        Assert.Equal(AvisosControlador.Nenhum, await Enviar(new ComandoSetDoseTeorica(identidade, 150)));

        // A theoretical dose is stored as the ordinary dose command, with nothing marking where it
        // came from.
        Assert.Equal(new ComandoFertil(150f), await maquina.Comando(identidade));
        Assert.Equal(new ComandoSetDoseTeoricaAlterado(identidade, 150), maquina.Evento<ComandoSetDoseTeoricaAlterado>());
    }

    [Fact]
    public async Task Faixa_de_dose_vem_dos_limites_de_rotacao_da_calibracao_da_velocidade_e_da_largura()
    {
        // Calibration 2 with RPM limits 9 and 1 are the inputs to the range arithmetic checked
        // below.
        var identidade = await IniciarNenhum(dispositivo =>
        {
            dispositivo.Parametros.CalibracaoProdutoUm = 2;
            dispositivo.Parametros.RpmLimiteMaximoP1 = 9;
            dispositivo.Parametros.RpmLimiteMinimoP1 = 1;
        });

        var faixa = await Faixa(identidade, 50);

        // 9 rpm * 2 * 10000 / (10 m/s * 3 m * 60) = 100.
        Assert.Equal((9f, 100f, 1f, true), (faixa.RpmMaximo, faixa.DoseMaxima, faixa.RpmMinimo, faixa.DoseAlcancavel));
        // 1 rpm × 2 × 10000 / (10 m/s × 3 m × 60) = 20000 / 1800 ≈ 11.11, which is 100/9, compared
        // to three decimal places.
        Assert.Equal(100f / 9, faixa.DoseMinima, 3);
    }

    [Fact]
    public async Task Faixa_de_dose_inclui_as_pontas_usa_os_limites_padrao_e_pede_calibracao()
    {
        var semCalibracao = await IniciarParado();
        // The stopped hydraulic controller has no calibration, so the range query fails with
        // CalibracaoProdutoInvalida.
        Assert.False((await maquina.Bus.Send(new ObterTabelaDoseMinimaMaxima(semCalibracao, new KilometrePerHour(36), 50))).TryGetValue(out _, out var aviso));
        Assert.Equal(AvisosControlador.CalibracaoProdutoInvalida, aviso);

        var identidade = await IniciarNenhum(dispositivo => dispositivo.Parametros.CalibracaoProdutoUm = 2);
        // A dose of 0 still returns the table. With no RPM limits set, the defaults of 10 and 1
        // are used.
        var faixa = await Faixa(identidade, 0);
        Assert.Equal((10f, 1f), (faixa.RpmMaximo, faixa.RpmMinimo));
        // With the defaults, the maximum is 10 × 2 × 10000 / 1800 ≈ 111.1 and the minimum ≈ 11.1.
        // Both ends count as reachable, but 0.01 beyond either end does not.
        Assert.True((await Faixa(identidade, faixa.DoseMaxima)).DoseAlcancavel);
        Assert.True((await Faixa(identidade, faixa.DoseMinima)).DoseAlcancavel);
        Assert.False((await Faixa(identidade, faixa.DoseMaxima + 0.01f)).DoseAlcancavel);
        Assert.False((await Faixa(identidade, faixa.DoseMinima - 0.01f)).DoseAlcancavel);
    }

    [Fact]
    public async Task Controlador_ocupado_recusa_calibracao_teste_velocidade_simulada_volume_e_dose_mas_parado_aceita()
    {
        var ocupado = await IniciarNenhum(dispositivo => dispositivo.Parametros.CalibracaoProdutoUm = 1);
        // This first weight calibration leaves the configured "none" controller busy for the
        // requests that follow.
        await Enviar(new ComandoFertilPeso(ocupado, 0, 30, 10, EnumProduto.Produto1));

        // While busy, a new calibration or RPM test answers MENSSANGEMDEVOLUMECONTINUANDO, while
        // simulated speed, volume and dose answer ControladorEmLeitura.
        Assert.Equal(AvisosControlador.MENSSANGEMDEVOLUMECONTINUANDO, await Enviar(new ComandoFertilPeso(ocupado, 0, 30, 10, EnumProduto.Produto1)));
        Assert.Equal(AvisosControlador.MENSSANGEMDEVOLUMECONTINUANDO, await Enviar(new ComandoFertilTestRpm(ocupado, 0, 90, new Second(5), EnumProduto.Produto1)));
        Assert.Equal(AvisosControlador.ControladorEmLeitura, await Enviar(new ComandoFertilVelocidadeSimulada(ocupado, new KilometrePerHour(8), 1, 1, 1)));
        Assert.Equal(AvisosControlador.ControladorEmLeitura, await Enviar(new ComandoFertilVolume(ocupado, 0, 10, 30, EnumProduto.Produto1)));
        Assert.Equal(AvisosControlador.ControladorEmLeitura, await Enviar(new ComandoSetDoseTeorica(ocupado, 150)));
        // None of the refused commands replaced the first calibration.
        Assert.Equal(ComandoFertil.CalibrarProduto1(30, 10, 0), await maquina.Comando(ocupado));

        var parado = await IniciarParado();
        await Enviar(new ComandoFertilPeso(parado, 0, 30, 10, EnumProduto.Produto1));
        // The stopped hydraulic controller takes an RPM test right after a calibration, so the
        // busy rule does not block it.
        Assert.Equal(AvisosControlador.Nenhum, await Enviar(new ComandoFertilTestRpm(parado, 0, 90, new Second(5), EnumProduto.Produto1)));
    }

    [Fact]
    public async Task Calibracoes_de_outro_produto_caem_no_produto_3()
    {
        var identidade = await IniciarParado();

        // A product value other than the named ones, here 7, falls to product 3 for both the
        // calibration and the RPM test.
        await Enviar(new ComandoFertilPeso(identidade, 0, 30, 10, (EnumProduto)7));
        Assert.Equal(TipoComandoFertil.CalibrarProduto3, (await maquina.Comando(identidade)).TipoComando);

        await Enviar(new ComandoFertilTestRpm(identidade, 0, 90, new Second(5), (EnumProduto)7));
        Assert.Equal(TipoComandoFertil.RpmMaximoProduto3, (await maquina.Comando(identidade)).TipoComando);
    }

    [Fact]
    public async Task Volume_usa_a_calibracao_da_secao_e_recusa_secao_inexistente_e_calibracao_ausente_ou_nao_positiva()
    {
        var identidade = await IniciarNenhum(dispositivo =>
        {
            // Product two's calibration is 0 and only section one carries a product-one
            // calibration of 5, so most volume requests below are refused.
            dispositivo.Parametros.CalibracaoProdutoDois = 0;
            dispositivo.Secoes[0].Parametros.CalibracaoProdutoUm = 5;
        });

        // Section 2 is refused as ControladorInvalido, because only one section entry was given a
        // calibration here.
        Assert.Equal(AvisosControlador.ControladorInvalido, await Enviar(new ComandoFertilVolume(identidade, 2, 51, 30, EnumProduto.Produto1)));
        // Section 0 reads the device's own product-one calibration, which this test leaves unset,
        // so the request is refused.
        Assert.Equal(AvisosControlador.CalibracaoProdutoInvalida, await Enviar(new ComandoFertilVolume(identidade, 0, 51, 30, EnumProduto.Produto1)));
        // The device's product-two calibration is 0, which is not positive, so it is refused as
        // well.
        Assert.Equal(AvisosControlador.CalibracaoProdutoInvalida, await Enviar(new ComandoFertilVolume(identidade, 0, 51, 30, EnumProduto.Dois)));
        // None of the refusals stored anything, so the command is still the empty default.
        Assert.Equal(new ComandoFertil(), await maquina.Comando(identidade));

        Assert.Equal(AvisosControlador.Nenhum, await Enviar(new ComandoFertilVolume(identidade, 1, 51, 30, EnumProduto.Produto1)));
        // Section 1 uses the calibration of 5 from Secoes[0]: 51 / 5 = 10.2, which truncates to 10
        // turns.
        Assert.Equal(10, (await maquina.Comando(identidade)).QuantidadeDeVoltas);
    }

    [Fact]
    public async Task Pedido_sem_controlador_ou_de_outra_aplicacao_nao_altera_nada()
    {
        var semControlador = Identidade(IdentidadeTipoControladorFertil.Nenhum);
        // Same device, but a controller type from application 2 instead of the fertilizer
        // application.
        var outraAplicacao = semControlador with { IdentidadeTipoControlador = new IdentidadeTipoControlador(new IdentidadeTipoAplicacao(2), 0) };

        // With no controller registered at all, each command family answers its own warning.
        // Weight and RPM test give NAOLIGADO, volume, simulated speed and dose give
        // ControladorForaDoMercado, and the tank commands give PROBLEMACOMUNICACAO.
        Assert.Equal(AvisosControlador.NAOLIGADO, await Enviar(new ComandoFertilPeso(semControlador, 0, 30, 10, EnumProduto.Produto1)));
        Assert.Equal(AvisosControlador.NAOLIGADO, await Enviar(new ComandoFertilTestRpm(semControlador, 0, 90, new Second(5), EnumProduto.Produto1)));
        Assert.Equal(AvisosControlador.ControladorForaDoMercado, await Enviar(new ComandoFertilVolume(semControlador, 0, 10, 30, EnumProduto.Produto1)));
        Assert.Equal(AvisosControlador.ControladorForaDoMercado, await Enviar(new ComandoFertilVelocidadeSimulada(semControlador, new KilometrePerHour(8), 1, 1, 1)));
        Assert.Equal(AvisosControlador.ControladorForaDoMercado, await Enviar(new ComandoSetDoseTeorica(semControlador, 150)));
        Assert.Equal(AvisosControlador.PROBLEMACOMUNICACAO, await Enviar(new ComandoFertilCapacidadeDoTanque(semControlador, 10)));
        Assert.Equal(AvisosControlador.PROBLEMACOMUNICACAO, await Enviar(new ComandoAbastecerTanque(semControlador)));
        // The Dosador-based alterations report a missing controller, but the map command answers
        // with a different warning from RPM and the position command.
        Assert.Equal(AvisosControlador.SemDispositivoControlando, await Enviar(new AlterarComandoControlador<ComandoFertilMotorPosicional>(Dosador, new ComandoFertilMotorPosicional(1f))));
        Assert.Equal(AvisosControlador.SemDispositivoControlando, await Enviar(new AlterarComandoControlador<ComandoFertilRPM>(Dosador, new ComandoFertilRPM(IdentidadeTipoControladorFertil.FertilMotorHidraulico, 45))));
        Assert.Equal(AvisosControlador.ErroNaoHaControladorParaOsIdentificadoresInformado,
            await Enviar(new AlterarComandoControlador<ComandoFertilImportShapeMap>(Dosador, new ComandoFertilImportShapeMap(IdentidadeTipoControladorFertil.MotorHidraulico, new TaxaVariadaColuna("N")))));
        // The typed read fails with FALHA_RESTAURAR_DISPOSITIVO_CONTROLANDO instead of returning a
        // default command.
        Assert.False((await maquina.Bus.Send(new ObterComandoControlador<ComandoFertilMotorHidraulico>(Dosador))).TryGetValue(out _, out var aviso));
        Assert.Equal(AvisosControlador.FALHA_RESTAURAR_DISPOSITIVO_CONTROLANDO, aviso);
        Assert.False((await maquina.Bus.Send(new ObterTabelaDoseMinimaMaxima(semControlador, new KilometrePerHour(8), 1))).TryGetValue(out _, out aviso));
        Assert.Equal(AvisosControlador.ControladorForaDoMercado, aviso);

        // A fertilizer controller now exists on the device, yet an identity naming another
        // application is still refused.
        await IniciarNenhum();
        Assert.Equal(AvisosControlador.PROBLEMACOMUNICACAO, await Enviar(new ComandoFertilPeso(outraAplicacao, 0, 30, 10, EnumProduto.Produto1)));
        // For the other application, weight answers PROBLEMACOMUNICACAO and volume answers
        // ComandoInvalido.
        Assert.Equal(AvisosControlador.ComandoInvalido, await Enviar(new ComandoFertilVolume(outraAplicacao, 0, 10, 30, EnumProduto.Produto1)));
        // Not one of the refused requests, before or after the controller was started, published
        // an event.
        Assert.Empty(maquina.Bus.PublishedEvents);
    }
}
