using TellaDor.Services;
using TellaDor.Services.Infraction;
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class HistoryLog : EventLog
{
    /// <summary>
    /// I.e. A.001. Should not serialize to XML, this is process internally to generate the XML security history.
    /// </summary>
    [XmlIgnore]
    public string InfractionErrorCategory { get; set; }
    /// <summary>
    /// I.e. (x4). Should not serialize to XML, this is process internally to generate the XML security history.
    /// </summary>
    [XmlIgnore]
    public int InfractionErrorCounter { get; set; }
    /// <summary>
    /// I.e. 001. Should not serialize to XML, this is process internally to generate the XML security history.
    /// </summary>
    [XmlIgnore]
    public string InfractionErrorId { get; set; }

    /// <summary>
    /// I.e. 04:40
    /// </summary>
    [XmlIgnore]
    public string InfractionTime { get; set; }
    /// <summary>
    /// Full error message that will be visible in the history checklist log.
    /// </summary>
    [XmlIgnore]
    public string InfractionBody { get; set; }

    public HistoryLog() { }

    /// <summary>
    /// Without a localization service, InfractionBody stays null.
    /// </summary>
    public HistoryLog(InfractionEventData infraction) : base(infraction)
    {
        // Zero-padded to three digits, e.g. 7 becomes "007"; ids of 1000 or more keep all their
        // digits.
        InfractionErrorId = ((int)infraction.Id).ToString("000");
        TimeSpan ts = TimeSpan.FromSeconds(infraction.Time);
        // Only minutes and seconds are kept: 4280 s is 1 h 11 min 20 s and is written "11:20",
        // dropping the hour.
        InfractionTime = $"{ts.Minutes:D2}:{ts.Seconds:D2}";
        InfractionErrorCategory = infraction.Category.ToString();
        InfractionErrorCounter = infraction.Count;
    }

    /// <summary>
    /// Same as the other constructor, and also sets InfractionBody to the localized text for the
    /// infraction's LocutionKey.
    /// </summary>
    public HistoryLog(InfractionEventData infraction, ILocalizationService localization) : base(infraction)
    {
        InfractionErrorId = ((int)infraction.Id).ToString("000");
        TimeSpan ts = TimeSpan.FromSeconds(infraction.Time);
        InfractionTime = $"{ts.Minutes:D2}:{ts.Seconds:D2}";
        InfractionErrorCategory = infraction.Category.ToString();
        InfractionBody = localization.Get(infraction.LocutionKey);
        InfractionErrorCounter = infraction.Count;
    }

    public override string ToString()
    {
        return $"[InfractionHistoryLog: InfractionErrorId={InfractionErrorId}, InfractionTime={InfractionTime}, InfractionBody={InfractionBody}]";
    }
}
