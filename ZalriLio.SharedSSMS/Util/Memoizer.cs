/*
 * Caches a function's results per argument, or per argument pair, so each distinct input is
 * computed once. Both Get methods hold one lock across the lookup and the computation, so
 * concurrent callers queue behind it and the inner function runs while it is held. Entries are
 * never removed.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace ZalriLio.SharedSSMS.Util
{
    public class Memoizer<TArg, TRet>
    {
        public Memoizer(Func<TArg, TRet> innerFunction)
        {
            if (innerFunction == null) throw new ArgumentNullException("innerFunction");
            m_InnerFunction = innerFunction;
        }

        public TRet Get(TArg arg)
        {
            lock (m_Lock)
            { 
                TRet ret;
                // For a reference type, a null argument makes the Dictionary lookup throw
                // ArgumentNullException.
                if (!m_Memoed.TryGetValue(arg, out ret))
                {
                    // If the inner function throws, nothing is stored and the next call with that
                    // argument tries again.
                    ret = m_InnerFunction(arg);
                    m_Memoed.Add(arg, ret);
                }
                return ret;
            }
        }

        [NotNull]
        private readonly Func<TArg, TRet> m_InnerFunction;
        [NotNull]
        private readonly IDictionary<TArg, TRet> m_Memoed = new Dictionary<TArg, TRet>();
        [NotNull]
        private readonly object m_Lock = new object();
    }

    public class Memoizer<TArg1, TArg2, TRet>
    {
        public Memoizer(Func<TArg1, TArg2, TRet> innerFunction)
        {
            if (innerFunction == null) throw new ArgumentNullException("innerFunction");
            m_InnerFunction = innerFunction;
        }

        public TRet Get(TArg1 arg1, TArg2 arg2)
        {
            lock (m_Lock)
            {
                // Both arguments are combined into one key, so a cached hit depends on how Pair
                // compares for equality.
                var key = new Shared.Utils.Collections.Pair<TArg1, TArg2>(arg1, arg2);

                TRet ret;
                if (!m_Memoed.TryGetValue(key, out ret))
                {
                    ret = m_InnerFunction(arg1, arg2);
                    m_Memoed.Add(key, ret);
                }
                return ret;
            }
        }

        [NotNull]
        private readonly Func<TArg1, TArg2, TRet> m_InnerFunction;
        [NotNull]
        private readonly IDictionary<Shared.Utils.Collections.Pair<TArg1, TArg2>, TRet> m_Memoed
            = new Dictionary<Shared.Utils.Collections.Pair<TArg1, TArg2>, TRet>();
        [NotNull]
        private readonly object m_Lock = new object();
    }
}
