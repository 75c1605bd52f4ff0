/*
 * Tests that sending IniciarControlador through the bus starts a fertilizer controller for the
 * dosing device, one controller type at a time: positional motor, hydraulic, electric, simulated
 * and none. Each test builds a fresh Maquina and fills its component table, and in some tests the
 * device record, before starting. It then starts either with the Reconfigurar flag set, through
 * IniciarReconfigurando, or without it, through Maquina.Iniciar. Finally it checks the returned
 * warnings, the components saved in the device record and the Status of the controller restored
 * from the service repository. The warning type passed as TAvisos is paired in every test with one
 * controller type.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilNenhum;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresProfundidade.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotor.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorEletrico.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorPosicional.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Mathematics.Model.Dimensions;
using static Solribex.Maquina.Controladores.CasosDeUso.Fertil.Tests.Maquina;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.Tests;

public class IniciandoControladoresTests
{
    /// <summary>
    /// Sends the start message from Solicitante to Dosador with Guid.Empty and the flag set to
    /// true; in these tests the TAvisos type decides which controller type gets started and saved.
    /// </summary>
    private static Task<TAvisos> IniciarReconfigurando<TAvisos>(Maquina maquina) =>
        maquina.Bus.Send(new IniciarControlador<TAvisos>(Solicitante, Dosador, Guid.Empty, true));

    [Fact]
    public async Task Posicional_atribui_os_componentes_da_maquina_salva_o_dispositivo_e_inicia_configurado()
    {
        var maquina = new Maquina();
        maquina.Tabela.Adicionar(new SensorPosicaoPreciso { Identidade = Componente(10) });
        maquina.Tabela.Adicionar(new SensorProfundidade { Identidade = Componente(11) });
        // Motor 21 is added before motor 20, so the later check that section 0 holds 20 shows the
        // choice does not follow insertion order.
        maquina.Tabela.Adicionar(new ControladorMotorPosicional { Identidade = Componente(21) });
        maquina.Tabela.Adicionar(new ControladorMotorPosicional { Identidade = Componente(20) });
        maquina.Tabela.Adicionar(new SensorAdubo { Identidade = Componente(30) });

        // Nenhum here means the start raised no warning.
        Assert.Equal(AvisosFertilMotorPosicional.Nenhum, await IniciarReconfigurando<AvisosFertilMotorPosicional>(maquina));

        // The record shows where each table entry went: position sensor 10, depth sensor 11 as
        // ComponenteTeorico1, motor 20 and fertilizer sensor 30 in section 0.
        var registro = await maquina.Registro(IdentidadeTipoControladorFertil.MotorPosicional);
        Assert.Equal(Componente(10), registro.ComponenteTeoricoSensorPosicao.IdentidadeComponente);
        Assert.Equal(Componente(11), registro.ComponenteTeorico1.IdentidadeComponente);
        Assert.Equal(Componente(20), registro.Secoes[0].ComponenteTeorico0.IdentidadeComponente);
        Assert.Equal(Componente(30), registro.Secoes[0].ComponenteTeorico1.IdentidadeComponente);
        // Status true is what these tests take as started configured.
        Assert.True((await maquina.Controlador(Identidade(IdentidadeTipoControladorFertil.MotorPosicional))).Status);
    }

    [Fact]
    public async Task Sem_Reconfigurar_um_dispositivo_novo_inicia_sem_configuracao_e_um_inicio_seguinte_acha_os_componentes_salvos()
    {
        var maquina = new Maquina();
        maquina.Tabela.Adicionar(new SensorPosicaoPreciso { Identidade = Componente(10) });
        maquina.Tabela.Adicionar(new ControladorMotorPosicional { Identidade = Componente(20) });
        maquina.Tabela.Adicionar(new SensorAdubo { Identidade = Componente(30) });
        var identidade = Identidade(IdentidadeTipoControladorFertil.MotorPosicional);

        // A plain start on a device with no saved components still returns Nenhum, but the
        // controller is left unconfigured and no position sensor is recorded.
        Assert.Equal(AvisosFertilMotorPosicional.Nenhum, await maquina.Iniciar<AvisosFertilMotorPosicional>());
        Assert.False((await maquina.Controlador(identidade)).Status);
        Assert.Null((await maquina.Registro(IdentidadeTipoControladorFertil.MotorPosicional)).ComponenteTeoricoSensorPosicao.IdentidadeComponente);

        // The result is ignored; this start only serves to assign and save the components so the
        // next plain start can find them.
        await IniciarReconfigurando<AvisosFertilMotorPosicional>(maquina);
        await maquina.Iniciar<AvisosFertilMotorPosicional>();
        Assert.True((await maquina.Controlador(identidade)).Status);
    }

    [Fact]
    public async Task Hidraulico_atribui_os_componentes_do_microcontrolador_da_sessao()
    {
        var maquina = new Maquina();
        // Binds Dosador to microcontroller 1, whose components the hydraulic controller is
        // expected to pick.
        maquina.Tabela.DefinirMicrocontrolador(Dosador, Microcontrolador);
        maquina.Tabela.Adicionar(new SensorPosicao { Identidade = Componente(10) });
        // The only motor on microcontroller 2, which the later check on section 0 shows is passed
        // over in favour of motor 20.
        maquina.Tabela.Adicionar(new ControladorMotor { Identidade = new(new IdentidadeMicrocontrolador(2), 5) });
        maquina.Tabela.Adicionar(new ControladorMotor { Identidade = Componente(20) });
        maquina.Tabela.Adicionar(new SensorAdubo { Identidade = Componente(30) });

        Assert.Equal(AvisosFertilMotorHidraulico.Nenhum, await IniciarReconfigurando<AvisosFertilMotorHidraulico>(maquina));

        var registro = await maquina.Registro(IdentidadeTipoControladorFertil.FertilMotorHidraulico);
        Assert.Equal(Componente(10), registro.ComponenteTeoricoSensorPosicao.IdentidadeComponente);
        Assert.Equal(Componente(20), registro.Secoes[0].ComponenteTeorico0.IdentidadeComponente);
        Assert.Equal(Componente(30), registro.Secoes[0].ComponenteTeorico1.IdentidadeComponente);
        Assert.True((await maquina.Controlador(Identidade(IdentidadeTipoControladorFertil.FertilMotorHidraulico))).Status);
    }

    [Fact]
    public async Task Eletrico_envia_a_sintonia_padrao_aos_controladores_de_motor_e_a_salva_no_dispositivo()
    {
        var maquina = new Maquina();
        // Zeroing the stored P1 tuning means the 7, 4, 0.5 and 8 checked later can only come from
        // the default the start sends.
        await maquina.Cadastrar(IdentidadeTipoControladorFertil.ControladorFertilMotorEletrico, dispositivo =>
        {
            dispositivo.Parametros.ProporcionalP1 = 0;
            dispositivo.Parametros.IntegralP1 = 0;
            dispositivo.Parametros.DerivativaP1 = 0;
            dispositivo.Parametros.QuantidadePulsosPorVoltaP1 = 0;
        });
        maquina.Tabela.DefinirMicrocontrolador(Dosador, Microcontrolador);
        maquina.Tabela.Adicionar(new SensorPosicaoPreciso { Identidade = Componente(10) });
        foreach (byte motor in new byte[] { 38, 39, 45 })
            maquina.Tabela.Adicionar(new ControladorMotorEletrico { Identidade = Componente(motor) });

        // The start also sends the default tuning to each electric motor controller, which the
        // loop below reads back from the table.
        Assert.Equal(AvisosFertilMotorEletrico.Nenhum, await IniciarReconfigurando<AvisosFertilMotorEletrico>(maquina));

        foreach (byte motor in new byte[] { 38, 39, 45 })
        {
            var configuracao = maquina.Tabela.Obter<ControladorMotorEletrico>(Componente(motor))!.Configuracao;
            // Each of motors 38, 39 and 45 must end with proportional 7, integral 4, derivative
            // 0.5 and 8 pulses per turn.
            Assert.Equal((7f, 4f, 0.5f, 8f), (configuracao.Proporcional, configuracao.Integral, configuracao.Derivativa, configuracao.PulsosPorVolta));
        }
        var registro = await maquina.Registro(IdentidadeTipoControladorFertil.ControladorFertilMotorEletrico);
        Assert.Equal(7f, registro.Parametros.ProporcionalP1);
        // Section 0 is given motor 45 even though 38 and 39 are also present.
        Assert.Equal(Componente(45), registro.Secoes[0].ComponenteTeorico0.IdentidadeComponente);
    }

    [Fact]
    public async Task Eletrico_com_menos_de_tres_controladores_de_motor_ou_sem_secoes_inicia_configurado()
    {
        // Runs once with a one-section record and once with a record of zero sections, each time
        // with a single electric motor controller.
        foreach (var secoes in new[] { 1, 0 })
        {
            var maquina = new Maquina();
            // The empty action leaves the record as ObterOuInicializar created it.
            await maquina.Cadastrar(IdentidadeTipoControladorFertil.ControladorFertilMotorEletrico, _ => { }, secoes);
            maquina.Tabela.DefinirMicrocontrolador(Dosador, Microcontrolador);
            maquina.Tabela.Adicionar(new SensorPosicaoPreciso { Identidade = Componente(10) });
            maquina.Tabela.Adicionar(new ControladorMotorEletrico { Identidade = Componente(45) });

            Assert.Equal(AvisosFertilMotorEletrico.Nenhum, await IniciarReconfigurando<AvisosFertilMotorEletrico>(maquina));
            Assert.True((await maquina.Controlador(Identidade(IdentidadeTipoControladorFertil.ControladorFertilMotorEletrico))).Status);
        }
    }

    [Fact]
    public async Task Reconfigurar_sem_sensor_de_posicao_avisa_e_nao_inicia_o_controlador()
    {
        // Builds a separate machine per type with a microcontroller but no components, so each
        // start fails for lack of parts.
        async Task<object> Iniciar<TAvisos>(IdentidadeTipoControladorFertil tipo)
        {
            var maquina = new Maquina();
            maquina.Tabela.DefinirMicrocontrolador(Dosador, Microcontrolador);
            var aviso = await IniciarReconfigurando<TAvisos>(maquina);
            // No controller must have been stored after the failed start.
            Assert.Null(await maquina.Servico.Repositorio.Restaurar(Identidade(tipo), default));
            // Returned as object so the different warning types can share one helper and be
            // compared with Assert.Equal.
            return aviso!;
        }

        Assert.Equal(AvisosFertilMotorPosicional.NaoFoiPossivelDefinirConfiguracao, await Iniciar<AvisosFertilMotorPosicional>(IdentidadeTipoControladorFertil.MotorPosicional));
        Assert.Equal(AvisosFertilMotorHidraulico.DispositivoFaltaComponenteFisico, await Iniciar<AvisosFertilMotorHidraulico>(IdentidadeTipoControladorFertil.FertilMotorHidraulico));
        Assert.Equal(AvisosFertilMotorEletrico.DispositivoControladoNaoEncontrado, await Iniciar<AvisosFertilMotorEletrico>(IdentidadeTipoControladorFertil.ControladorFertilMotorEletrico));
        // For the simulated type the expected value is
        // FabricaAvisoControladorFertilSimulado.ConfiguracaoPadrao instead of a member of the
        // warning type.
        Assert.Equal(FabricaAvisoControladorFertilSimulado.ConfiguracaoPadrao, await Iniciar<AvisosFertilSimulado>(IdentidadeTipoControladorFertil.Simulado));
    }

    [Fact]
    public async Task Simulado_cria_os_controladores_de_motor_simulados_com_a_abertura_do_tamanho_do_motor()
    {
        var maquina = new Maquina();
        // The large motor size is what the 18 percent initial power checked below depends on.
        await maquina.Cadastrar(IdentidadeTipoControladorFertil.Simulado, dispositivo => dispositivo.Parametros.TamanhoDoMotorP1 = EnumTamanhoDoMotor.Grande);
        // The position sensor sits on the internal microcontroller, not on Microcontrolador, and
        // Dosador is not bound to any microcontroller here.
        maquina.Tabela.Adicionar(new SensorPosicao { Identidade = new(FabricaIdentidadeMicrocontrolador.MicrocontroladorInterno, 10) });

        var aviso = await IniciarReconfigurando<AvisosFertilSimulado>(maquina);

        // The simulated warning type wraps a controller warning, read through Aviso.
        Assert.Equal(AvisosControlador.Nenhum, aviso.Aviso);
        // The identity of the simulated electric motor controller created for section 1.
        var simulado = FabricaIdentidadeComponente.IdetidadeComponente(FabricaIdentidadeComponente.ControladorMotorEletricoSimulado.Secao1);
        // With TamanhoDoMotorP1 set to Grande the created controller starts at 18 percent power.
        Assert.Equal(new Percent(18), maquina.Tabela.Obter<ControladorMotorEletrico>(simulado)!.Configuracao.PotenciaInicial);
        Assert.Equal(simulado, (await maquina.Registro(IdentidadeTipoControladorFertil.Simulado)).Secoes[0].ComponenteTeorico0.IdentidadeComponente);
    }

    [Fact]
    public async Task Simulado_troca_um_dispositivo_de_mais_de_cinco_secoes_por_um_de_tres()
    {
        var maquina = new Maquina();
        // Six sections, each 3 metres wide through Cadastrar.
        await maquina.Cadastrar(IdentidadeTipoControladorFertil.Simulado, _ => { }, secoes: 6);

        await maquina.Iniciar<AvisosFertilSimulado>();

        // After a plain start the record holds 3 sections in place of the 6.
        Assert.Equal(3, (await maquina.Registro(IdentidadeTipoControladorFertil.Simulado)).Secoes.Count);
    }

    [Fact]
    public async Task Nenhum_cria_o_dispositivo_e_inicia_configurado()
    {
        var maquina = new Maquina();

        // Nothing is registered or added to the table; the plain start alone has to create the
        // device.
        Assert.Equal(AvisosFertilNenhum.Nenhum, await maquina.Iniciar<AvisosFertilNenhum>());

        // The created record has exactly one section.
        Assert.Single((await maquina.Registro(IdentidadeTipoControladorFertil.Nenhum)).Secoes);
        Assert.True((await maquina.Controlador(Identidade(IdentidadeTipoControladorFertil.Nenhum))).Status);
    }
}
