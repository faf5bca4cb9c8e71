// Stand-in for the maker's framework assembly (SELBENOR.Foundation.Tools): the event that services use to
// ask their host for an action (e.g. "close"), and its generic event arguments. Written from the callers.
using System;

namespace SELBENOR.Foundation.Tools
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value) { Value = value; }

        public T Value { get; }
    }

    public static class ExecuteActionNotifier
    {
        public static event EventHandler<EventArgs<string>> ExecuteAction;

        /// <summary>Raises <see cref="ExecuteAction"/> with the action; false when nobody listens.</summary>
        public static bool Notify(object sender, string action)
        {
            var handler = ExecuteAction;
            if (handler == null) return false;
            handler(sender, new EventArgs<string>(action));
            return true;
        }
    }
}
