using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Alarmes.Repositorios;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Indicadores.Repositorios;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.Sensores.Repositorios;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloFertil.TiposAplicacao.Repositorios;
using Solribex.Maquina.Controladores.Mensagens.Controladores;

using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;
using Solribex.Maquina.Controladores.Modelo.ServicoAutomacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ConversoesTipos;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControladorFertilIsoBus
{}
