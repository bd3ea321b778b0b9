// Stand-in for the SimpleMessenger package's Dispatcher (Nenuacho.SimpleMessenger.Scripts): a typed publish/subscribe hub.
using System;
using System.Collections.Generic;

namespace Nenuacho.SimpleMessenger.Scripts
{
    public class Dispatcher
    {
        public static Dispatcher Default { get; } = new Dispatcher();

        private readonly Dictionary<Type, List<Delegate>> _handlers = new();

        public void Sub<T>(Action<T> handler)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list))
                _handlers[typeof(T)] = list = new List<Delegate>();
            list.Add(handler);
        }

        public void Unsub<T>(Action<T> handler)
        {
            if (_handlers.TryGetValue(typeof(T), out var list))
                list.Remove(handler);
        }

        /// <summary>Calls the handlers subscribed when Pub starts, in order; one subscribed meanwhile waits for the next Pub.</summary>
        public void Pub<T>(T message)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list))
                return;
            foreach (var handler in list.ToArray())
                ((Action<T>)handler)(message);
        }
    }
}
