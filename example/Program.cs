// The host's part: one container from the registrations, the machine's components in the table,
// the dosing device's calibration in the registry, then a few messages through the bus, printing
// each answer and the events it published.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Infraestrutura.DependencyInversion;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.DependencyInversion;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.CasosDeUso.Fertil.DependencyInversion;
using Solribex.Maquina.Controladores.Mensagens.Controladores;
using Solribex.Maquina.Controladores.Mensagens.Fertil;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.Modelo.DependencyInversion;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.DependencyInversion;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloAnalogico.SensoresAdubo.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicaoPreciso.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloFrequencia.ControladoresMotorPosicional.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.TiposControlador.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.Speed;

// The bus and the component table used below are taken from this one container, built from the
// four registrations together.
var servicos = ImmutableContainerBuilder.Build(new ControladorCasosDeUsoFertilRegistration(), new ControladorModeloRegistration(),
    new CadastroFertilRegistration(), new ComponentesRegistration());
// Every later step, including the registry calls, goes through this one bus, whose PublishedEvents
// list Mostrar reads.
var bus = servicos.GetRequiredService<Bus>();

// The three components share microcontroller 1 and differ only by their numbers 10, 20 and 30,
// which keeps each identity distinct.
var microcontrolador = new IdentidadeMicrocontrolador(1);
var tabela = servicos.GetRequiredService<TabelaComponentes>();
// The components are added before the start below, which with Reconfigurar assigns the device's
// missing components from the machine's components.
tabela.Adicionar(new SensorPosicaoPreciso { Identidade = new(microcontrolador, 10) });
tabela.Adicionar(new ControladorMotorPosicional { Identidade = new(microcontrolador, 20) });
tabela.Adicionar(new SensorAdubo { Identidade = new(microcontrolador, 30) });

// The requester 100 is an identity separate from the dosing device 1 it acts on.
var solicitante = new IdentidadeDispositivo(100);
var dosador = new IdentidadeDispositivo(1);
const IdentidadeTipoControladorFertil tipo = IdentidadeTipoControladorFertil.MotorPosicional;
// Composed the same way the handlers compose it, from the device and the Fertil application type
// with the controller type as a byte. The calibration and range messages below therefore reach the
// same controller.
var identidade = new IdentidadeDispositivoControlando(dosador, new IdentidadeTipoControlador(FabricaIdentidadeTipoAplicacao.Fertil, (byte)tipo));

(await RepositorioDispositivoControlandoFertil.ObterOuInicializar(bus, solicitante, dosador, tipo, [new Metre(3)], default)).TryGetValue(out var dispositivo, out _);
// The product 1 calibration and rpm limits are set on the object obtained above and stored in the
// registry by Alterar, before the start and the range query run.
dispositivo!.Parametros.CalibracaoProdutoUm = 2;
dispositivo.Parametros.RpmLimiteMaximoP1 = 60;
dispositivo.Parametros.RpmLimiteMinimoP1 = 5;
await RepositorioDispositivoControlandoFertil.Alterar(bus, solicitante, dispositivo, default);

// Events published during setup are counted here so that Mostrar never prints them.
var eventosMostrados = bus.PublishedEvents.Count;
void Mostrar(string passo, object resposta)
{
    Console.WriteLine($"{passo}: {resposta}");
    // Skip prints only events added since the last call: with 3 already shown and 5 published, the
    // last 2 are printed.
    foreach (var evento in bus.PublishedEvents.Skip(eventosMostrados))
        Console.WriteLine($"  evento: {evento}");
    // Advancing the count after printing keeps each event from being printed twice.
    eventosMostrados = bus.PublishedEvents.Count;
}

// Each run starts a new session with a fresh Guid, and Reconfigurar asks the start to assign
// components.
Mostrar("Iniciar controlador posicional", await bus.Send(new IniciarControlador<AvisosFertilMotorPosicional>(solicitante, dosador, Guid.NewGuid(), Reconfigurar: true)));
(await RepositorioDispositivoControlandoFertil.Obter(bus, solicitante, dosador, tipo, default)).TryGetValue(out dispositivo, out _);
// The device was read again just above, so these lines show the components recorded by the start;
// Secoes[0] is the first section.
Mostrar("  sensor de posição atribuído", dispositivo!.ComponenteTeoricoSensorPosicao.IdentidadeComponente!);
Mostrar("  motor da seção 1 atribuído", dispositivo.Secoes[0].ComponenteTeorico0.IdentidadeComponente!);

// Goes through the generic change handler, so a ComandoControladorAlterado event appears only if
// the change was made correctly.
Mostrar("Alterar dose para 600", await bus.Send(new AlterarComandoControlador<ComandoFertilMotorPosicional>(dosador, new ComandoFertilMotorPosicional(600f))));

(await bus.Send(new ObterComandoControlador<ComandoFertilMotorPosicional>(dosador))).TryGetValue(out var comando, out var aviso);
// TryGetValue fills either the command or the warning, and whichever is set is printed.
Mostrar("Comando lido", comando ?? (object)aviso!);

// Section 0, 30 rpm and 10 turns for Produto1, on the controller composed above.
Mostrar("Calibração por peso (30 rpm, 10 voltas)", await bus.Send(new ComandoFertilPeso(identidade, 0, 30, 10, EnumProduto.Produto1)));

(await bus.Send(new ObterTabelaDoseMinimaMaxima(identidade, new KilometrePerHour(10), 600))).TryGetValue(out var faixa, out aviso);
// Prints the range for a dose of 600 at 10 km/h, or the warning when the query fails.
Mostrar("Faixa de dose a 10 km/h", faixa ?? (object)aviso!);
