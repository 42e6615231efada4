/*
 * Attribute types that mark classes for container registration, plus a reflection scan that yields
 * each concrete class carrying a given attribute together with that attribute's instance.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ZenroLia.Framework
{
    public class FrameServiceRegisterAttribute : Attribute
    {
        public Type? ParentType { get; set; }
        /// <summary>
        /// Without a ParentType a class is registered as itself, and the lifetime defaults to
        /// Transient.
        /// </summary>
        public ServiceLifetime Lifetime { get; set; } = ServiceLifetime.Transient;
    }

    public class ServiceRegisterAttribute : FrameServiceRegisterAttribute
    {

    }

    public class ViewRegisterAttribute : FrameServiceRegisterAttribute
    {

    }

    public class ViewModelRegisterAttribute : FrameServiceRegisterAttribute
    {

    }

    public static class TypeScanner
    {
        public static IEnumerable<(Type type, TAttribute attribute)>
            GetTypesWithAttribute<TAttribute>(
                IEnumerable<Assembly>? assemblies = null)
            where TAttribute : Attribute
        {
            // Defaults to the assemblies loaded when enumeration starts, since the iterator runs
            // lazily.
            assemblies ??= AppDomain.CurrentDomain.GetAssemblies();

            var types = assemblies
                .SelectMany(x => x.GetTypes())
                .Where(x => x.IsClass && !x.IsAbstract);

            foreach (var type in types)
            {
                // Matches the attribute type or a subclass of it. ServiceRegisterAttribute
                // therefore does not match its sibling ViewRegisterAttribute.
                var attr = type.GetCustomAttribute<TAttribute>();
                if (attr != null)
                    yield return (type, attr);
            }
        }
    }
}
