// Stand-in for the host tool's API: module wrappers, which the host makes for any wrapper
// interface, and their export into the module configuration's containers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using torneTec.CmnEcuConfigBaseServices;
using torneTec.SystemDesk.Entities.EcuConfigurations;
using torneTec.SystemDesk.Entities.EcuConfigurations.Core;

namespace torneTec.CmnEcuConfigBaseServices
{
    /// <summary>
    /// Wrapper of a module configuration.
    /// </summary>
    public interface IModule
    {
    }

    /// <summary>
    /// Wrapper of a container of a module configuration.
    /// </summary>
    public interface IModuleContainer
    {
        /// <summary>Name of the container.</summary>
        string Name { get; }
    }

    /// <summary>
    /// The containers of one container property of a wrapper.
    /// </summary>
    public interface IContainers<T> : IEnumerable<T>
    {
        /// <summary>Number of containers.</summary>
        int Count { get; }

        /// <summary>The container at the given index.</summary>
        T this[int index] { get; }

        /// <summary>
        /// Creates a container with the given name, adds it and returns it.
        /// </summary>
        T AddNew(string name);

        /// <summary>
        /// Removes the given container.
        /// </summary>
        void Remove(T container);
    }

    /// <summary>
    /// Makes a wrapper object for any wrapper interface: it keeps the values set on its
    /// properties, answers the default for an unset value type and creates the containers of a
    /// container property on first read.
    /// </summary>
    public class WrapperProxy : DispatchProxy
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Creates a wrapper object for the wrapper interface T.
        /// </summary>
        public static T CreateWrapper<T>()
        {
            return (T)DispatchProxy.Create(typeof(T), typeof(WrapperProxy));
        }

        /// <summary>
        /// Answers the wrapper interface's property accessors.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (!targetMethod.IsSpecialName)
            {
                throw new NotSupportedException(targetMethod.Name);
            }
            string property = targetMethod.Name.Substring(4);
            if (targetMethod.Name.StartsWith("set_", StringComparison.Ordinal))
            {
                SetValue(property, args[0]);
                return null;
            }

            object value;
            if (!values.TryGetValue(property, out value))
            {
                Type type = targetMethod.ReturnType;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IContainers<>))
                {
                    value = Activator.CreateInstance(typeof(WrapperContainers<>).MakeGenericType(type.GetGenericArguments()));
                    values[property] = value;
                }
                else if (type.IsValueType)
                {
                    value = Activator.CreateInstance(type);
                }
            }
            return value;
        }

        internal void SetValue(string property, object value)
        {
            values[property] = value;
        }
    }

    /// <summary>
    /// The containers of one container property of a wrapper object.
    /// </summary>
    internal class WrapperContainers<T> : IContainers<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        public T AddNew(string name)
        {
            T item = WrapperProxy.CreateWrapper<T>();
            ((WrapperProxy)(object)item).SetValue("Name", name);
            items.Add(item);
            return item;
        }

        public void Remove(T container)
        {
            items.Remove(container);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace torneTec.SystemDesk.Libraries.EcuConfigurationServices.WrapperEntityImportExport
{
    /// <summary>
    /// Result of an import or export.
    /// </summary>
    public enum EnumImportExportResult
    {
        /// <summary>The import or export succeeded.</summary>
        Success,
        /// <summary>The import or export failed.</summary>
        Failed
    }

    /// <summary>
    /// Exports wrapper objects into module configurations.
    /// </summary>
    public static class EntityExport
    {
        /// <summary>
        /// Replaces the module configuration's containers with those of the wrapper.
        /// </summary>
        public static EnumImportExportResult Export(ModuleConfiguration moduleConfiguration, IModule module)
        {
            moduleConfiguration.Container = ExportContainers(module, moduleConfiguration.DefinitionReference);
            return EnumImportExportResult.Success;
        }

        /// <summary>
        /// One container for each element of each container property of the wrapper, recursively;
        /// its definition reference is the parent's plus the property's name.
        /// </summary>
        private static List<EcuConfigurationContainer> ExportContainers(object wrapper, string definitionReference)
        {
            List<EcuConfigurationContainer> containers = new List<EcuConfigurationContainer>();
            foreach (Type type in wrapper.GetType().GetInterfaces())
            {
                foreach (PropertyInfo property in type.GetProperties())
                {
                    if (!property.PropertyType.IsGenericType || property.PropertyType.GetGenericTypeDefinition() != typeof(IContainers<>))
                    {
                        continue;
                    }
                    foreach (IModuleContainer element in (IEnumerable)property.GetValue(wrapper))
                    {
                        EcuConfigurationContainer container = new EcuConfigurationContainer();
                        container.Name = element.Name;
                        container.DefinitionReference = definitionReference + "/" + property.Name;
                        container.SubContainers.AddRange(ExportContainers(element, container.DefinitionReference));
                        containers.Add(container);
                    }
                }
            }
            return containers;
        }
    }
}
