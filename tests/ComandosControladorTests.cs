/*
 * Tests the bus messages AlterarComandoControlador<T> and ObterComandoControlador<T> for each
 * fertilizer controller type on the device Dosador. Each test starts controllers on a Maquina with
 * Iniciar<T>, where the warnings enum picks the controller type. It then sends typed commands
 * through maquina.Bus and checks three things: the AvisosControlador returned, the ComandoFertil
 * read back with Comando for an identity built by Identidade, and the change events taken from
 * PublishedEvents with Evento<T>. The RPM, map and simulated commands change the command already
 * stored, so those tests set up a base command first.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Controladores.Eventos;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilIsoBus;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorHidraulico;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilNenhum;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilSimulado;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Dimensions.Time;
using static Solribex.Maquina.Controladores.CasosDeUso.Fertil.Tests.Maquina;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.Tests;

/// <summary>
/// Each test builds its own Maquina, so controllers, stored commands and published events never
/// pass from one test to another.
/// </summary>
public class ComandosControladorTests
{
    /// <summary>
    /// The expected form of the variable-rate column "N" once it is stored, in ComandoFertil's
    /// nested type. The type-specific commands below build it with TaxaVariadaColuna("N").
    /// </summary>
    private static readonly ComandoFertil.TaxaVariadaColuna ColunaN = new("N");

    /// <summary>
    /// Starts only the hydraulic controller and gives it a plain dose. The RPM and map tests then
    /// check that this dose of 120 survives their changes.
    /// </summary>
    private static async Task<Maquina> HidraulicoComDose(float dose)
    {
        var maquina = new Maquina();
        await maquina.Iniciar<AvisosFertilMotorHidraulico>();
        await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilMotorHidraulico>(Dosador, new ComandoFertilMotorHidraulico(dose)));
        return maquina;
    }

    [Fact]
    public async Task Alterar_comando_substitui_o_comando_de_cada_tipo_e_publica_a_alteracao()
    {
        // All three controller types are started on the same Dosador, so each typed command below
        // must reach only the controller of its own type.
        var maquina = new Maquina();
        await maquina.Iniciar<AvisosFertilMotorPosicional>();
        await maquina.Iniciar<AvisosFertilMotorHidraulico>();
        await maquina.Iniciar<AvisosFertilNenhum>();

        Assert.Equal(AvisosControlador.Nenhum, await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilMotorPosicional>(Dosador, new ComandoFertilMotorPosicional(120f))));
        Assert.Equal(AvisosControlador.Nenhum, await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilMotorHidraulico>(Dosador, new ComandoFertilMotorHidraulico(new TaxaVariadaColuna("N")))));
        Assert.Equal(AvisosControlador.Nenhum, await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilNenhum>(Dosador, new ComandoFertilNenhum())));

        // The positional command of 120 is stored as the plain dose command ComandoFertil(120f)
        // under the MotorPosicional identity.
        Assert.Equal(new ComandoFertil(120f), await maquina.Comando(Identidade(IdentidadeTipoControladorFertil.MotorPosicional)));
        Assert.Equal(new ComandoFertil(ColunaN), await maquina.Comando(Identidade(IdentidadeTipoControladorFertil.FertilMotorHidraulico)));
        // The change event names the controller it altered, here the hydraulic one.
        Assert.Equal(Identidade(IdentidadeTipoControladorFertil.FertilMotorHidraulico), maquina.Evento<ComandoControladorAlterado<ComandoFertilMotorHidraulico>>().IdentidadeDispositivoControlando);
        maquina.Evento<ComandoControladorAlterado<ComandoFertilMotorPosicional>>();
        maquina.Evento<ComandoControladorAlterado<ComandoFertilNenhum>>();
    }

    [Fact]
    public async Task Obter_comando_le_o_comando_de_cada_tipo()
    {
        var maquina = await HidraulicoComDose(120f);
        await maquina.Iniciar<AvisosFertilMotorPosicional>();
        await maquina.Iniciar<AvisosFertilNenhum>();
        // No start handler of this program starts an ISOBUS controller: it is started through the model.
        var isoBus = Identidade(IdentidadeTipoControladorFertil.FertilIsoBus);
        // The ISOBUS controller is put on the same Dosador, and the controller type is taken from
        // the identity itself.
        await maquina.Servico.Inicializar(Solicitante, new() { Identidade = isoBus, IdentidadeEletronica = Dosador }, Guid.Empty, new(isoBus.IdentidadeTipoControlador),
            new Millisecond(100), true, true, true, new Minute(1), new Second(2), false, new Metre(0), new Millisecond(0), false, false, 1, default);
        // The command is set through Servico rather than the bus, so the ISOBUS read below has a
        // stored command to convert.
        await maquina.Servico.AlterarComando(isoBus, new ComandoFertil(ColunaN), default);

        (await maquina.Bus.Send(new ObterComandoControlador<ComandoFertilMotorHidraulico>(Dosador))).TryGetValue(out var hidraulico, out _);
        (await maquina.Bus.Send(new ObterComandoControlador<ComandoFertilMotorPosicional>(Dosador))).TryGetValue(out var posicional, out _);
        (await maquina.Bus.Send(new ObterComandoControlador<ComandoFertilIsoBus>(Dosador))).TryGetValue(out var isoBusLido, out _);

        // The hydraulic dose set by the helper reads back unchanged as 120.
        Assert.Equal(new ComandoFertilMotorHidraulico(120f), hidraulico);
        // The positional controller was started but never given a command, and it reads back with
        // a dose of 0.
        Assert.Equal(new ComandoFertilMotorPosicional(0f), posicional);
        // The stored column comes back out as a ComandoFertilIsoBus that carries column "N".
        Assert.Equal(new ComandoFertilIsoBus(new TaxaVariadaColuna("N")), isoBusLido);
        // For the "none" type, only the success of the read is checked, not its value.
        Assert.True((await maquina.Bus.Send(new ObterComandoControlador<ComandoFertilNenhum>(Dosador))).TryGetValue(out _, out _));
    }

    [Fact]
    public async Task Rpm_poe_a_rotacao_sobre_a_dose_do_comando_atual()
    {
        var maquina = await HidraulicoComDose(120f);

        // The RPM command names the hydraulic controller type itself, and Dosador only picks the
        // device.
        var aviso = await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilRPM>(Dosador, new ComandoFertilRPM(IdentidadeTipoControladorFertil.FertilMotorHidraulico, 45)));

        // A successful RPM change answers NoticacoesControlador rather than Nenhum.
        Assert.Equal(AvisosControlador.NoticacoesControlador, aviso);
        // The RPM is added on top of the current command: the dose stays 120 and Rpm becomes 45.
        Assert.Equal(new ComandoFertil(120f) { Rpm = 45 }, await maquina.Comando(Identidade(IdentidadeTipoControladorFertil.FertilMotorHidraulico)));
        Assert.Equal(45, maquina.Evento<ComandoControladorAlterado<ComandoFertilRPM>>().Comando.Rpm);
    }

    [Fact]
    public async Task Mapa_importado_poe_a_taxa_variada_e_mantem_a_dose_do_comando_atual()
    {
        var maquina = await HidraulicoComDose(120f);

        // The map names MotorHidraulico, yet it changes the controller started as
        // FertilMotorHidraulico.
        var aviso = await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilImportShapeMap>(Dosador, new ComandoFertilImportShapeMap(IdentidadeTipoControladorFertil.MotorHidraulico, new TaxaVariadaColuna("N"))));

        Assert.Equal(AvisosControlador.Nenhum, aviso);
        // The column replaces the plain dose, and the previous 120 is kept as DoseProduto1.
        Assert.Equal(new ComandoFertil(ColunaN) { DoseProduto1 = 120 }, await maquina.Comando(Identidade(IdentidadeTipoControladorFertil.FertilMotorHidraulico)));
        maquina.Evento<ComandoControladorAlterado<ComandoFertilImportShapeMap>>();
    }

    [Fact]
    public async Task Rpm_e_mapa_de_um_tipo_que_o_switch_nao_lista_nao_alteram_o_comando()
    {
        var maquina = new Maquina();
        await maquina.Iniciar<AvisosFertilMotorPosicional>();

        // With the positional type, RPM and map fail with different warnings: an incompatible
        // controller type for RPM and no calibration found for the map.
        Assert.Equal(AvisosControlador.IdentidadeTipoControladorIncompativel,
            await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilRPM>(Dosador, new ComandoFertilRPM(IdentidadeTipoControladorFertil.MotorPosicional, 45))));
        Assert.Equal(AvisosControlador.ErroNenhumaCalibracaoEncontrada,
            await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilImportShapeMap>(Dosador, new ComandoFertilImportShapeMap(IdentidadeTipoControladorFertil.MotorPosicional, new TaxaVariadaColuna("N")))));
        // Both refusals leave the positional controller's empty default command untouched.
        Assert.Equal(new ComandoFertil(), await maquina.Comando(Identidade(IdentidadeTipoControladorFertil.MotorPosicional)));
        // Neither refused command adds anything to PublishedEvents.
        Assert.Empty(maquina.Bus.PublishedEvents);
    }

    [Fact]
    public async Task Ajustes_do_simulado_substituem_o_comando_do_controlador_simulado()
    {
        var maquina = new Maquina();
        // Before a simulated controller is started, both simulated commands are refused with
        // SemDispositivoControlando.
        Assert.Equal(AvisosControlador.SemDispositivoControlando,
            await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilSimulado>(Dosador, new ComandoFertilSimulado(new KilometrePerHour(8), 100))));
        Assert.Equal(AvisosControlador.SemDispositivoControlando,
            await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilSimuladoDoseReal>(Dosador, new ComandoFertilSimuladoDoseReal(90))));
        await maquina.Iniciar<AvisosFertilSimulado>();
        var simulado = Identidade(IdentidadeTipoControladorFertil.Simulado);

        // A successful simulated change answers NoticacoesControlador, the same as the RPM change.
        Assert.Equal(AvisosControlador.NoticacoesControlador,
            await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilSimulado>(Dosador, new ComandoFertilSimulado(new KilometrePerHour(8), 100))));
        // 8 km/h and 100 become simulated speed 8 and first dose 100, and the other two doses are
        // 0.
        Assert.Equal(ComandoFertil.VelocidadeSimulada(8, 100, 0, 0), await maquina.Comando(simulado));

        await maquina.Bus.Send(new AlterarComandoControlador<ComandoFertilSimuladoDoseReal>(Dosador, new ComandoFertilSimuladoDoseReal(90)));
        // The real dose replaces the whole simulated command with a plain dose of 90, so the
        // simulated speed is dropped.
        Assert.Equal(new ComandoFertil(90f), await maquina.Comando(simulado));
        maquina.Evento<ComandoControladorAlterado<ComandoFertilSimulado>>();
        maquina.Evento<ComandoControladorAlterado<ComandoFertilSimuladoDoseReal>>();
    }
}
