using System;
using System.Collections.Generic;

namespace RevitAccelerator.UiInterop.Eventing
{
    /// <summary>
    /// An event passed between the service's UI and its core.
    /// </summary>
    public abstract class PacEvent
    {
    }

    /// <summary>
    /// Handles the events of one type.
    /// </summary>
    public interface IPacEventHandler
    {
        Type PacEventType { get; }

        void HandlePacEvent(PacEvent evnt);
    }

    /// <summary>
    /// One direction of the link between the UI and the core: events sent through it reach the
    /// handlers registered for their type.
    /// </summary>
    public interface IPacEventManager
    {
        void Register(IPacEventHandler handler);

        void Send(PacEvent evnt);
    }

    public class PacEventManager : IPacEventManager
    {
        private readonly Dictionary<Type, List<IPacEventHandler>> _handlers = new Dictionary<Type, List<IPacEventHandler>>();

        public void Register(IPacEventHandler handler)
        {
            lock (_handlers)
            {
                if (!_handlers.TryGetValue(handler.PacEventType, out var handlers))
                {
                    _handlers[handler.PacEventType] = handlers = new List<IPacEventHandler>();
                }
                handlers.Add(handler);
            }
        }

        public void Send(PacEvent evnt)
        {
            IPacEventHandler[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.TryGetValue(evnt.GetType(), out var registered) ? registered.ToArray() : new IPacEventHandler[0];
            }
            foreach (var handler in handlers)
            {
                handler.HandlePacEvent(evnt);
            }
        }
    }
}
