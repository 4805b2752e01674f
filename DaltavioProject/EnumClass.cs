/*
 * Holds one string value and raises OnValueChanged with the old and new value on every SetValue
 * call, even when the value is the same.
 */
using System;
using UnityEngine;

public class EnumClass
{
    private string m_Value;
    public string GetValue => m_Value;

    public event Action<string, string> OnValueChanged;

    public void SetValue(string value)
    {
        var oldValue = m_Value;
        m_Value = value;

        OnValueChanged?.Invoke(oldValue, value);
    }
}
