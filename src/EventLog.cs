using System;
using System.Xml.Serialization;

/// <summary>
/// XmlInclude lets XmlSerializer handle both derived logs wherever an EventLog is declared.
/// </summary>
[Serializable, XmlInclude(typeof(SecurityHistoryLog)), XmlInclude(typeof(EfficiencyHistoryLog))]
public class EventLog
{
    /// <summary>
    /// Data of corresponding event in custom class format. Should not serialize to XML for pre-serialization checks.
    /// </summary>
    [XmlIgnore]
    public object customData;

    public EventLog() { }

    public EventLog(object data)
    {
        customData = data;
    }

    /// <summary>
    /// Gets event corresponding object casting to the correct class format.
    /// </summary>
    /// <returns>Corresponding event data.</returns>
    public T GetEvent<T>()
    {
        // A type that does not match customData throws InvalidCastException.
        return (T)customData;
    }
}
