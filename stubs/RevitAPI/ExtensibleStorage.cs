// Stand-in for the CAD host's API: extensible storage. Schemas are built once a session and found by
// GUID; entities of a schema hold simple and map fields and are set on and read from elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> sSchemas = new Dictionary<Guid, Schema>();
        internal readonly List<Field> Fields = new List<Field>();

        internal Schema(Guid guid) { GUID = guid; }

        public Guid GUID { get; }
        public string SchemaName { get; internal set; }
        public string VendorId { get; internal set; }
        public AccessLevel ReadAccessLevel { get; internal set; }
        public AccessLevel WriteAccessLevel { get; internal set; }

        /// <summary>The schema of this session with the GUID, or null.</summary>
        public static Schema Lookup(Guid guid)
        {
            Schema schema;
            lock (sSchemas) return sSchemas.TryGetValue(guid, out schema) ? schema : null;
        }

        public Field GetField(string fieldName) { return Fields.FirstOrDefault(f => f.FieldName == fieldName); }

        internal static void Register(Schema schema)
        {
            lock (sSchemas)
            {
                if (sSchemas.ContainsKey(schema.GUID)) throw new InvalidOperationException("A schema with GUID " + schema.GUID + " already exists.");
                sSchemas.Add(schema.GUID, schema);
            }
        }
    }

    public class SchemaBuilder
    {
        private readonly Schema mSchema;

        public SchemaBuilder(Guid guid) { mSchema = new Schema(guid); }

        public void SetReadAccessLevel(AccessLevel level) { mSchema.ReadAccessLevel = level; }
        public void SetWriteAccessLevel(AccessLevel level) { mSchema.WriteAccessLevel = level; }
        public void SetVendorId(string vendorId) { mSchema.VendorId = vendorId; }
        public void SetSchemaName(string schemaName) { mSchema.SchemaName = schemaName; }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) { return Add(fieldName, fieldType); }

        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType)
        {
            return Add(fieldName, typeof(IDictionary<,>).MakeGenericType(keyType, valueType));
        }

        /// <summary>Registers the schema; a vendor schema needs a vendor id.</summary>
        public Schema Finish()
        {
            if (mSchema.WriteAccessLevel == AccessLevel.Vendor && string.IsNullOrEmpty(mSchema.VendorId))
            {
                throw new InvalidOperationException("A schema written by its vendor only needs a vendor id.");
            }
            Schema.Register(mSchema);
            return mSchema;
        }

        private FieldBuilder Add(string fieldName, Type valueType)
        {
            var field = new Field(mSchema, fieldName, valueType);
            mSchema.Fields.Add(field);
            return new FieldBuilder(field);
        }
    }

    public class FieldBuilder
    {
        private readonly Field mField;

        internal FieldBuilder(Field field) { mField = field; }

        public FieldBuilder SetDocumentation(string documentation)
        {
            mField.Documentation = documentation;
            return this;
        }
    }

    public class Field
    {
        internal Field(Schema schema, string fieldName, Type valueType)
        {
            Schema = schema;
            FieldName = fieldName;
            ValueType = valueType;
        }

        public Schema Schema { get; }
        public string FieldName { get; }
        public string Documentation { get; internal set; }

        /// <summary>The field's type; a map field's is IDictionary of its key and value types.</summary>
        internal Type ValueType { get; }
    }

    /// <summary>Values of a schema's fields, to be set on an element.</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        /// <summary>An invalid entity, as an element without one of the schema returns.</summary>
        public Entity() { }

        public Entity(Schema schema) { Schema = schema; }

        internal Entity(Entity other)
        {
            Schema = other.Schema;
            mValues = new Dictionary<string, object>(other.mValues);
        }

        public Schema Schema { get; }

        public bool IsValid() { return Schema != null; }

        public void Set<T>(Field field, T value)
        {
            Check(field, field != null && field.ValueType.IsInstanceOfType(value));
            mValues[field.FieldName] = Copy(value);
        }

        public T Get<T>(string fieldName) { return Get<T>(IsValid() ? Schema.GetField(fieldName) : null); }

        /// <summary>The field's value, its type's default when never set.</summary>
        public T Get<T>(Field field)
        {
            Check(field, field != null && field.ValueType == typeof(T));
            object value;
            return mValues.TryGetValue(field.FieldName, out value) ? (T)Copy(value) : default(T);
        }

        private void Check(Field field, bool typeMatches)
        {
            if (!IsValid() || field == null || field.Schema != Schema || !typeMatches)
            {
                throw new ArgumentException("The field is not a field of this entity's schema of that type.");
            }
        }

        /// <summary>Maps are copied in and out, so a caller's map never changes the stored one.</summary>
        private static object Copy(object value)
        {
            Type map = value?.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return map == null ? value : Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(map.GetGenericArguments()), value);
        }
    }

    /// <summary>An element that only holds entities.</summary>
    public class DataStorage : Element
    {
        private DataStorage(Document document) : base(document, "Data Storage") { }

        public static DataStorage Create(Document document) { return document.Create(new DataStorage(document)); }
    }
}
