using System;
using System.Reflection;
using ZalriLio.Shared.Utils;
using ZalriLio.Shared.Utils.Collections;
using Diag = System.Diagnostics;

namespace ZalriLio.SharedSSMS.Util
{
    /// <summary>
    /// Reflection helpers that reach non-public and static members of host objects. Every lookup
    /// throws a Missing*Exception when the named member is absent, so a renamed host member fails
    /// loudly at the call rather than returning a default.
    /// </summary>
    public static class ReflectionUtils
    {
        /// <summary>
        /// Covers instance and static, public and non-public members, so one lookup serves both the
        /// instance and the static helpers.
        /// </summary>
        private const BindingFlags c_BindingFlags = BindingFlags.Instance | BindingFlags.Static | 
                                                    BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Caches type lookups by (assembly name, type name). A failed lookup throws and is not
        /// cached, so a later call can succeed once the assembly has loaded.
        /// </summary>
        private static readonly Memoizer<Pair<string, string>, Type> s_TypeMemoizer = 
            new Memoizer<Pair<string, string>, Type>(GetTypeInternal);

        /// <summary>
        /// Matches on the simple assembly name only, so the first loaded assembly with that name
        /// wins whatever its version. GetType is called with throwOnError set, so a missing type
        /// throws instead of returning null.
        /// </summary>
        private static Type GetTypeInternal(Pair<string, string> assemblyNameTypeName)
        {
            string assemblyName = assemblyNameTypeName.Left;
            string typeName = assemblyNameTypeName.Right;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                if (assembly.GetName().Name == assemblyName) {
                    return assembly.GetType(typeName, true);
                }
            }
            // Thrown when no assembly of that name is loaded yet. Nothing here loads it.
            throw new InvalidOperationException(
                string.Format("Assembly {0} not loaded in this app domain", assemblyName)
                );
        }

        /// <summary>
        /// Both strings form the cache key, so the same type asked for under a different assembly
        /// name is looked up again.
        /// </summary>
        public static Type GetType(string assemblyName, string typeName)
        {
            return s_TypeMemoizer.Get(new Pair<string, string>(assemblyName, typeName));
        }

        /// <summary>
        /// Gets the constructor info.
        /// </summary>
        private static ConstructorInfo GetConstructorInfo(Type type, params Type[] args)
        {
            // Static constructors are left out on purpose, because only instance constructors can
            // produce an instance.
            ConstructorInfo constructorInfo = type.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, 
                null, args, null
                );

