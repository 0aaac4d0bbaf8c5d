/*
 * An efficiency infraction log whose three public properties forward to the XmlIgnore'd HistoryLog
 * fields. The id, time and body therefore serialize under EFFICIENCY_* element names, while the
 * category and counter stay out of the XML. EventLog lists this type in XmlInclude, so it can be
 * serialized where an EventLog is expected.
 */
using TellaDor.Services;
using TellaDor.Services.Infraction;
using System;
using System.Xml.Serialization;

[Serializable]
public class EfficiencyHistoryLog : HistoryLog
{
    [XmlElement("EFFICIENCY_ERROR_ID")]
    public string ErrorId
    {
        get { return InfractionErrorId; }
        set { InfractionErrorId = value; }
    }
    [XmlElement("EFFICIENCY_ERROR_TIME")]
    public string Time
    {
        get { return InfractionTime; }
        set { InfractionTime = value; }
    }
    [XmlElement("EFFICIENCY_ERROR_BODY")]
    public string Body
    {
        get { return InfractionBody; }
        set { InfractionBody = value; }
    }

    public EfficiencyHistoryLog() { }

    /// <summary>
    /// Without a localization service, the base constructor leaves InfractionBody null, so Body has
    /// no text.
    /// </summary>
    public EfficiencyHistoryLog(InfractionEventData infraction) : base(infraction) { }
    public EfficiencyHistoryLog(InfractionEventData infraction, ILocalizationService localization) : base(infraction, localization) { }

    public override string ToString()
    {
        return $"[EfficiencyHistoryLog: InfractionErrorId={ErrorId}, InfractionTime={Time}, InfractionBody={Body}]";
    }
}
