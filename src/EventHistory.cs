/*
 * A generic event log entry whose id, time and body are plain strings serialized as EVENT_* XML
 * elements.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public class EventHistory : EventLog
{
    [XmlElement("EVENT_ID")]
    public string Id { get; set; }
    [XmlElement("EVENT_TIME")]
    public string Time { get; set; }
    [XmlElement("EVENT_BODY")]
    public string Body { get; set; }

    public EventHistory()
    {
    }

    public EventHistory(object data) : base(data)
    {
    }
}
