using Solribex.Framework.Infraestrutura.DependencyInversion;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladores;
using Solribex.Maquina.Controladores.Modelo.AgregadoControladoresEspecificos;

namespace Solribex.Maquina.Controladores.Modelo.DependencyInversion;

/// <summary>
/// Registers the controller model's services once per container, so every handler shares one store
/// of started controllers.
/// </summary>
public sealed class ControladorModeloRegistration() : ImmutableContainerBuilder(
[
    CreateSingleton(typeof(RepositorioControlador<,,,,,,>)),
    CreateSingleton(typeof(ServicoControlador<,,,,,,>)),
    CreateSingleton(typeof(ServicoControladorEspecificoFabrica<,,,,,,>)),
]);
