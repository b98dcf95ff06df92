/*
 * One mediator per message type. Colleagues register a callback for a message and are called
 * with the argument given to NotifyColleagues. Unless a strong reference is asked for, the
 * callback's target is held weakly, so a registration does not keep a closed view model alive;
 * dead registrations are dropped when the message is next sent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Services
{
    public class Mediator<T>
    {
        public static readonly Mediator<T> Instance = new Mediator<T>();

        private readonly Dictionary<T, List<Registration>> registrations = new Dictionary<T, List<Registration>>();

        private Mediator()
        {
        }

        public void Register(T message, Action<object> callback, bool strongReference)
        {
            lock (registrations)
            {
                List<Registration> list;
                if (!registrations.TryGetValue(message, out list))
                {
                    registrations[message] = list = new List<Registration>();
                }
                list.Add(new Registration(callback, strongReference));
            }
        }

        public void NotifyColleagues(T message, object argument)
        {
            List<Action<object>> callbacks = new List<Action<object>>();
            lock (registrations)
            {
                List<Registration> list;
                if (!registrations.TryGetValue(message, out list))
                {
                    return;
                }
                list.RemoveAll(registration => !registration.TryGetCallback(callbacks));
            }
            callbacks.ForEach(callback => callback(argument));
        }

        private class Registration
        {
            private readonly Action<object> strongCallback;
            private readonly WeakReference target;
            private readonly MethodInfo method;

            public Registration(Action<object> callback, bool strongReference)
            {
                if (strongReference || callback.Target == null)
                {
                    strongCallback = callback;
                }
                else
                {
                    target = new WeakReference(callback.Target);
                    method = callback.Method;
                }
            }

            public bool TryGetCallback(List<Action<object>> callbacks)
            {
                if (strongCallback != null)
                {
                    callbacks.Add(strongCallback);
                    return true;
                }
                object alive = target.Target;
                if (alive == null)
                {
                    return false;
                }
                callbacks.Add((Action<object>)Delegate.CreateDelegate(typeof(Action<object>), alive, method));
                return true;
            }
        }
    }
}
