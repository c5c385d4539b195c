// Stand-in for Caliburn.Micro: written from its callers; only the members the studio uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>Marker of the message handlers.</summary>
    public interface IHandle
    {
    }

    /// <summary>Handles messages of type TMessage.</summary>
    public interface IHandle<in TMessage> : IHandle
    {
        /// <summary>Handles the message.</summary>
        void Handle(TMessage message);
    }

    /// <summary>Handles messages of type TMessage with a task.</summary>
    public interface IHandleWithTask<in TMessage> : IHandle
    {
        /// <summary>Handles the message.</summary>
        Task Handle(TMessage message);
    }

    /// <summary>Delivers published messages to the subscribers that handle their type.</summary>
    public interface IEventAggregator
    {
        /// <summary>Subscribes the instance to every message type it handles.</summary>
        void Subscribe(object subscriber);

        /// <summary>Removes the instance's subscription.</summary>
        void Unsubscribe(object subscriber);

        /// <summary>Delivers the message to its handlers through <paramref name="marshal"/>.</summary>
        void Publish(object message, Action<System.Action> marshal);
    }

    /// <summary>Event aggregator holding its subscribers by weak reference.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<Handler> _handlers = new List<Handler>();

        /// <summary>Subscribes the instance to every message type it handles (once).</summary>
        public virtual void Subscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }
            lock (_handlers)
            {
                if (!_handlers.Any(x => x.Matches(subscriber)))
                {
                    _handlers.Add(new Handler(subscriber));
                }
            }
        }

        /// <summary>Removes the instance's subscription.</summary>
        public virtual void Unsubscribe(object subscriber)
        {
            lock (_handlers)
            {
                _handlers.RemoveAll(x => x.Matches(subscriber));
            }
        }

        /// <summary>
        /// Delivers the message to its handlers through <paramref name="marshal"/>; handlers whose
        /// subscriber was collected are dropped.
        /// </summary>
        public virtual void Publish(object message, Action<System.Action> marshal)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            Handler[] toNotify;
            lock (_handlers)
            {
                toNotify = _handlers.ToArray();
            }
            marshal(() =>
            {
                var dead = toNotify.Where(x => !x.Handle(message)).ToList();
                lock (_handlers)
                {
                    dead.ForEach(x => _handlers.Remove(x));
                }
            });
        }

        private class Handler
        {
            private readonly WeakReference _reference;
            private readonly List<KeyValuePair<Type, MethodInfo>> _supported = new List<KeyValuePair<Type, MethodInfo>>();

            public Handler(object handler)
            {
                _reference = new WeakReference(handler);
                foreach (var contract in handler.GetType().GetInterfaces().Where(x => x.IsGenericType
                    && (x.GetGenericTypeDefinition() == typeof(IHandle<>) || x.GetGenericTypeDefinition() == typeof(IHandleWithTask<>))))
                {
                    var messageType = contract.GetGenericArguments()[0];
                    _supported.Add(new KeyValuePair<Type, MethodInfo>(messageType, contract.GetMethod("Handle", new[] { messageType })));
                }
            }

            public bool Matches(object instance)
            {
                return _reference.Target == instance;
            }

            public bool Handle(object message)
            {
                var target = _reference.Target;
                if (target == null)
                {
                    return false;
                }
                foreach (var pair in _supported.Where(x => x.Key.IsInstanceOfType(message)))
                {
                    try
                    {
                        pair.Value.Invoke(target, new[] { message });
                    }
                    catch (TargetInvocationException ex)
                    {
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }
                return true;
            }
        }
    }

    /// <summary>Publishing on a chosen thread.</summary>
    public static class EventAggregatorExtensions
    {
        /// <summary>Publishes on the UI thread and waits for the handlers.</summary>
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }

        /// <summary>Publishes on the UI thread without waiting.</summary>
        public static void BeginPublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.BeginOnUIThread);
        }
    }
}
