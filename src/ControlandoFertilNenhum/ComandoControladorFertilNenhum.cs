/*
 * Binds the generic command change and read handlers to the Nenhum controller type. Each subclass
 * only passes on the service or repository it receives, the type Nenhum, and an adapter method
 * that converts between ComandoFertilNenhum and the model command. All behaviour lives in the
 * generic base classes.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.Fertil.ControlandoFertilNenhum;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilNenhum;

internal sealed class AlterandoComandoFertilNenhum(ServicoControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> servicoControlador)
    : AlterandoComandoControladorFertil<ComandoFertilNenhum>(servicoControlador, IdentidadeTipoControladorFertil.Nenhum, AdaptadorControladorFertil.CriarModelo);

/// <summary>
/// Reading back uses CriarDadoFertilNenhum, so the stored model command is answered as a
/// ComandoFertilNenhum whatever it holds.
/// </summary>
internal sealed class ObtendoComandoFertilNenhum(RepositorioControlador<MetasSensorFertil, MetasAlarmeFertil, MetasIndicadorFertil, ParametroTipoAplicacaoFertil, IndicadoresFertil, SensoresFertil, ComandoFertil> repositorioControlador)
    : ObtendoComandoControladorFertil<ComandoFertilNenhum>(repositorioControlador, IdentidadeTipoControladorFertil.Nenhum, AdaptadorControladorFertil.CriarDadoFertilNenhum);
