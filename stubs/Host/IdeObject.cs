// Part of the stand-in for Visual Studio 2008 (the host program): one IDE object behind any of
// the real interop interfaces (EnvDTE, IVsSolution, IVsHierarchy). Each member it answers is set
// by the host; events keep their handlers so that the host can raise them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VisualStudioHost
{
    public class IdeObject : DispatchProxy
    {
        private readonly Dictionary<string, Func<object[], object>> _members = new Dictionary<string, Func<object[], object>>();
        private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();

        public static T Create<T>() where T : class
        {
            return DispatchProxy.Create<T, IdeObject>();
        }

        public static IdeObject Of(object proxy)
        {
            return (IdeObject)proxy;
        }

        /// <summary>Answers the property getter or method of this name; a method writes its out values into the arguments.</summary>
        public IdeObject Answer(string name, Func<object[], object> member)
        {
            _members[name] = member;
            return this;
        }

        public IdeObject Set(string property, object value)
        {
            return Answer(property, args => value);
        }

        public void Raise(string eventName, params object[] args)
        {
            Delegate handler;
            if (_handlers.TryGetValue(eventName, out handler) && handler != null)
                handler.DynamicInvoke(args);
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            string name = method.Name;
            if (name.StartsWith("add_", StringComparison.Ordinal) || name.StartsWith("remove_", StringComparison.Ordinal))
            {
                string eventName = name.Substring(name.IndexOf('_') + 1);
                Delegate handler;
                _handlers.TryGetValue(eventName, out handler);
                _handlers[eventName] = name[0] == 'a' ? Delegate.Combine(handler, (Delegate)args[0]) : Delegate.Remove(handler, (Delegate)args[0]);
                return null;
            }

            Func<object[], object> member;
            if (_members.TryGetValue(name.StartsWith("get_", StringComparison.Ordinal) ? name.Substring(4) : name, out member))
                return member(args);
            throw new NotImplementedException(method.DeclaringType.Name + "." + name);
        }
    }
}
