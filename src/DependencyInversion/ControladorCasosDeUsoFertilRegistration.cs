/*
 * Registers the fertilizer controller use cases in an immutable dependency container. A single
 * iterator lists the handlers that initialise controllers, change commands and answer queries. The
 * constructor passes that sequence through WithAbstractions to the ImmutableContainerBuilder base.
 * Each handler is created with CreateTransient, so adding a new fertilizer use case means adding
 * one more yield line to the iterator.
 */
using Solribex.Framework.Infraestrutura.DependencyInversion;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilMotorPosicional;
using Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilMotorHidraulico;
using Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilNenhum;
using Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilMotorEletrico;
using Solribex.Maquina.Controladores.CasosDeUso.Fertil.ComandoFertilEspecifico;
using Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControlandoFertilSimulado;
using Solribex.Maquina.Controladores.CasosDeUso.Fertil.ControladorFertilIsoBus;

namespace Solribex.Maquina.Controladores.CasosDeUso.Fertil.DependencyInversion;

/// <summary>
/// The whole registration list is fixed here and handed to the base class once, at construction.
/// </summary>
public sealed class ControladorCasosDeUsoFertilRegistration : ImmutableContainerBuilder
{
    public ControladorCasosDeUsoFertilRegistration() : base(GetRegistrations().WithAbstractions()) { }

    /// <summary>
    /// Lazily yields one registration per handler; the blank lines only group handlers of a similar
    /// kind and do not affect registration.
    /// </summary>
    private static IEnumerable<ContainerRegistration> GetRegistrations()
    {
        yield return CreateTransient<IniciandoControladorFertilMotorPosicional>();
        yield return CreateTransient<IniciandoControladorFertilMotorHidraulico>();
        yield return CreateTransient<IniciandoControladorFertilNenhum>();
        yield return CreateTransient<IniciandoControladorFertilMotorEletrico>();
        yield return CreateTransient<IniciandoControladorFertilSimulado>();

        yield return CreateTransient<AlterandoComandoFertilMotorPosicional>();
        yield return CreateTransient<AlterandoComandoFertilMotorHidraulico>();
        yield return CreateTransient<AlterandoComandoFertilNenhum>();
        yield return CreateTransient<AlterandoComandoFertilPeso>();
        // AlterandoComandoFertilVolume, like AlterandoComandoFertilVelocidadeSimulada below, is
        // internal, yet it is still registered here by its type.
        yield return CreateTransient<AlterandoComandoFertilVolume>();

        yield return CreateTransient<AlterandoComandoFertilTestRpm>();
        yield return CreateTransient<AlterandoComandoFertilVelocidadeSimulada>();
        yield return CreateTransient<AlterandoComandoFertilCapacidadeDoTanque>();
        yield return CreateTransient<AlterandoComandoFertilRpm>();
        yield return CreateTransient<AlterandoComandoFertilImportShapeMap>();
        yield return CreateTransient<AlterandoComandoFertilSimulado>();
        yield return CreateTransient<AlterandoComandoFertilSimuladoDoseReal>();

        yield return CreateTransient<ObtendoComandoFertilMotorPosicional>();
        yield return CreateTransient<ObtendoComandoFertilMotorHidraulico>();
        yield return CreateTransient<ObtendoComandoFertilNenhum>();
        yield return CreateTransient<ObtendoComandoFertilIsoBus>();
        // The dose-table query is registered in the same way as the command handlers, although it
        // depends on the repository rather than on the controller service.
        yield return CreateTransient<ObtendoTabelaDoseMinimaMaxima>();

        yield return CreateTransient<AlterandoComandoSetDoseTeorica>();
        yield return CreateTransient<AlterandoComandoAbastecerTanque>();
    }
}
