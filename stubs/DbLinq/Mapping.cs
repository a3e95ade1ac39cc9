// Stand-in for DbLinq's attribute mapping (DbLinq is not served by any registry here): reads the
// System.Data.Linq.Mapping attributes of an entity type.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Data.Linq.Mapping;

namespace DbLinq.Data.Linq
{
    internal sealed class MetaColumn
    {
        public string Name;
        public string MemberName;
        public bool IsPrimaryKey;
        public Type Type;
        public FieldInfo Field;
        public PropertyInfo Property;

        public object Get(object entity)
        {
            return Field != null ? Field.GetValue(entity) : Property.GetValue(entity, null);
        }

        /// <summary>Writes the storage field (or the property when no Storage is named).</summary>
        public void Set(object entity, object value)
        {
            if (Field != null)
            {
                Field.SetValue(entity, value);
            }
            else
            {
                Property.SetValue(entity, value, null);
            }
        }

        /// <summary>
        /// Converts a database value to the member's type: bit to bool, int/bigint, datetime/date,
        /// decimal and text, with nullables taking DBNull as null.
        /// </summary>
        public object ToClr(object value)
        {
            var target = Nullable.GetUnderlyingType(Type) ?? Type;
            if (value == null || value is DBNull)
            {
                return Type.IsValueType && target == Type ? Activator.CreateInstance(Type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            var text = value as string;
            if (target == typeof(bool))
            {
                return text != null ? text == "1" || (text != "0" && bool.Parse(text)) : Convert.ToInt64(value) != 0;
            }
            if (target == typeof(DateTime) && text != null)
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            if (target.IsEnum)
            {
                return Enum.Parse(target, value.ToString());
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    internal sealed class MetaReference
    {
        public FieldInfo Storage;
        public MetaColumn ThisKey;
        public Type OtherType;
        public string OtherKey;
    }

    internal sealed class MetaTable
    {
        private static readonly ConcurrentDictionary<Type, MetaTable> _cache = new ConcurrentDictionary<Type, MetaTable>();
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public Type Type;
        public string Name;
        public List<MetaColumn> Columns = new List<MetaColumn>();
        public MetaColumn Key;
        public List<MetaReference> References = new List<MetaReference>();

        public static MetaTable Get(Type type)
        {
            return _cache.GetOrAdd(type, Load);
        }

        public static bool IsEntity(Type type)
        {
            return type.GetCustomAttributes(typeof(TableAttribute), true).Length > 0;
        }

        public MetaColumn ColumnOf(string memberName)
        {
            return Columns.FirstOrDefault(p => p.MemberName == memberName);
        }

        public object[] Snapshot(object entity)
        {
            return Columns.Select(p => p.Get(entity)).ToArray();
        }

        private static MetaTable Load(Type type)
        {
            var table = (TableAttribute)type.GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault();
            var meta = new MetaTable { Type = type, Name = table != null && table.Name != null ? table.Name : type.Name };
            foreach (var property in type.GetProperties(Members))
            {
                // ColumnAttribute may also be placed on fields, but this stub scans only
                // properties, so a column mapped on a field is never read or written.
                var column = (ColumnAttribute)property.GetCustomAttributes(typeof(ColumnAttribute), true).FirstOrDefault();
                if (column == null)
                {
                    continue;
                }
                var col = new MetaColumn
                {
                    Name = column.Name ?? property.Name,
                    MemberName = property.Name,
                    IsPrimaryKey = column.IsPrimaryKey,
                    Property = property,
                    Field = column.Storage == null ? null : FindField(property.DeclaringType, column.Storage)
                };
                col.Type = col.Field != null ? col.Field.FieldType : property.PropertyType;
                meta.Columns.Add(col);
                if (col.IsPrimaryKey)
                {
                    // LINQ to SQL mapping allows a primary key made of several columns, but this
                    // stub keeps only the last primary-key property found in Key.
                    meta.Key = col;
                }
            }
            foreach (var property in type.GetProperties(Members))
            {
                var association = (AssociationAttribute)property.GetCustomAttributes(typeof(AssociationAttribute), true).FirstOrDefault();
                var storage = association == null || association.Storage == null ? null : FindField(property.DeclaringType, association.Storage);
                if (association == null || !association.IsForeignKey || storage == null
                    || !storage.FieldType.IsGenericType || storage.FieldType.GetGenericTypeDefinition() != typeof(EntityRef<>))
                {
                    continue;
                }
                meta.References.Add(new MetaReference
                {
                    Storage = storage,
                    ThisKey = meta.ColumnOf(association.ThisKey),
                    OtherType = storage.FieldType.GetGenericArguments()[0],
                    OtherKey = association.OtherKey
                });
            }
            return meta;
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, Members | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }
    }
}
