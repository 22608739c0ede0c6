// Stand-in for Unity's UnityEngine.JsonUtility (the engine is not here): Unity's serialisation rules handed on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            CheckAdditionalContent = true,
        };

        public static T FromJson<T>(string json)
        {
            object result;
            try
            {
                result = JsonSerializer.Create(settings).Deserialize(new StringReader(json), typeof(T));
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (result == null)
                throw new ArgumentException("JSON parse error: The document is empty.");
            return (T)result;
        }

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null)
                return "";
            UnityContractResolver.depth = 0;
            StringWriter text = new StringWriter();
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                JsonSerializer.Create(settings).Serialize(writer, obj);
            }
            return text.ToString();
        }

        // Public and [SerializeField] fields of the types Unity serialises; no properties.
        class UnityContractResolver : DefaultContractResolver
        {
            [ThreadStatic] internal static int depth;

            protected override JsonContract CreateContract(Type objectType)
            {
                // Engine object types get an object contract here, so FromJson will build a
                // component type. Unity's FromJson refuses such types, and only FromJsonOverwrite
                // fills them.
                if (IsCustomType(objectType) || typeof(Object).IsAssignableFrom(objectType))
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                contract.OnSerializingCallbacks.Add((o, c) => depth++);
                contract.OnSerializedCallbacks.Add((o, c) => depth--);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && !(typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(Object).Assembly); t = t.BaseType)
                    chain.Insert(0, t);
                List<JsonProperty> properties = new List<JsonProperty>();
                foreach (Type t in chain)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerializedField(field))
                            continue;
                        JsonProperty property = CreateProperty(field, memberSerialization);
                        property.PropertyName = field.Name;
                        property.Readable = true;
                        property.Writable = true;
                        property.Ignored = false;
                        property.ValueProvider = new FieldValueProvider(field);
                        properties.Add(property);
                    }
                }
                return properties;
            }

            static bool IsSerializedField(FieldInfo field)
            {
                if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
                    return false;
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
                    return false;
                // Fields that reference engine objects are left out here, because IsCustomType
                // rejects Object-derived types. Unity writes such references as an instance ID.
                return IsSerializableType(field.FieldType, true);
            }

            internal static bool IsSerializableType(Type type, bool allowCollection)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string))
                    return true;
                if (allowCollection && type.IsArray)
                    return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);
                if (allowCollection && IsList(type))
                    return IsSerializableType(type.GetGenericArguments()[0], false);
                return IsCustomType(type);
            }

            // A [Serializable] class or struct (or one of the engine's own structs such as Vector2 and Color).
            static bool IsCustomType(Type type)
            {
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsArray || type.IsAbstract || type.IsInterface)
                    return false;
                if (typeof(Delegate).IsAssignableFrom(type) || typeof(IEnumerable).IsAssignableFrom(type) || Nullable.GetUnderlyingType(type) != null)
                    return false;
                if (type.IsValueType && type.Assembly == typeof(Object).Assembly)
                    return true;
                return type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly;
            }

            internal static bool IsList(Type type)
            {
                return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            }

            // Unity never writes null: a null string is "", a null array or list is empty, a null class is its default instance.
            internal static object Substitute(Type type, object value)
            {
                if (value != null)
                {
                    if (type.IsArray && IsNullableCustom(type.GetElementType()))
                    {
                        Array array = (Array)((Array)value).Clone();
                        for (int i = 0; i < array.Length; i++)
                            array.SetValue(Substitute(type.GetElementType(), array.GetValue(i)), i);
                        return array;
                    }
                    if (IsList(type) && IsNullableCustom(type.GetGenericArguments()[0]))
                    {
                        IList list = (IList)Activator.CreateInstance(type);
                        foreach (object item in (IList)value)
                            list.Add(Substitute(type.GetGenericArguments()[0], item));
                        return list;
                    }
                    return value;
                }
                if (type == typeof(string))
                    return "";
                if (type.IsArray)
                    return Array.CreateInstance(type.GetElementType(), 0);
                if (IsList(type))
                    return Activator.CreateInstance(type);
                if (IsNullableCustom(type) && depth < 10)
                {
                    if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        return Activator.CreateInstance(type, true);
                    return RuntimeHelpers.GetUninitializedObject(type);
                }
                return null;
            }

            static bool IsNullableCustom(Type type)
            {
                return !type.IsValueType && IsCustomType(type);
            }
        }

        class FieldValueProvider : IValueProvider
        {
            readonly FieldInfo field;

            public FieldValueProvider(FieldInfo field)
            {
                this.field = field;
            }

            public object GetValue(object target)
            {
                return UnityContractResolver.Substitute(field.FieldType, field.GetValue(target));
            }

            public void SetValue(object target, object value)
            {
                field.SetValue(target, value);
            }
        }
    }
}
