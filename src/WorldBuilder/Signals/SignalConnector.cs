/*
 * Links a data component to signals by id. The incoming and outgoing guid sets are saved, and the
 * live signals are looked up in SignalsManager each time they are needed. Setup drops the handlers
 * of the signals it listened to before and subscribes to the incoming float and bool signals found
 * now; AddIncoming and RemoveIncoming run it again. The Set methods push a value to each outgoing
 * signal of the matching type and skip the rest.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using WorldBuilder.Core.Components;

namespace WorldBuilder.Signals
{
    /// <summary>
    /// Connects a value of a data component to signals: incoming signals drive the component (their changes are
    /// handed on through the Incoming*Actions events once Setup ran), outgoing signals receive the component's values.
    /// Saved with the component (allowed types and the connected signal ids).
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class SignalConnector
    {
        [JsonProperty("AllowedIncomingTypes")] private SignalTypes m_AllowedIncomingTypes;
        [JsonIgnore] public SignalTypes AllowedIncomingTypes => m_AllowedIncomingTypes;

        [JsonProperty("AllowedOutgoingTypes")] private SignalTypes m_AllowedOutgoingTypes;
        [JsonIgnore] public SignalTypes AllowedOutgoingTypes => m_AllowedOutgoingTypes;

        /// <summary>
        /// Ids are kept as strings, and the HashSet ignores a second add of the same id.
        /// </summary>
        [JsonProperty("IncomingSignalGuids")] private HashSet<string> m_IncomingSignalGuids = new HashSet<string>();
        [JsonIgnore] public HashSet<string> IncomingSignalGuids => m_IncomingSignalGuids;

        [JsonProperty("OutgoingSignalGuids")] private HashSet<string> m_OutgoingSignalGuids = new HashSet<string>();
        [JsonIgnore] public HashSet<string> OutgoingSignalGuids => m_OutgoingSignalGuids;

        /// <summary>(old value, new value) of an incoming float signal.</summary>
        public event Action<float, float> IncomingFloatActions;
        /// <summary>(old value, new value) of an incoming bool signal.</summary>
        public event Action<bool, bool> IncomingBoolActions;

        /// <summary>
        /// The signals Setup subscribed to, kept so the next Setup can unsubscribe from exactly
        /// those, even after their ids were removed from the set.
        /// </summary>
        [JsonIgnore] private readonly List<SignalBase> m_ListenedSignals = new List<SignalBase>();

        public SignalConnector(SignalTypes incoming, SignalTypes outgoing)
        {
            m_AllowedIncomingTypes = incoming;
            m_AllowedOutgoingTypes = outgoing;
        }

        /// <summary>Listens to the incoming signals of the loaded location (again).</summary>
        public void Setup()
        {
            // Unsubscribing first keeps repeated Setup calls from adding a second handler, which
            // would raise the events twice per change.
            foreach (SignalBase signal in m_ListenedSignals)
            {
                if (signal is FloatSignal floatSignal) floatSignal.OnValueChanged -= OnIncomingFloat;
                else if (signal is BoolSignal boolSignal) boolSignal.OnValueChanged -= OnIncomingBool;
            }
            m_ListenedSignals.Clear();

            foreach (SignalBase signal in FindSignals(m_IncomingSignalGuids))
            {
                if (signal is FloatSignal floatSignal) floatSignal.OnValueChanged += OnIncomingFloat;
                else if (signal is BoolSignal boolSignal) boolSignal.OnValueChanged += OnIncomingBool;
                // Every found signal is recorded, including types with no handler; the removal
                // loop skips those types.
                m_ListenedSignals.Add(signal);
            }
        }

        public void AddIncoming(Guid id)
        {
            m_IncomingSignalGuids.Add(id.ToString());
            Setup();
        }

        public void RemoveIncoming(Guid id)
        {
            m_IncomingSignalGuids.Remove(id.ToString());
            Setup();
        }

        /// <summary>
        /// Outgoing changes need no Setup, since the Set methods look the signals up on each call.
        /// </summary>
        public void AddOutgoing(Guid id) => m_OutgoingSignalGuids.Add(id.ToString());

        public void RemoveOutgoing(Guid id) => m_OutgoingSignalGuids.Remove(id.ToString());

        /// <summary>Sets the value of every outgoing float signal; notify calls their listeners.</summary>
        public void SetFloat(float value, bool notify)
        {
            foreach (SignalBase signal in FindSignals(m_OutgoingSignalGuids))
            {
                (signal as FloatSignal)?.ChangeValue(value, notify);
            }
        }

        public void SetBool(bool value, bool notify)
        {
            foreach (SignalBase signal in FindSignals(m_OutgoingSignalGuids))
            {
                (signal as BoolSignal)?.ChangeValue(value, notify);
            }
        }

        /// <summary>
        /// Object signals are always changed with notification, because ChangeValue's default
        /// notify of true is used.
        /// </summary>
        public void SetObject(ObjectIdentifierData value)
        {
            foreach (SignalBase signal in FindSignals(m_OutgoingSignalGuids))
            {
                (signal as ObjectSignal)?.ChangeValue(value);
            }
        }

        private void OnIncomingFloat(float oldValue, float newValue) => IncomingFloatActions?.Invoke(oldValue, newValue);

        private void OnIncomingBool(bool oldValue, bool newValue) => IncomingBoolActions?.Invoke(oldValue, newValue);

        /// <summary>
        /// Ids that do not parse, or that name no signal of the loaded location, are skipped. With
        /// no SignalsManager the list is empty, so Setup listens to nothing and the Set methods do
        /// nothing.
        /// </summary>
        private static List<SignalBase> FindSignals(HashSet<string> guids)
        {
            List<SignalBase> signals = new List<SignalBase>();
            if (SignalsManager.Instance == null)
            {
                return signals;
            }
            foreach (string guid in guids)
            {
                if (Guid.TryParse(guid, out Guid id) && SignalsManager.Instance.GetValueByGuid(id) is SignalBase signal)
                {
                    signals.Add(signal);
                }
            }
            return signals;
        }
    }
}
