/*
 * Keeps a process-wide registry that maps a requested type to a factory and hands out one cached
 * instance per registered type. A registration supplies either an implementation type, which is
 * built by reflection on first resolve with each constructor parameter resolved recursively, or a
 * delegate, which is called on first resolve. Every registration and lookup goes through one
 * lock-guarded dictionary. Registering a type again replaces its factory and disposes the old one
 * together with its cached instance. The generic Resolve works only for registered types, while
 * Resolve(Type) builds a fresh object for any unregistered type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FoodJournal.Framework
{
    public class IOCContainer
    {
        #region Register

        /// <summary>
        /// Keyed by the type callers ask for, not by the implementation type; the value is the
        /// factory that owns that type's cached instance.
        /// </summary>
        private static readonly SafeDictionary<Type, ObjectFactoryBase> _RegisteredTypes =
            new SafeDictionary<Type, ObjectFactoryBase>();

        public class RegisterOptions
        {
            public RegisterOptions()
            {
            }
        }

        /// <summary>
        /// Nothing is built here; the implementation is constructed on the first Resolve. The
        /// constraint guarantees the later cast to RegisterType succeeds.
        /// </summary>
        public static void Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            var registerType = typeof(RegisterType);
            var registerImplementation = typeof(RegisterImplementation);

            _RegisteredTypes[registerType] = new SingletonFactory(registerType, registerImplementation);
        }

        /// <summary>
        /// The delegate is called by the first Resolve that finds no cached object; a non-null
        /// result is kept and returned to every later caller.
        /// </summary>
        public static void Register<RegisterType>(Func<RegisterType> SingletonConstructor)
            where RegisterType : class
        {
            Type t = typeof(RegisterType);
            _RegisteredTypes[t] = new SingletonFunctionFactory<RegisterType>(SingletonConstructor);
        }

        /// <summary>
        /// Unlike Resolve(Type), there is no fallback: an unregistered type throws
        /// ArgumentOutOfRangeException with the type name as its message.
        /// </summary>
        public static ResolveType Resolve<ResolveType>()
            where ResolveType : class
        {
            var resolveType = typeof(ResolveType);
            ObjectFactoryBase factory;
            if (_RegisteredTypes.TryGetValue(resolveType, out factory))
            {
                return (ResolveType) factory.GetObject(resolveType);
            }
            throw new ArgumentOutOfRangeException(resolveType.Name);
        }

        /// <summary>
        /// Used by ConstructType for constructor parameters, so an unregistered parameter type is
        /// built anew each time and never cached.
        /// </summary>
        public static object Resolve(Type resolveType)
        {
            ObjectFactoryBase factory;
            bool match = _RegisteredTypes.TryGetValue(resolveType, out factory);
            if (match) return factory.GetObject(resolveType);
            return ConstructType(resolveType);
        }

        /// <summary>
        /// Uses the first public constructor that reflection returns; a type with no public
        /// constructor fails at ctors[0] with IndexOutOfRangeException. Registered parameters
        /// receive their shared instances.
        /// </summary>
        private static object ConstructType(Type implementationType)
        {
            var ctors = implementationType.GetConstructors();
            ConstructorInfo ctor = ctors[0];
            var paramsInfo = ctor.GetParameters();
            var parameterCount = paramsInfo.Count();
            var parameters = new object[parameterCount];
            for (var i = 0; i < parameterCount; i++)
            {
                var p = paramsInfo[i];
                parameters[i] = Resolve(p.ParameterType);
            }
            return ctor.Invoke(parameters);
        }

        #endregion

        #region Nested type: SafeDictionary

        /// <summary>
        /// Serializes reads and writes on one private lock; assigning over an existing key disposes
        /// the old value before storing the new one.
        /// </summary>
        public class SafeDictionary<TKey, TValue> : IDisposable
        {
            private readonly object _Padlock = new object();
            private readonly Dictionary<TKey, TValue> _Dictionary = new Dictionary<TKey, TValue>();


            public TValue this[TKey key]
            {
                set
                {
                    lock (_Padlock)
                    {
                        TValue currentValue;
                        // Disposing the replaced factory releases the instance it had cached, so a
                        // re-registration does not leave the old object alive in the registry.
                        if (_Dictionary.TryGetValue(key, out currentValue))
                        {
                            var disposable = currentValue as IDisposable;
                            disposable?.Dispose();
                        }

                        _Dictionary[key] = value;
                    }
                }
            }

            public bool TryGetValue(TKey key, out TValue value)
            {
                lock (_Padlock)
                {
                    return _Dictionary.TryGetValue(key, out value);
                }
            }

            public bool Remove(TKey key)
            {
                lock (_Padlock)
                {
                    return _Dictionary.Remove(key);
                }
            }

            public void Clear()
            {
                lock (_Padlock)
                {
                    _Dictionary.Clear();
                }
            }

            public IEnumerable<TKey> Keys
            {
                get { return _Dictionary.Keys; }
            }

            /// <summary>
            /// Disposes every IDisposable value but leaves the entries in the dictionary.
            /// </summary>
            public void Dispose()
            {
                lock (_Padlock)
                {
                    var disposable =
                        _Dictionary.Values.Where(item => item is IDisposable).Select(item => item as IDisposable);


                    foreach (var d in disposable)
                    {
                        d.Dispose();
                    }
                }
                GC.SuppressFinalize(this);
            }
        }

        #endregion

        #region Nested type: ObjectFactoryBase

        /// <summary>
        /// Both factories below ignore requestedType and return the object they cache.
        /// </summary>
        private abstract class ObjectFactoryBase
        {
            public abstract object GetObject(Type requestedType);
        }

        #endregion

        #region Nested type: SingletonFactory

        private class SingletonFactory : ObjectFactoryBase, IDisposable
        {
            private readonly object SingletonLock = new object();
            private readonly Type registerType;
            private readonly Type registerImplementation;
            private object _Current;

            public SingletonFactory(Type registerType, Type registerImplementation)
            {
                this.registerType = registerType;
                this.registerImplementation = registerImplementation;
            }

            /// <summary>
            /// The null check and construction share one lock, so concurrent first calls produce
            /// one instance; if construction throws, _Current stays null and the next call tries
            /// again.
            /// </summary>
            public override object GetObject(Type requestedType)
            {
                lock (SingletonLock)
                {
                    if (_Current == null)
                    {
                        _Current = ConstructType(registerImplementation);
                    }
                }
                return _Current;
            }

            /// <summary>
            /// Disposes the cached instance when it is IDisposable, but keeps the reference, so a
            /// later GetObject returns the disposed object.
            /// </summary>
            public void Dispose()
            {
                if (_Current != null)
                {
                    var disposable = _Current as IDisposable;

                    disposable?.Dispose();
                }
            }
        }

        #endregion

        #region Nested type: SingletonFunctionFactory

        private class SingletonFunctionFactory<ImplementationType> : ObjectFactoryBase, IDisposable
        {
            private readonly Func<ImplementationType> _ConstructorFunc;
            private readonly object SingletonLock = new object();
            private object _Current;


            public SingletonFunctionFactory(Func<ImplementationType> ConstructorFunc)
            {
                _ConstructorFunc = ConstructorFunc;
            }

            /// <summary>
            /// Same lazy, lock-guarded caching as SingletonFactory, with the registered delegate in
            /// place of reflection.
            /// </summary>
            public override object GetObject(Type requestedType)
            {
                lock (SingletonLock)
                {
                    if (_Current == null)
                    {
                        _Current = _ConstructorFunc();
                    }
                }
                return _Current;
            }

            public void Dispose()
            {
                if (_Current != null)
                {
                    var disposable = _Current as IDisposable;

                    disposable?.Dispose();
                }
            }
        }

        #endregion
    }
}
