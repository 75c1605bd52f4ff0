// Stand-in for the maker's application framework (Solribex.Framework, Solribex.Infraestrutura):
// messages and their handlers, the bus, domain events, results, the container builder and the
// task helper NoSync, with only the members this project calls. The container work is handed on to
// Microsoft.Extensions.DependencyInjection.
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Framework.Modelo;
using Solribex.Infraestrutura.Dependency;

namespace Solribex
{
    public static class TaskExtensions
    {
        /// <summary>Awaits without coming back to the caller's synchronization context.</summary>
        public static ConfiguredTaskAwaitable NoSync(this Task task) => task.ConfigureAwait(false);

        public static ConfiguredTaskAwaitable<T> NoSync<T>(this Task<T> task) => task.ConfigureAwait(false);
    }
}

namespace Solribex.Framework.Modelo
{
    public abstract record DomainEvent;
}

namespace Solribex.Framework.Aplicacao.Messaging
{
    /// <summary>Either a value or an error.</summary>
    public readonly struct Result<TValue, TError> where TError : struct
    {
        private readonly TValue? value;
        private readonly TError? error;

        private Result(TValue? value, TError? error)
        {
            this.value = value;
            this.error = error;
        }

        public static implicit operator Result<TValue, TError>(TValue value) => new(value, null);

        public static implicit operator Result<TValue, TError>(TError error) => new(default, error);

        public bool TryGetValue([NotNullWhen(true)] out TValue? value, [NotNullWhen(false)] out TError? error)
        {
            value = this.value;
            error = this.error;
            return error == null;
        }
    }

    public interface Command<TResult>;

    public interface Query<TResult>;

    public interface CommandHandler<TCommand, TResult>
    {
        Task<TResult> Handle(TCommand request, EventPublisher eventPublisher, CancellationToken cancellationToken);
    }

    public interface QueryHandler<TQuery, TResult>
    {
        Task<TResult> Handle(TQuery request, CancellationToken cancellationToken);
    }

    public sealed class EventPublisher(ICollection<DomainEvent> events)
    {
        public void Publish(DomainEvent domainEvent) => events.Add(domainEvent);
    }

    /// <summary>
    /// Runs the handler registered in the container for the message's own type. The events the
    /// command handlers publish are kept in PublishedEvents for the host to read.
    /// </summary>
    public sealed class Bus(IServiceProvider services)
    {
        private readonly List<DomainEvent> publishedEvents = [];

        public IReadOnlyList<DomainEvent> PublishedEvents => publishedEvents;

        public Task<T> Send<T>(Command<T> command, CancellationToken cancellationToken = default) =>
            Run<T>(typeof(CommandHandler<,>), command, new EventPublisher(publishedEvents), cancellationToken);

        public Task<T> Send<T>(Query<T> query, CancellationToken cancellationToken = default) =>
            Run<T>(typeof(QueryHandler<,>), query, cancellationToken);

        private Task<T> Run<T>(Type handlerType, object message, params object[] arguments)
        {
            var type = handlerType.MakeGenericType(message.GetType(), typeof(T));
            return (Task<T>)type.GetMethod("Handle")!.Invoke(services.GetRequiredService(type), [message, .. arguments])!;
        }
    }
}

namespace Solribex.Infraestrutura.Dependency
{
    public sealed record ContainerRegistration(Type ServiceType, Type ImplementationType, ServiceLifetime Lifetime);

    public static class ContainerRegistrationExtensions
    {
        /// <summary>Also registers each class under every interface it implements.</summary>
        public static IEnumerable<ContainerRegistration> WithAbstractions(this IEnumerable<ContainerRegistration> registrations) =>
            registrations.SelectMany(registration => registration.ImplementationType.GetInterfaces()
                .Select(abstraction => registration with { ServiceType = abstraction })
                .Prepend(registration));
    }
}

namespace Solribex.Framework.Infraestrutura.DependencyInversion
{
    public abstract class ImmutableContainerBuilder(IEnumerable<ContainerRegistration> registrations)
    {
        private readonly ContainerRegistration[] fixedRegistrations = registrations.ToArray();

        protected static ContainerRegistration CreateTransient<T>() => new(typeof(T), typeof(T), ServiceLifetime.Transient);

        /// <summary>One instance per container; an open generic type gives one per closed type.</summary>
        protected static ContainerRegistration CreateSingleton(Type type) => new(type, type, ServiceLifetime.Singleton);

        /// <summary>Builds one container, with its Bus, from the registrations of every builder.</summary>
        public static IServiceProvider Build(params ImmutableContainerBuilder[] builders)
        {
            var services = new ServiceCollection();
            foreach (var registration in builders.SelectMany(builder => builder.fixedRegistrations))
                services.Add(new ServiceDescriptor(registration.ServiceType, registration.ImplementationType, registration.Lifetime));
            services.AddSingleton<Bus>();
            return services.BuildServiceProvider();
        }
    }
}
