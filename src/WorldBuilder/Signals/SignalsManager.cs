using System;
using System.Collections.Generic;
using UnityEngine;

namespace WorldBuilder.Signals
{
    /// <summary>
    /// Holds the signals of the loaded location (scene object). LoadLocationDataProcess hands it the saved signals,
    /// the signals page edits them, components and logic nodes find them by id.
    /// </summary>
    public class SignalsManager : MonoBehaviour
    {
        public static SignalsManager Instance { get; private set; }

        private List<SignalBase> m_Signals = new List<SignalBase>();
        public List<SignalBase> Signals => m_Signals;

        private void Awake()
        {
            // The manager that wakes last becomes the instance.
            Instance = this;
        }

        private void OnDestroy()
        {
            // The instance is cleared only if it is still this manager, so destroying an older
            // manager does not unset a newer one.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>Replaces the signals (on location load) and sets each to its default value.</summary>
        public void SetSignals(List<SignalBase> signals)
        {
            // The list is taken over, not copied, and null becomes an empty list.
            m_Signals = signals ?? new List<SignalBase>();
            foreach (SignalBase signal in m_Signals)
            {
                // Values are set without notifying listeners.
                signal.SetToDefaultValue();
            }
        }

        public void Add(SignalBase signal)
        {
            m_Signals.Add(signal);
        }

        public void Delete(SignalBase signal)
        {
            // Connectors still holding its id skip it from now on.
            m_Signals.Remove(signal);
        }

        public SignalBase GetValueByGuid(Guid id)
        {
            // Returns the first match, or null if there is none.
            return m_Signals.Find(signal => signal.Id == id);
        }

        public bool SignalNameExists(string name)
        {
            return m_Signals.Exists(signal => signal.Name == name);
        }

        /// <summary>Signals whose name contains the term (case-insensitive); all signals for an empty term.</summary>
        public List<SignalBase> Search(string term)
        {
            if (string.IsNullOrEmpty(term))
            {
                // A copy, so the caller can remove entries from it, as the signals page does.
                return new List<SignalBase>(m_Signals);
            }
            return m_Signals.FindAll(signal => signal.Name != null && signal.Name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public IEnumerable<SignalBase> GetAllSignalsByTypes(SignalTypes types)
        {
            // Any shared flag is a match. Example: Bool | Float returns both kinds, and None
            // returns nothing.
            return m_Signals.FindAll(signal => (signal.SignalType & types) != 0);
        }
    }
}
