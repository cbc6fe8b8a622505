/*
 * Produces script text for an SMO object by calling SMO members by name through reflection. Script
 * first gets alter-style scripting preferences from the object and sets their ForDirectExecution
 * and EnforceScriptingPreferences flags. Tables then get a CREATE script from ScriptTableAsCreate.
 * Every other object is touched and then scripted through its internal alter routine. If the
 * needed method is not found on the runtime type, an empty collection comes back.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using Microsoft.SqlServer.Management.Smo;
using ZalriLio.SharedSSMS.Util;

namespace ZalriLio.SharedSSMS.VersionSpecific.Smo
{
    class SmoScripter2012AndLater : ISmoScripter
    {
        public StringCollection Script(SqlSmoObject toScript)
        {
            // These preferences are passed later to either ScriptCreate or ScriptAlterInternal, so
            // both routines see the flag changes made below.
            var scriptingPrefs = ReflectionUtils.CallMethod<object, object>(toScript, "GetScriptingPreferencesForAlter");
            ReflectionUtils.SetPropertyValue<object, bool>(scriptingPrefs, "ForDirectExecution", false);

            object oldOptions;
            // OldOptions is read from the preferences object so that EnforceScriptingPreferences
            // can be set on it in the next step.
            ReflectionUtils.TryGetPropertyValue<object, object>(scriptingPrefs, "OldOptions", out oldOptions);
            ReflectionUtils.SetPropertyValue<object, bool>(oldOptions, "EnforceScriptingPreferences", true);

            var script = new StringCollection();
            // Tables leave here with a CREATE script built from the same preferences, and skip the
            // Touch and alter steps below.
            if (toScript as Table != null)
                return ScriptTableAsCreate((Table)toScript, scriptingPrefs);

            // Touch the object to calculate dependencies that affect its definition
            var methodsInfo = toScript.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
            // Every non-public instance method named Touch is invoked with no arguments, and all
            // of them run before the alter routine.
            foreach (var methodInfo in methodsInfo)
            {
                if (methodInfo.Name.Equals("Touch"))
                {
                    methodInfo.Invoke(toScript, new object[] {});
                }
            }

            // Only the first ScriptAlterInternal found is invoked. It fills the collection in
            // place with the preferences, and the result is returned right after.
            foreach (var methodInfo in methodsInfo)
            {
                if (methodInfo.Name.Equals("ScriptAlterInternal"))
                {
                    methodInfo.Invoke(toScript, new object[] {script, scriptingPrefs});
                    return script;
                }
            }
            // Reached when the runtime type has no ScriptAlterInternal, so the caller gets an
            // empty collection.
            return script;
        }

        /// <summary>
        /// Invokes the first non-public instance ScriptCreate on the table's runtime type, which
        /// fills a fresh collection in place. The collection is empty if that method is absent.
        /// </summary>
        private StringCollection ScriptTableAsCreate(Table toScript, object scriptingPrefs)
        {
            var script = new StringCollection();
            var methodsInfo = toScript.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var methodInfo in methodsInfo)
            {
                if (methodInfo.Name.Equals("ScriptCreate"))
                {
                    methodInfo.Invoke(toScript, new object[] { script, scriptingPrefs });
                    return script;
                }
            }
            return script;
        }
    }
}
