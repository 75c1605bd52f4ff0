/*
 * Asks the bus which microcontroller holds a device's electronics by sending
 * ObterMicrocontroladorSessao with the requester and the electronics identity. The returned task
 * is the bus's answer.
 */
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Componentes.Mensagens;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Microcontroladores.Dados;

namespace Solribex.Maquina.Controladores.Modelo.AgregadoDispositivosAplicando;

public static class ServicoSessaoDeTrabalho
{
    /// <summary>
    /// O microcontrolador em que está a eletrônica do dispositivo.
    /// </summary>
    public static Task<IdentidadeMicrocontrolador> ObterMicrocontrolador(Bus bus, IdentidadeDispositivo solicitante, IdentidadeDispositivo identidadeEletronica, CancellationToken cancellationToken) =>
        bus.Send(new ObterMicrocontroladorSessao(solicitante, identidadeEletronica), cancellationToken);
}
