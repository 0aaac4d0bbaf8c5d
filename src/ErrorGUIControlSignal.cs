/*
 * Signal carrying a string value that is fixed at construction.
 */
using UnityEngine;
using Zenject;

public class ErrorGUIControlSignal
{
    public ErrorGUIControlSignal(string value)
    {
        Value = value;
    }

    public string Value { get; private set; }
}
