using System;
using System.Reflection;

using Intuit.Jalrato.Foundations.Portability.Reflect;

namespace Intuit.Jalrato.Foundations.Portability
{
    /// <summary>
    /// Portable wrapper over a System.Type: names, type lookup by name, subclass checks, declared
    /// fields and reflective construction.
    /// </summary>
    public class SpcfClass
    {
        private const BindingFlags sConstructorFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly Type mType;

        private SpcfClass(Type type)
        {
            mType = type;
        }

        /// <summary>
        /// Wraps the given type.
        /// </summary>
        public static SpcfClass CreateInstance(Type type)
        {
            return new SpcfClass(type);
        }

        /// <summary>
        /// The wrapped type.
        /// </summary>
        public Type EncapsulatedType
        {
            get { return mType; }
        }

        /// <summary>
        /// Namespace-qualified name of the wrapped type (nested types use '+').
        /// </summary>
        public string FullName
        {
            get { return GetFullName(mType); }
        }

        /// <summary>
        /// Name of the wrapped type without its namespace or declaring type.
        /// </summary>
        public string SimpleName
        {
            get { return mType.Name; }
        }

        /// <summary>
        /// Namespace-qualified name of the given type.
        /// </summary>
        public static string GetFullName(Type type)
        {
            return type.FullName;
        }

        /// <summary>
        /// The public static fields declared by the wrapped type itself (not inherited ones).
        /// </summary>
        public SpcfField[] DeclaredFields
        {
            get
            {
                FieldInfo[] fields = mType.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                SpcfField[] result = new SpcfField[fields.Length];
                for (int i = 0; i < fields.Length; i++)
                {
                    result[i] = new SpcfField(fields[i]);
                }
                return result;
            }
        }

        /// <summary>
        /// True if a value of the other class can be assigned to a variable of this class.
        /// </summary>
        public bool IsAssignableFrom(SpcfClass other)
        {
            return mType.IsAssignableFrom(other.mType);
        }

        /// <summary>
        /// True if the wrapped type is the given type or derives from it.
        /// </summary>
        public bool IsSameOrSubclassOf(Type type)
        {
            return mType == type || mType.IsSubclassOf(type);
        }

        /// <summary>
        /// True if the wrapped type strictly derives from the given type.
        /// </summary>
        public bool IsSubclassOf(Type type)
        {
            return mType.IsSubclassOf(type);
        }

        /// <summary>
        /// True if the wrapped type is an enum.
        /// </summary>
        public bool IsEnum()
        {
            return mType.IsEnum;
        }

        /// <summary>
        /// True if the wrapped type is a CLR primitive (bool, int, long, double, ...).
        /// </summary>
        public bool IsPrimitive()
        {
            return mType.IsPrimitive;
        }

        /// <summary>
        /// Creates an instance of the wrapped type; see CreateInstanceFromType.
        /// </summary>
        public object CreateInstanceOfEncapsulatedClass(object[] ctorArgs, Type[] ctorArgTypes)
        {
            return CreateInstanceFromType(mType, ctorArgs, ctorArgTypes);
        }

        /// <summary>
        /// Calls the constructor of the type whose parameters are ctorArgTypes, public or not.
        /// Exceptions thrown by the constructor are not wrapped.
        /// </summary>
        public static object CreateInstanceFromType(Type type, object[] ctorArgs, Type[] ctorArgTypes)
        {
            ConstructorInfo constructor = type.GetConstructor(sConstructorFlags, null, ctorArgTypes, null);
            if (constructor == null)
            {
                // Value types have no declared parameterless constructor.
                return Activator.CreateInstance(type, sConstructorFlags | BindingFlags.DoNotWrapExceptions, null, ctorArgs, null);
            }
            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, ctorArgs, null);
        }

        /// <summary>
        /// Builds the name accepted by GetType(string): "Full.Name, Assembly", or just the full
        /// name when the assembly name is empty.
        /// </summary>
        public static string PortableRepresentation(string fullClassName, string assemblyName)
        {
            if (String.IsNullOrEmpty(assemblyName))
            {
                return fullClassName;
            }
            return fullClassName + ", " + assemblyName;
        }

        /// <summary>
        /// Finds a type from a portable representation ("Full.Name, Assembly" or "Full.Name").
        /// Throws SpcfClassNotFoundException if there is no such type.
        /// </summary>
        public static Type GetType(string portableRepresentation)
        {
            int commaIndex = portableRepresentation.IndexOf(',');
            if (commaIndex < 0)
            {
                return GetType("", portableRepresentation, true);
            }
            return GetType(portableRepresentation.Substring(commaIndex + 1).Trim(),
                portableRepresentation.Substring(0, commaIndex).Trim(), true);
        }

        /// <summary>
        /// Finds a type by its full name in the named assembly, or in any assembly when the name
        /// is empty; assemblies already loaded are searched too. If there is no such type, throws
        /// SpcfClassNotFoundException when throwOnError is true and returns null otherwise.
        /// </summary>
        public static Type GetType(string assemblyName, string typeName, bool throwOnError)
        {
            Type result = Type.GetType(PortableRepresentation(typeName, assemblyName), false);
            if (result == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!String.IsNullOrEmpty(assemblyName) && assembly.GetName().Name != assemblyName)
                    {
                        continue;
                    }
                    result = assembly.GetType(typeName, false);
                    if (result != null)
                    {
                        break;
                    }
                }
            }
            if (result == null && throwOnError)
            {
                throw new SpcfClassNotFoundException("Class '" + PortableRepresentation(typeName, assemblyName) + "' not found");
            }
            return result;
        }

        /// <summary>
        /// Two instances are equal if they wrap the same type.
        /// </summary>
        public override bool Equals(object obj)
        {
            SpcfClass other = obj as SpcfClass;
            return other != null && other.mType == mType;
        }

        /// <summary>
        /// Hash code of the wrapped type.
        /// </summary>
        public override int GetHashCode()
        {
            return mType.GetHashCode();
        }
    }
}
