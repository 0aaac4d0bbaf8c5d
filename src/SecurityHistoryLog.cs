/*
 * A security infraction log that re-exposes the XmlIgnore'd HistoryLog id, time and body through
 * SECURITY_* element names, so only those three values reach the XML. The category and counter
 * stay internal. It is one of the XmlInclude'd subtypes of EventLog.
 */
using TellaDor.Services;
using TellaDor.Services.Infraction;
using System;
using System.Xml.Serialization;

[Serializable]
public class SecurityHistoryLog : HistoryLog
{
    [XmlElement("SECURITY_ERROR_ID")]
    public string ErrorId
    {
        get { return InfractionErrorId; }
        set { InfractionErrorId = value; }
    }
    [XmlElement("SECURITY_ERROR_TIME")]
    public string Time
    {
        get { return InfractionTime; }
        set { InfractionTime = value; }
    }
    [XmlElement("SECURITY_ERROR_BODY")]
    public string Body
    {
        get { return InfractionBody; }
        set { InfractionBody = value; }
    }

    public SecurityHistoryLog() { }

    public SecurityHistoryLog(InfractionEventData infraction) : base(infraction) { }
    /// <summary>
    /// Only this overload fills Body with the localized text.
    /// </summary>
    public SecurityHistoryLog(InfractionEventData infraction, ILocalizationService localization) : base(infraction, localization) { }

    public override string ToString()
    {
        return $"[SecurityHistoryLog: InfractionErrorId={ErrorId}, InfractionTime={Time}, InfractionBody={Body}]";
    }
}
