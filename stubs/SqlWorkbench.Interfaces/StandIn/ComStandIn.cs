// Stand-in for COM objects of the SSMS / Visual Studio shell (IVsTextLines, IVsTextView, IVsWindowFrame,
// IVsUIShell, ...): each is a small class holding only the members the code calls, handed out behind a
// RealProxy that implements the COM interfaces and forwards each call by member name and arity.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace SqlWorkbench.StandIn
{
    /// <summary>A shell object; <see cref="Proxy"/> is what the code sees, castable to each of the interfaces.</summary>
    internal abstract class ComStandIn
    {
        private readonly Type[] interfaces;
        private object proxy;

        protected ComStandIn(params Type[] interfaces)
        {
            this.interfaces = interfaces;
        }

        internal object Proxy
        {
            get { return proxy ?? (proxy = new Forwarder(this).GetTransparentProxy()); }
        }

        private static object Wrap(object value)
        {
            ComStandIn standIn = value as ComStandIn;
            return standIn != null ? standIn.Proxy : value;
        }

        private sealed class Forwarder : RealProxy, IRemotingTypeInfo
        {
            private readonly ComStandIn target;

            internal Forwarder(ComStandIn target)
                : base(target.interfaces[0])
            {
                this.target = target;
            }

            public string TypeName
            {
                get { return target.interfaces[0].FullName; }
                set { }
            }

            public bool CanCastTo(Type fromType, object o)
            {
                return target.interfaces.Any(fromType.IsAssignableFrom);
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                MethodInfo method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == call.MethodName && m.GetParameters().Length == call.ArgCount);
                if (method == null)
                {
                    return new ReturnMessage(new NotImplementedException(string.Format("The SSMS stand-in has no {0}.{1}.",
                        call.MethodBase.DeclaringType.FullName, call.MethodName)), call);
                }
                try
                {
                    object result = method.Invoke(target, args);
                    if (((MethodInfo)call.MethodBase).ReturnType == typeof(void))
                    {
                        result = null;
                    }
                    return new ReturnMessage(Wrap(result), args.Select(Wrap).ToArray(), args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    return new ReturnMessage(ex.InnerException, call);
                }
            }
        }
    }
}
