using System;
using Newtonsoft.Json;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Signals
{
    /// <summary>
    /// The value types a signal can carry. Flags, so that a connector can allow several types.
    /// The files name each type in several spellings; they are one value each.
    /// </summary>
    [Flags]
    public enum SignalTypes
    {
        /// <summary>
        /// Aliases share one value. A switch can use only one name per value, and Enum.GetValues
        /// returns one entry per name, so values repeat.
        /// </summary>
        None = 0, Unknown = 0, undefined = 0,
        Bool = 1 << 0, Boolean = Bool, bool_type = Bool,
        Int = 1 << 1, int_type = Int,
        Float = 1 << 2, float_type = Float,
        String = 1 << 3, string_type = String,
        Object = 1 << 4, object_type = Object
    }

    /// <summary>
    /// A named value of a location that components and the logic read, set and listen to.
    /// Saved with the location data (id, name, always-invoke flag and default value).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class SignalBase
    {
        /// <summary>
        /// Components and connectors keep this id as a string, so it must stay the same across save
        /// and load.
        /// </summary>
        [JsonProperty("Id")] private Guid m_Id = Guid.NewGuid();
        [JsonIgnore] public Guid Id => m_Id;

        [JsonProperty("Name")] private string m_Name;
        [JsonIgnore] public string Name => m_Name;

        [JsonProperty("AlwaysInvoke")] private bool m_AlwaysInvoke;
        /// <summary>Listeners are called on every change, even when the value stays the same.</summary>
        [JsonIgnore] public bool AlwaysInvoke => m_AlwaysInvoke;

        /// <summary>
        /// Each concrete signal returns exactly one flag. Filters test it against a mask with
        /// &amp;.
        /// </summary>
        [JsonIgnore] public abstract SignalTypes SignalType { get; }

        protected SignalBase(string name, bool alwaysInvoke)
        {
            m_Name = name;
            m_AlwaysInvoke = alwaysInvoke;
        }

        public void SetName(string name) => m_Name = name;

        public void SetAlwaysInvoke(bool alwaysInvoke) => m_AlwaysInvoke = alwaysInvoke;

        /// <summary>Sets the current value to the default value without calling the listeners.</summary>
        public abstract void SetToDefaultValue();
    }

    public abstract class Signal<T> : SignalBase
    {
        [JsonProperty("DefaultValue")] private T m_DefaultValue;
        [JsonIgnore] public T DefaultValue => m_DefaultValue;

        /// <summary>
        /// The current value is not saved. On load, SetSignals sets it from the default.
        /// </summary>
        [JsonIgnore] private T m_Value;
        [JsonIgnore] public T Value => m_Value;

        /// <summary>Called with (old value, new value).</summary>
        public event Action<T, T> OnValueChanged;

        protected Signal(string name, bool alwaysInvoke) : base(name, alwaysInvoke) { }

        public void SetDefaultValue(T value) => m_DefaultValue = value;

        /// <summary>
        /// No event is raised, so listeners do not react to a location being loaded.
        /// </summary>
        public override void SetToDefaultValue() => m_Value = m_DefaultValue;

        public void ChangeValue(T value, bool notify = true)
        {
            // The old value is kept so that listeners get both old and new.
            T oldValue = m_Value;
            m_Value = value;
            // The value is stored even when notify is false. Example: changing 2 to 2 calls
            // listeners only with AlwaysInvoke set. Equals compares strings by content.
            if (notify && (AlwaysInvoke || !Equals(oldValue, value)))
            {
                OnValueChanged?.Invoke(oldValue, value);
            }
        }
    }

    public class BoolSignal : Signal<bool>
    {
        public override SignalTypes SignalType => SignalTypes.Bool;
        public BoolSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke) { }
    }

    public class IntSignal : Signal<int>
    {
        public override SignalTypes SignalType => SignalTypes.Int;
        public IntSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke) { }
    }

    public class FloatSignal : Signal<float>
    {
        public override SignalTypes SignalType => SignalTypes.Float;
        public FloatSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke) { }
    }

    public class StringSignal : Signal<string>
    {
        public override SignalTypes SignalType => SignalTypes.String;
        public StringSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke) { }
    }

    /// <summary>A signal whose value is an object of the location; its default is saved as the object's guid.</summary>
    public class ObjectSignal : SignalBase
    {
        /// <summary>
        /// The object is stored as its guid string, and an empty string means none.
        /// </summary>
        [JsonProperty("DefaultValue")] private string m_DefaultObjectGuid = "";
        /// <summary>
        /// Null when there is no ObjectManager.
        /// </summary>
        [JsonIgnore] public ObjectIdentifierData DefaultValue => ObjectManager.Instance?.GetObjectIdentifierData(m_DefaultObjectGuid);

        [JsonIgnore] private ObjectIdentifierData m_Value;
        /// <summary>Until changed, the default object, looked up when read (signals load before the objects).</summary>
        [JsonIgnore] private bool m_HasDefaultValue = true;
        [JsonIgnore] public ObjectIdentifierData Value => m_HasDefaultValue ? DefaultValue : m_Value;

        public event Action<ObjectIdentifierData, ObjectIdentifierData> OnValueChanged;

        public override SignalTypes SignalType => SignalTypes.Object;

        public ObjectSignal(string name, bool alwaysInvoke) : base(name, alwaysInvoke) { }

        public void SetDefaultValue(ObjectIdentifierData value) => m_DefaultObjectGuid = value == null ? "" : value.GuidString;

        /// <summary>
        /// The signal goes back to looking up the default. The old m_Value is kept but no longer
        /// read.
        /// </summary>
        public override void SetToDefaultValue() => m_HasDefaultValue = true;

        public void ChangeValue(ObjectIdentifierData value, bool notify = true)
        {
            // The old value is read through Value, so it is the default object while no value has
            // been set.
            ObjectIdentifierData oldValue = Value;
            m_Value = value;
            m_HasDefaultValue = false;
            // Listeners are called when the object differs from the one Value gave before.
            if (notify && (AlwaysInvoke || oldValue != value))
            {
                OnValueChanged?.Invoke(oldValue, value);
            }
        }
    }
}
