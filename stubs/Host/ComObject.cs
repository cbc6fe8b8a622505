// Stand-in for the COM objects of SSMS / Visual Studio (the host): each host object is a small class
// holding only the members the add-ins call, handed out behind a RealProxy that implements the host's
// interfaces (EnvDTE, EnvDTE80, CommandBars) and forwards each call by member name to that class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace HostStandIn
{
    /// <summary>
    /// A host object. <see cref="Proxy"/> is the one object the add-ins see, so that they can compare
    /// host objects by reference; it casts to every interface in <see cref="Interfaces"/>.
    /// </summary>
    public abstract class ComObject
    {
        private object proxy;

        protected ComObject(params Type[] interfaces)
        {
            Interfaces = interfaces;
        }

        internal Type[] Interfaces { get; private set; }

        /// <summary>The object handed to the add-ins.</summary>
        public object Proxy
        {
            get { return proxy ?? (proxy = new ComProxy(this).GetTransparentProxy()); }
        }

        /// <summary>The host object behind a proxy the add-ins handed back, or the object itself.</summary>
        internal static object Unwrap(object value)
        {
            if (value != null && RemotingServices.IsTransparentProxy(value))
            {
                ComProxy comProxy = RemotingServices.GetRealProxy(value) as ComProxy;
                if (comProxy != null)
                {
                    return comProxy.Target;
                }
            }
            return value;
        }

        /// <summary>The proxy of a host object, or the value itself.</summary>
        internal static object Wrap(object value)
        {
            ComObject comObject = value as ComObject;
            return comObject != null ? comObject.Proxy : value;
        }
    }

    /// <summary>Forwards each interface call to the target's public member of the same name and arity.</summary>
    internal sealed class ComProxy : RealProxy, IRemotingTypeInfo
    {
        private static readonly Dictionary<string, MethodInfo> Methods = new Dictionary<string, MethodInfo>();

        internal readonly ComObject Target;

        internal ComProxy(ComObject target)
            : base(target.Interfaces[0])
        {
            Target = target;
        }

        public string TypeName
        {
            get { return Target.Interfaces[0].FullName; }
            set { }
        }

        public bool CanCastTo(Type fromType, object o)
        {
            return Target.Interfaces.Any(fromType.IsAssignableFrom);
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            // Type.Missing (an argument left out, as COM callers pass it) reaches the host object as null.
            object[] args = call.Args.Select(a => a == Type.Missing ? null : ComObject.Unwrap(a)).ToArray();
            try
            {
                MethodInfo method = Find(call);
                object result = method.Invoke(Target, args);
                return new ReturnMessage(ComObject.Wrap(result), args.Select(ComObject.Wrap).ToArray(), args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }

        private MethodInfo Find(IMethodCallMessage call)
        {
            Type type = Target.GetType();
            string key = type.FullName + "." + call.MethodName + "/" + call.ArgCount;
            MethodInfo method;
            lock (Methods)
            {
                if (!Methods.TryGetValue(key, out method))
                {
                    method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(m => m.Name == call.MethodName && m.GetParameters().Length == call.ArgCount);
                    Methods[key] = method;
                }
            }
            if (method == null)
            {
                throw new NotImplementedException(string.Format("The host stand-in has no {0}.{1}.",
                    call.MethodBase.DeclaringType.FullName, call.MethodName));
            }
            return method;
        }
    }
}