            if (constructorInfo != null) {
                return constructorInfo;
            }
            // The message lists the parameter types, for example ".ctor(System.String,
            // System.Int32)", so a signature mismatch can be read straight from the exception.
            throw new MissingMemberException(type.FullName,
                string.Format(".ctor({0})", string.Join(", ", 
                    Array.ConvertAll<Type, string>(args, t => t.FullName))
                    ));
        }

        #region Factory

        /// <summary>
        /// Create a new instance from a type using the constructor with the given argument types.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance expected.</typeparam>
        /// <param name="type">Instance type.</param>
        /// <param name="constructorArgTypes">Types of the arguments to the constructor.</param>
        /// <param name="constructorArgs">Arguments to the constructor.</param>
        /// <returns>An instance</returns>
        public static TInstance Create<TInstance>(Type type, Type[] constructorArgTypes, params object[] constructorArgs)
        {
            // The constructor is chosen by constructorArgTypes and not by the runtime types of
            // constructorArgs, so the two arrays must agree in length and order.
            ConstructorInfo constructorInfo = GetConstructorInfo(type, constructorArgTypes);

            return (TInstance)constructorInfo.Invoke(constructorArgs);
        }


        /// <summary>
        /// Create a new instance from a type with the default constructor.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance expected.</typeparam>
        /// <param name="type">Instance type.</param>
        /// <returns>An instance</returns>
        public static TInstance Create<TInstance>(Type type)
        {
            ConstructorInfo constructorInfo = GetConstructorInfo(type);

            return (TInstance)constructorInfo.Invoke(new object[0]);
        }

        /// <summary>
        /// Create a new instance from a type with a single parameter to the constructor.
        /// </summary>
        /// <typeparam name="TArg">The type of the constructor parameter.</typeparam>
        /// <typeparam name="TInstance">The type of the instance expected.</typeparam>
        /// <param name="type">Instance type.</param>
        /// <param name="arg">The constructor argument.</param>
        /// <returns>An instance</returns>
        public static TInstance Create<TArg, TInstance>(Type type, TArg arg)
        {
            // The constructor is matched on the static type TArg, not on the runtime type of arg.
            // Passing a derived instance still selects the base-typed constructor.
            ConstructorInfo constructorInfo = GetConstructorInfo(type, typeof(TArg));

            return (TInstance)constructorInfo.Invoke(new object[] { arg });
        }

        /// <summary>
        /// Create a new instance from a type with two parameters to the constructor.
        /// </summary>
        /// <typeparam name="TArg1">The type of the first constructor parameter.</typeparam>
        /// <typeparam name="TArg2">The type of the second constructor parameter.</typeparam>
        /// <typeparam name="TInstance">The type of the instance expected.</typeparam>
        /// <param name="type">Instance type.</param>
        /// <param name="arg1">The first constructor argument.</param>
        /// <param name="arg2">The second constructor argument.</param>
        /// <returns>An instance</returns>
        public static TInstance Create<TArg1, TArg2, TInstance>(Type type, TArg1 arg1, TArg2 arg2)
        {
            ConstructorInfo constructorInfo = GetConstructorInfo(type, typeof(TArg1), typeof(TArg2));

            return (TInstance)constructorInfo.Invoke(new object[] { arg1, arg2 });
        }

        /// <summary>
        /// Create a new instance from a type with three parameters to the constructor.
        /// </summary>
        /// <typeparam name="TArg1">The type of the first constructor parameter.</typeparam>
        /// <typeparam name="TArg2">The type of the second constructor parameter.</typeparam>
        /// <typeparam name="TArg3">The type of the third constructor parameter.</typeparam>
        /// <typeparam name="TInstance">The type of the instance expected.</typeparam>
        /// <param name="type">Instance type.</param>
        /// <param name="arg1">The first constructor argument.</param>
        /// <param name="arg2">The second constructor argument.</param>
        /// <param name="arg3">The third constructor argument.</param>
        /// <returns>An instance</returns>
        public static TInstance Create<TArg1, TArg2, TArg3, TInstance>(Type type, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            ConstructorInfo constructorInfo = GetConstructorInfo(type, typeof(TArg1), typeof(TArg2), typeof(TArg3));

            return (TInstance)constructorInfo.Invoke(new object[] { arg1, arg2, arg3 });
        }

        #endregion

        #region Fields

        /// <summary>
        /// Gets the field info.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        private static FieldInfo GetFieldInfo(Type type, string field)
        {
            // Walks up the base types because GetField does not return private fields declared on
            // a base class.
            for (Type t = type; t != null; t = t.BaseType) {
                FieldInfo fieldInfo = t.GetField(field, c_BindingFlags);
                if (fieldInfo != null) {
                    return fieldInfo;
                }
            }
            throw new MissingFieldException(type.FullName, field);
        }

        /// <summary>
        /// Gets the field info.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        private static FieldInfo GetFieldInfo<TInstance>(TInstance instance, string field)
        {
            // Uses the runtime type, not TInstance, so fields of a derived class are found. A null
            // instance throws NullReferenceException here.
            Type type = instance.GetType();

            return GetFieldInfo(type, field);
        }

        /// <summary>
        /// Get a protected or private field value from an object.
        /// </summary>
        /// <typeparam name="TInstance">The type of the object.</typeparam>
        /// <typeparam name="TValue">The type of the field.</typeparam>
        /// <param name="instance">The instance of the object.</param>
        /// <param name="field">The name of the field.</param>
        /// <returns>The current value of field.</returns>
        public static TValue GetFieldValue<TInstance, TValue>(this TInstance instance, string field)
        {
            FieldInfo fieldInfo = GetFieldInfo(instance, field);

            // An unboxing cast: TValue must match a value-typed field exactly. For example, an int
            // field read as long throws InvalidCastException.
            return (TValue)fieldInfo.GetValue(instance);
        }

        /// <summary>
        /// Get a protected or private static field value.
        /// </summary>
        /// <typeparam name="TValue">The type value of the field.</typeparam>
        /// <param name="type">The type with the static field.</param>
        /// <param name="field">The name of the field.</param>
        /// <returns>The current value of field.</returns>
        public static TValue GetStaticFieldValue<TValue>(Type type, string field)
        {
            FieldInfo fieldInfo = GetFieldInfo(type, field);

            return (TValue)fieldInfo.GetValue(null);
        }

        /// <summary>
        /// Update protected or private field value.
        /// </summary>
        /// <typeparam name="TInstance">The type of the object.</typeparam>
        /// <typeparam name="TValue">The type of the field.</typeparam>
        /// <param name="instance">The instance of the object.</param>
        /// <param name="field">The name of the field.</param>
        /// <param name="updater">Function to update the field value.</param>
        public static void UpdateFieldValue<TInstance, TValue>(TInstance instance, string field, Func<TValue, TValue> updater)
        {
            FieldInfo fieldInfo = GetFieldInfo(instance, field);

            // Read, transform and write are three separate steps with no lock. A concurrent writer
            // between GetValue and SetValue is overwritten.
            TValue oldValue = (TValue)fieldInfo.GetValue(instance);
            TValue value = updater(oldValue);
            fieldInfo.SetValue(instance, value);
        }

        /// <summary>
        /// Update protected or private static field value.
        /// </summary>
        /// <typeparam name="TValue">The type of the field.</typeparam>
        /// <param name="type">The type with the field.</param>
        /// <param name="field">The name of the field.</param>
        /// <param name="updater">Function to update the field value.</param>
        public static void UpdateStaticFieldValue<TValue>(Type type, string field, Func<TValue, TValue> updater)
        {
            FieldInfo fieldInfo = GetFieldInfo(type, field);

            TValue oldValue = (TValue)fieldInfo.GetValue(null);
            TValue value = updater(oldValue);
            fieldInfo.SetValue(null, value);
        }

        /// <summary>
        /// Set a protected or field value from an object.
        /// </summary>
        /// <typeparam name="TInstance">The type of the object.</typeparam>
        /// <typeparam name="TValue">The type of the field.</typeparam>
        /// <param name="instance">The instance of the object.</param>
        /// <param name="field">The name of the field.</param>
        /// <param name="newValue">The new value of the field.</param>
        public static void SetFieldValue<TInstance, TValue>(TInstance instance, string field, TValue newValue)
        {
            FieldInfo fieldInfo = GetFieldInfo(instance, field);
            fieldInfo.SetValue(instance, newValue);
        }

        /// <summary>
        /// Set a protected or static field value from an object.
        /// </summary>
        /// <typeparam name="TValue">The type of the field.</typeparam>
        /// <param name="type">The type with the static field.</param>
        /// <param name="field">The name of the field.</param>
        /// <param name="newValue">The new value of the field.</param>
        public static void SetStaticFieldValue<TValue>(Type type, string field, TValue newValue)
        {
            FieldInfo fieldInfo = GetFieldInfo(type, field);
            fieldInfo.SetValue(null, newValue);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the property info.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="property">The property.</param>
        /// <returns></returns>
        private static bool TryGetPropertyInfo(Type type, string property, out PropertyInfo propertyInfo)
        {
            propertyInfo = null;
            for (Type t = type; t != null; t = t.BaseType) {
                // Stops at the first type in the hierarchy that declares the name. If a type
                // declares more than one property with that name, GetProperty throws
                // AmbiguousMatchException.
                PropertyInfo propInfo = t.GetProperty(property, c_BindingFlags);
                if (propInfo != null) {
                    propertyInfo = propInfo;
                    return true;
                }
            }
            return false;
        }
        private static PropertyInfo GetPropertyInfo(Type type, string property)
        {
            PropertyInfo propertyInfo;
            if (!TryGetPropertyInfo(type, property, out propertyInfo)) {
                throw new MissingMemberException(type.FullName, property);
            }
            return propertyInfo;
        }

        /// <summary>
        /// Gets the property info.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="property">The property.</param>
        /// <returns></returns>
        private static PropertyInfo GetPropertyInfo<TInstance>(TInstance instance, string property)
        {
            // Uses the runtime type, so properties that only a derived class declares are visible.
            Type type = instance.GetType();
            return GetPropertyInfo(type, property);
        }

        /// <summary>
        /// Get a protected or private instance property value from an object.
        /// </summary>
        /// <typeparam name="TInstance">The type of the object.</typeparam>
        /// <typeparam name="TValue">The type of the return property value.</typeparam>
        /// <param name="instance">The instance of the object.</param>
        /// <param name="property">The name of the property.</param>
        /// <returns>property value.</returns>
        public static TValue GetPropertyValue<TInstance, TValue>(this TInstance instance, string property)
        {
            PropertyInfo propertyInfo = GetPropertyInfo(instance, property);
            // The empty index array means only non-indexed properties can be read this way.
            return (TValue)propertyInfo.GetValue(instance, new object[0]);
        }

        /// <summary>
        /// Gets the value of the specified property as long as the property exists.
        /// </summary>
        /// <typeparam name="TInstance">The type of the object.</typeparam>
        /// <typeparam name="TValue">The type of the return property value.</typeparam>
        /// <param name="instance">The instance of the object.</param>
        /// <param name="property">The name of the property.</param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool TryGetPropertyValue<TInstance, TValue>(TInstance instance, string property, out TValue value)
        {
            // On a false return the out value is default(TValue). A property that exists but has
            // an incompatible type still throws on the cast.
            value = default(TValue);
            PropertyInfo propertyInfo;
            // The instance is dereferenced before the lookup, so a null instance throws and does
            // not return false.
            if (!TryGetPropertyInfo(instance.GetType(), property, out propertyInfo))
            {
                return false;
            }
            value = (TValue)propertyInfo.GetValue(instance, new object[0]);
            return true;
        }

        /// <summary>
        /// Get a protected or private static property value from an object.
        /// </summary>
        /// <typeparam name="TValue">The type of the property value.</typeparam>
        /// <param name="type">The type with the static property.</param>
        /// <param name="property">The name of the property.</param>
        /// <returns>The current value of property.</returns>
        public static TValue GetStaticPropertyValue<TValue>(Type type, string property)
        {
            PropertyInfo propertyInfo = GetPropertyInfo(type, property);
            return (TValue)propertyInfo.GetValue(null, new object[0]);
        }

        /// <summary>
        /// Sets a protected or private instance property value on an object.
        /// </summary>
        /// <typeparam name="TInstance">The type of the object.</typeparam>
        /// <typeparam name="TValue">The type of the property value.</typeparam>
        /// <param name="instance">The instance of the object.</param>
        /// <param name="property">The name of the property.</param>
        /// <param name="newValue">The new value of the parameter.</param>
        public static void SetPropertyValue<TInstance, TValue>(TInstance instance, string property, TValue newValue)
        {
            PropertyInfo propertyInfo = GetPropertyInfo(instance, property);
            propertyInfo.SetValue(instance, newValue, new object[0]);
        }

        /// <summary>
        /// Sets a protected or private static property value on an object.
        /// </summary>
        /// <typeparam name="TValue">The type of the property value.</typeparam>
        /// <param name="type">The type with the static property.</param>
        /// <param name="property">The name of the property.</param>
        /// <param name="newValue">The new value of the parameter.</param>
        public static void SetStaticPropertyValue<TValue>(Type type, string property, TValue newValue)
        {
            PropertyInfo propertyInfo = GetPropertyInfo(type, property);
            propertyInfo.SetValue(null, newValue, new object[0]);
        }

        /// <summary>
        /// Determines whether the specified property exists. Needed because of
        /// sql prompt hax. Do not use otherwise.
        /// </summary>
        /// <typeparam name="TInstace">The type of the instace.</typeparam>
        /// <param name="property">The property.</param>
        /// <returns>
        /// 	<c>true</c> if the specified property has property; otherwise, <c>false</c>.
        /// </returns>
        [Diag::CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "0#",
            Justification = "We want out value")]
        public static bool HasProperty<TInstace>(string property)
        {
            // Checks only the declared type TInstace and its bases, never a runtime subtype.
            PropertyInfo propertyInfo;
            return TryGetPropertyInfo(typeof(TInstace), property, out propertyInfo);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the method info.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="method">The method.</param>
        /// <returns></returns>
        private static MethodInfo GetMethodInfo(Type type, string method, params Type[] args)
        {
            // Overloads are told apart by the exact parameter types. Unlike fields and properties,
            // private methods on base types are not searched.
            MethodInfo methodInfo = type.GetMethod(method, c_BindingFlags, null,
                CallingConventions.Any, args, null);
            if (methodInfo != null) {
                return methodInfo;
            }
            throw new MissingMemberException(type.FullName, method);
        }

        /// <summary>
        /// Gets the method info.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="method">The method.</param>
        /// <returns></returns>
        private static MethodInfo GetMethodInfo<TInstance>(TInstance instance, string method, params Type[] args)
        {
            // Because this searches the runtime type, a private method declared on a base class of
            // that type is not found.
            Type type = instance.GetType();
            return GetMethodInfo(type, method, args);
        }

        /// <summary>
        /// Call a protected or private instance method with 0 args on an instance.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TResult">The type of the return value.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="method">The method.</param>
        /// <returns>The result of the call.</returns>
        public static TResult CallMethod<TInstance, TResult>(TInstance instance, string method)
        {
            MethodInfo methodInfo = GetMethodInfo(instance, method);
            // A method that is void returns null here, so the cast fails when TResult is a value
            // type.
            return (TResult)methodInfo.Invoke(instance, new object[] { });
        }

        /// <summary>
        /// Call a protected or private static method with 0 args on a type.
        /// </summary>
        /// <typeparam name="TResult">The type of the return value.</typeparam>
        /// <param name="type">The type to call the static method on.</param>
        /// <param name="method">The method.</param>
        /// <returns>The result of the call</returns>
        public static TResult CallStaticMethod<TResult>(Type type, string method)
        {
            MethodInfo methodInfo = GetMethodInfo(type, method);
            return (TResult)methodInfo.Invoke(null, new object[] { });
        }

        /// <summary>
        /// Call a protected or private void instance method with 1 arg on an instance.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg">The type of the argument.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="method">The method.</param>
        /// <param name="arg">The arg.</param>
        public static void CallMethod<TInstance, TArg>(TInstance instance, string method, TArg arg)
        {
            MethodInfo methodInfo = GetMethodInfo(instance, method, typeof(TArg));
            // Exceptions thrown by the target reach the caller wrapped in
            // TargetInvocationException.
            methodInfo.Invoke(instance, new object[1] { arg });
        }

        /// <summary>
        /// Call a protected or private instance method with 1 arg on an instance.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg">The type of the argument.</typeparam>
        /// <typeparam name="TResult">The type of the return value.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="method">The method.</param>
        /// <param name="arg">The arg.</param>
        /// <returns>The result of the call.</returns>
        public static TResult CallMethod<TInstance, TArg, TResult>(TInstance instance, string method, TArg arg)
        {
            MethodInfo methodInfo = GetMethodInfo(instance, method, typeof(TArg));
            return (TResult)methodInfo.Invoke(instance, new object[1] { arg });
        }

        /// <summary>
        /// Call a protected or private static method with 1 arg on a type.
        /// </summary>
        /// <typeparam name="TArg">The type of the argument.</typeparam>
        /// <typeparam name="TResult">The type of the return value.</typeparam>
        /// <param name="type">The type to call the static method on.</param>
        /// <param name="method">The method.</param>
        /// <param name="arg">The arg.</param>
        /// <returns>The result of the call</returns>
        public static TResult CallStaticMethod<TArg, TResult>(Type type, string method, TArg arg)
        {
            MethodInfo methodInfo = GetMethodInfo(type, method, typeof(TArg));
            return (TResult)methodInfo.Invoke(null, new object[1] { arg });
        }

        /// <summary>
        /// Call a protected or private void instance method with 2 args on an instance.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg1">The type of the first argument.</typeparam>
        /// <typeparam name="TArg2">The type of the second argument.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="method">The method.</param>
        /// <param name="arg1">The first arg.</param>
        /// <param name="arg2">The second arg.</param>
        public static void CallMethod<TInstance, TArg1, TArg2>(TInstance instance, string method, TArg1 arg1, TArg2 arg2)
        {
            MethodInfo methodInfo = GetMethodInfo(instance, method, typeof(TArg1), typeof(TArg2));
            methodInfo.Invoke(instance, new object[] { arg1, arg2 });
        }

        /// <summary>
        /// Call a protected or private instance method with 2 args on an instance.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg1">The type of the first argument.</typeparam>
        /// <typeparam name="TArg2">The type of the second argument.</typeparam>
        /// <typeparam name="TResult">The type of the return value.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="method">The method.</param>
        /// <param name="arg1">The first arg.</param>
        /// <param name="arg2">The second arg.</param>
        /// <returns>The result of the call.</returns>
        public static TResult CallMethod<TInstance, TArg1, TArg2, TResult>(TInstance instance, string method, TArg1 arg1, TArg2 arg2)
        {
            MethodInfo methodInfo = GetMethodInfo(instance, method, typeof(TArg1), typeof(TArg2));
            return (TResult)methodInfo.Invoke(instance, new object[] { arg1, arg2 });
        }

        /// <summary>
        /// Call a protected or private void instance method with 3 args on an instance.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg1">The type of the first argument.</typeparam>
        /// <typeparam name="TArg2">The type of the second argument.</typeparam>
        /// <typeparam name="TArg3">The type of the third argument.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="method">The method.</param>
        /// <param name="arg1">The first arg.</param>
        /// <param name="arg2">The second arg.</param>
        /// <param name="arg3">The third arg.</param>
        public static void CallMethod<TInstance, TArg1, TArg2, TArg3>(TInstance instance, string method, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            MethodInfo methodInfo = GetMethodInfo(instance, method, typeof(TArg1), typeof(TArg2), typeof(TArg3));
            methodInfo.Invoke(instance, new object[] { arg1, arg2, arg3 });
        }

        /// <summary>
        /// Call a protected or private instance method with 3 args on an instance.
        /// </summary>
        /// <typeparam name="TInstance">The type of the instance.</typeparam>
        /// <typeparam name="TArg1">The type of the first argument.</typeparam>
        /// <typeparam name="TArg2">The type of the second argument.</typeparam>
        /// <typeparam name="TArg3">The type of the third argument.</typeparam>
        /// <typeparam name="TResult">The type of the return value.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="method">The method.</param>
        /// <param name="arg1">The first arg.</param>
        /// <param name="arg2">The second arg.</param>
        /// <param name="arg3">The third arg.</param>
        /// <returns>The result of the call.</returns>
        public static TResult CallMethod<TInstance, TArg1, TArg2, TArg3, TResult>(TInstance instance, string method, TArg1 arg1, TArg2 arg2, TArg3 arg3)
        {
            MethodInfo methodInfo = GetMethodInfo(instance, method, typeof(TArg1), typeof(TArg2), typeof(TArg3));
            return (TResult)methodInfo.Invoke(instance, new object[] { arg1, arg2, arg3 });
        }

        #endregion

        #region Events

        /// <summary>
        /// Puts the handler in front of the existing invocation list, so it runs before every
        /// existing subscriber. backingField must name the compiler-generated delegate field behind
        /// the event.
        /// </summary>
        public static void ListenFirstForEvent<TInstance>(
            TInstance instance, string backingField, Delegate value)
        {
            UpdateFieldValue(instance, backingField, (Delegate oldValue) => Delegate.Combine(value, oldValue));
        }

        /// <summary>
        /// Returns true, and leaves the list unchanged, when an equal delegate is already
        /// subscribed. Otherwise it prepends the handler and returns false.
        /// </summary>
        public static bool ListenFirstForEventIfNotCurrentlySubscribed<TInstance>(
            TInstance instance, string backingField, Delegate value)
        {
            bool? alreadySubscribed = null;
            UpdateFieldValue(instance, backingField, (Delegate oldValue) =>
                {
                    if (oldValue != null)
                    {
                        foreach (Delegate del in oldValue.GetInvocationList())
                        {
                            // Delegate equality compares target and method, so a fresh delegate
                            // for the same method and target counts as already subscribed.
                            if (del == value)
                            {
                                alreadySubscribed = true;
                                return oldValue;
                            }
                        }
                    }
                    alreadySubscribed = false;
                    return Delegate.Combine(value, oldValue);
                }
            );

            // The updater always runs once inside UpdateFieldValue, so the value has been set by
            // the time it is read here.
            return alreadySubscribed.Value;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Gets the attribute of the specified type for the specified type.
        /// Throws an exception if more than one attribute is found.
        /// </summary>
        /// <typeparam name="T">The type of the attribute.</typeparam>
        /// <param name="type">The type whose attribute should be retrieved</param>
        /// <param name="attribute">The attribute for the provided type.</param>
        /// <returns><see langword="true"/> if the type has a single instance of the specified attribute.</returns>
        public static bool TryGetAttribute<T>(Type type, out T attribute)
            where T : Attribute
        {
            object[] attributes = type.GetCustomAttributes(typeof(T), false);
            // Inherited attributes are ignored. More than one attribute on the type fails this
            // check instead of returning the first.
            Aver.InRange(0, 1, attributes.Length, string.Format("Multiple Attributes of type {0} found for type {1}", typeof(T), type));
            if (attributes.Length == 1)
            {
                attribute = (T)attributes[0];
                return true;
            }
            attribute = null;
            return false;
        }

        /// <summary>
        /// Gets the attribute of the specified type for the given assembly.
        /// Throws an exception if more than one attribute is found.
        /// </summary>
        /// <typeparam name="T">The type of the attribute.</typeparam>
        /// <param name="assembly">The assembly whose attribute should be retrieved</param>
        /// <returns>attribute.</returns>
        public static T GetAttribute<T>(Assembly assembly)
        {
            object[] attributes = assembly.GetCustomAttributes(typeof(T), false);

            // Exactly one attribute must be present. Indexing element 0 of an empty array would
            // throw anyway.
            Aver.Equals(1, attributes.Length, "Only 1 attribute should be present");
            return (T)attributes[0];
        }

        #endregion

        /// <summary>
        /// Tries to the load an assembly that has the same name and public key token as the requested assembly
        /// from the given directory.
        /// </summary>
        /// <param name="dir">The dir.</param>
        /// <param name="requestedAssemblyName">Name of the requested assembly.</param>
        /// <returns><see langword="false"/> if the no matching assembly is found.</returns>
        public static bool TryLoadFromIfExists(string dir, AssemblyName requestedAssemblyName, out Assembly assembly)
        {
            /* Find a dll of the required name in the same place as this dll.
             * If it exists and looks the same, load it.
             * Otherwise we will end up with a random dll floating about in TaskBarBuddy's dir which someone might decide to pick up.
             */
            string s = System.IO.Path.Combine(dir, requestedAssemblyName.Name + ".dll");
            // The identity is read from the file before LoadFrom, so an assembly that does not
            // match is never loaded into the domain.
            if (System.IO.File.Exists(s))
            {
                AssemblyName foundAssemblyName = AssemblyName.GetAssemblyName(s);

                // FullName compares name, version, culture and public key token, so a file with
                // the same name but a different version or key is rejected.
                if (foundAssemblyName.FullName == requestedAssemblyName.FullName)
                {
                    /*we matched*/
                    assembly = Assembly.LoadFrom(s);
                    return true;
                }
            }
            assembly = null;
            return false;
        }

        /// <summary>
        /// Public/private key should only be used for the .Dlls that can be talked between SQL Prompt and TaskBarBuddy.
        /// </summary>
        /// <param name="publicKeyToken"></param>
        internal static string ConvertPublicKeyTokenToString(byte[] publicKeyToken)
        {
            if (publicKeyToken == null)
            {
                throw new ArgumentNullException("publicKeyToken");
            }
            // A public key token is always 8 bytes, and the result is 16 lowercase hex digits.
            if (publicKeyToken.Length != 8)
            {
                throw new ArgumentOutOfRangeException("publicKeyToken", publicKeyToken, "Length must be 8");
            }
            return string.Format("{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}{6:x2}{7:x2}",
                                    publicKeyToken[0], publicKeyToken[1], publicKeyToken[2], publicKeyToken[3],
                                    publicKeyToken[4], publicKeyToken[5], publicKeyToken[6], publicKeyToken[7]);
        }
    }
}
