/*
 * Serializable enum of gizmo modes, with None as the zero default.
 */
using UnityEngine.InputSystem;

using UnityEngine;

[System.Serializable]
public enum GizmoMode
{
    None = 0, Translate = 1, Rotate = 2, Scale = 3
}
