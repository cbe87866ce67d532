/*
 * Stores properties identified by a name and an integer tag. Each one is a three-slot Tuple
 * holding an optional check type, the value and a read-only flag. Reads fall back to a parent
 * collection when a key is missing here, but writes reach only local properties, which AddProperty
 * must create first. Each write raises UpdatingProperty before any check and PropertyUpdated after
 * the value is stored. ExportData and ImportData move the whole local table as a Base64 string
 * made with BinaryFormatter, and a binder limits which types the import may build.
 */
using System;
using DCRF.Interface.Core;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DCRF.Interface.Collection
{
    /// <summary>
    /// Property Collection 内部使用hashtable，key为property的名称,为String类型。
    /// Value为实际的属性值。
    /// </summary>
    public class PropertyCollection
    {
        public PropertyCollection()
        {
            this.properties = new Hashtable();
        }

        public PropertyCollection(PropertyCollection parentProps)
            : this()
        {
            this.parent = parentProps;
        }

        public event PropertyUpdateDelegate PropertyUpdated;
        public event PropertyUpdateDelegate UpdatingProperty;

        public object this[string key]
        {
            get
            {
                // This indexer and every overload without a tag use tag 0.
                return this[key, 0];
            }
            set
            {
                this[key, 0] = value;
            }
        }

        public object this[string key, int tag]
        {
            get
            {
                PropertyKey pk = new PropertyKey(key, tag);
                // A key held here shadows the parent's. Otherwise the parent is asked, and it may
                // in turn ask its own parent.
                if (!properties.ContainsKey(pk) && parent != null)
                {
                    return parent[key, tag];
                }
                else
                {
                    Tuple propData = properties[pk] as Tuple;
                    if (propData == null)
                    {
                        // Reached when neither this collection nor any parent holds the key.
                        throw new Exception("Collection does not contain property with key:" + key + "(" + tag + ")");
                    }
                    return propData[PropertyValueDataIndex];
                }
            }
            set
            {
                PropertyKey pk = new PropertyKey(key, tag);
                //update事件.
                if (UpdatingProperty != null)
                {
                    // UpdatingProperty fires before the existence, read-only and type checks, so
                    // handlers also see writes that are then rejected.
                    UpdatingProperty(this, pk, value);
                }
                // Only local entries count, so a property visible only through the parent cannot
                // be assigned here.
                if (properties[pk] == null)
                {
                    throw new Exception("Cannot assign value to a property which does not exist.");
                }
                Tuple propData = properties[pk] as Tuple;

                bool rOnly = (bool)propData[PropertyValueReadonlyIndex];
                if (rOnly)
                {
                    throw new Exception("Cannot assign a value to the readonly property: " + key);
                }
                
                Type type = propData[PropertyValueTypeIndex] as Type;

                //只有在taype不为null的情况下，才进行类型检查。
                if (type != null && value != null)
                {
                    // With type typeof(int), a boxed 5 passes and the string "5" throws; null is
                    // stored whatever the type.
                    if (!type.IsInstanceOfType(value))
                    {
                        throw new Exception("Invalid type for property key " + key + ". correct type is:" + type.ToString());
                    }
                }

                // The Tuple is changed in place, so any collection sharing it through InitFrom or
                // this[int tag] sees the new value.
                propData[PropertyValueDataIndex] = value;
                if(PropertyUpdated != null)
                {
                    PropertyUpdated(this, pk, value);
                }
            }
        }

        public bool HasProperty(string key)
        {
            return HasProperty(key, 0);
        }

        public bool HasProperty(string key, int tag)
        {
            PropertyKey pk = new PropertyKey(key, tag);
            // Looks only at local entries, unlike the getter, which also searches the parent.
            return properties.Contains(pk);
        }
        public void AddProperty(string key, Type type)
        {
            AddProperty(key, 0, type, false, null);
        }

        public void AddProperty(string key)
        {
            AddProperty(key, 0, null, false, null);
        }

        public void AddProperty(string key, int tag)
        {
            AddProperty(key, tag, null, false, null);
        }
        public void AddProperty(string key, Type type, bool rOnly, object initialValue)
        {
            AddProperty(key, 0, type, rOnly, initialValue);
        }

        /// <summary>
        /// 添加属性
        /// </summary>
        /// <param name="key">属性的键</param>
        /// <param name="tag">属性的标签</param>
        /// <param name="type">此属性的检查类型，如果为null,则不进行检查</param>
        /// <param name="rOnly">如果为true,则此属性只读</param>
        /// <param name="initialValue">默认值</param>
        public void AddProperty(string key, int tag, Type type, bool rOnly, object initialValue)
        {
            PropertyKey pk = new PropertyKey(key, tag);
            Tuple t = new Tuple(PropertyValueTupleSize);
            // The type check is skipped when either the type or the initial value is null.
            if (initialValue != null && type != null)
            {
                //如果type为null的话，
                //就不检查了.
                if (!type.IsInstanceOfType(initialValue))
                {
                    throw new Exception("Initial value of " + key + 
                        " does not match to specified type " + type.ToString());
                }
            }
            t[PropertyValueTypeIndex] = type;
            t[PropertyValueReadonlyIndex] = rOnly;
            t[PropertyValueDataIndex] = initialValue;
            // Hashtable.Add throws when this name and tag already exist, so AddProperty cannot be
            // used to reset a property.
            properties.Add(pk, t);
        }

        public PropertyCollection this[int tag]
        {
            get
            {
                // The result has no parent and shares this collection's Tuples. Its keys keep the
                // tag, so it must still be read with this[key, tag], not this[key].
                PropertyCollection col = new PropertyCollection();
                foreach(PropertyKey k in properties.Keys)
                {
                    if(k.Tag == tag)
                    {
                        col.properties[k] = properties[k];
                    }
                }
                return col;
            }
        }

        /// <summary>
        /// 使用existing的properties来初始化
        /// </summary>
        public void InitFrom(PropertyCollection props)
        {
            // The old local entries are dropped and the other collection's Tuples are shared; the
            // parent and event handlers are left unchanged.
            properties.Clear();
            foreach (PropertyKey k in props.properties.Keys)
            {
                properties[k] = props.properties[k];
            }
        }

        public string ExportData()
        {
            MemoryStream buffer = new MemoryStream();
            BinaryFormatter fmt = new BinaryFormatter();
            // Only the local Hashtable is written; the parent and event handlers are not part of
            // the data.
            fmt.Serialize(buffer, properties);
            return Convert.ToBase64String(buffer.ToArray());
        }
        public void ImportData(string data)
        {
            MemoryStream buffer = new MemoryStream(Convert.FromBase64String(data));
            BinaryFormatter fmt = new BinaryFormatter();
            fmt.Binder = new PropertyDataBinder();
            // The imported table replaces the local one wholesale; the parent and handlers stay.
            properties = fmt.Deserialize(buffer) as Hashtable;
        }

        private PropertyCollection parent = null;

        private Hashtable properties;

    
        /// <summary>
        /// Slot layout of each property Tuple: check type at 0, value at 1, read-only flag at 2.
        /// </summary>
        const int PropertyValueTupleSize = 3;
        const int PropertyValueTypeIndex = 0;
        const int PropertyValueDataIndex = 1;
        const int PropertyValueReadonlyIndex = 2;
    }

    [Serializable]
    public class PropertyKey
    {
        public string Key;
        public int Tag = 0;
        public PropertyKey(string key, int tag)
        {
            Key = key;
            Tag = tag;
        }
        public PropertyKey(string key)
        {
            Key = key;
            Tag = 0;
        }
        public override int GetHashCode()
        {
            // The hash joins tag and name, so tag 1 with name "2x" and tag 12 with name "x" hash
            // alike; Equals still tells them apart.
            string str = Tag.ToString() + Key;
            return str.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj is PropertyKey)
            {
                PropertyKey opk = obj as PropertyKey;
                // Both the tag and the name must match, and the names are compared as strings by
                // value.
                return ((opk.Tag == Tag) && (opk.Key == Key));
            }
            return false;
        }
    }

    /// <summary>
    /// Lets ImportData build only what ExportData writes: the Hashtable of PropertyKey to Tuple and
    /// the Type held in each Tuple. Primitive, string, DateTime and decimal values and their arrays
    /// need no binding; values of any other type are refused.
    /// </summary>
    class PropertyDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Only simple assembly names are compared, so a match does not depend on version or
            // public key.
            string asm = new AssemblyName(assemblyName).Name;
            foreach (Type t in new Type[] { typeof(Hashtable), typeof(PropertyKey), typeof(Tuple) })
            {
                if (t.FullName == typeName && t.Assembly.GetName().Name == asm)
                    return t;
            }
            // A Type is written as a UnitySerializationHolder.
            if (typeName == "System.UnitySerializationHolder" && asm == typeof(object).Assembly.GetName().Name)
                return typeof(object).Assembly.GetType(typeName);
            // Throwing here aborts the whole Deserialize call in ImportData.
            throw new SerializationException("Property data may not hold type " + typeName);
        }
    }
}
