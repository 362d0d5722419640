using System.Collections.Generic;
using libEmal.Library;
using libEmal.Reporting;

namespace libEmal
{
    public class TypeInfo
    {
        public readonly int TypeId;
        public readonly string Name;
        public readonly string Alias;
        /// <summary>
        /// The library class behind the type; null for the built-in types.
        /// </summary>
        public readonly BaseKlass Klass;

        public TypeInfo(int typeId, string name, string alias, BaseKlass klass)
        {
            TypeId = typeId;
            Name = name;
            Alias = alias;
            Klass = klass;
        }
    }

    /// <summary>
    /// The types by id: the built-in ones from Load, then the library classes as they register.
    /// </summary>
    public class Registry
    {
        public const int voidType = 0, genericType = 1, logicalType = 2, integerType = 3, decimalType = 4,
            textType = 5, blobType = 6;

        readonly List<TypeInfo> types = new List<TypeInfo>();

        public void Load()
        {
            Register("Void", "Vuoto", null);
            Register("Generic", "Generico", null);
            Register("Logical", "Logico", null);
            Register("Integer", "Intero", null);
            Register("Decimal", "Decimale", null);
            Register("Text", "Testo", null);
            Register("Blob", "Blob", null);
        }

        public int Register(string name, string alias, BaseKlass klass)
        {
            types.Add(new TypeInfo(types.Count, name, alias, klass));
            return types.Count - 1;
        }

        public TypeInfo Fetch(int typeId)
        {
            if (typeId < 0 || typeId >= types.Count)
                throw new ExecutionProblem(Severity.Fatal, Error.UndefinedType, typeId.ToString());
            return types[typeId];
        }

        /// <summary>
        /// The type with this name or alias, or null.
        /// </summary>
        public TypeInfo Find(string name)
        {
            return types.Find(type => type.Name == name || type.Alias == name);
        }

        public IEnumerable<TypeInfo> Types { get { return types; } }
    }
}
