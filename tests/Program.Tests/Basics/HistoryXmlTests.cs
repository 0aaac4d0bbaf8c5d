/*
 * Checks how history entries become XML: a generic event entry and the security and efficiency
 * infraction logs, each serialized with XmlSerializer and searched for its element names. The
 * security log formats the id, time and category from an infraction record and takes its body text
 * from the localization service of a started scene.
 */
using System.IO;
using System.Xml.Serialization;
using TellaDor.Services;
using TellaDor.Services.Infraction;
using Xunit;

namespace Program.Tests
{
    public class HistoryXmlTests
    {
        public HistoryXmlTests() => BackboneScene.Reset();

        /// <summary>
        /// The serializer is built for the static type T, so the element names checked are those of
        /// the type passed in.
        /// </summary>
        static string Xml<T>(T entry)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, entry);
            return writer.ToString();
        }

        [Fact]
        public void EventHistorySerializesItsElements()
        {
            var original = new object();
            var entry = new EventHistory(original) { Id = "24", Time = "00:10", Body = "Stop sign" };
            var xml = Xml(entry);
            Assert.Contains("<EVENT_ID>24</EVENT_ID>", xml);
            Assert.Contains("<EVENT_TIME>00:10</EVENT_TIME>", xml);
            Assert.Contains("<EVENT_BODY>Stop sign</EVENT_BODY>", xml);
            // GetEvent hands back the same object that was given to the constructor.
            Assert.Same(original, entry.GetEvent<object>());
        }

        [Fact]
        public void InfractionEntriesFormatAndSerializeByCategory()
        {
            var data = new InfractionEventData { Id = 5, Time = 3725, Category = InfractionCategory.INFRACTION_SECURITY, Count = 2, LocutionKey = "infraction_driving_fork_raised" };
            var security = new SecurityHistoryLog(data, BackboneScene.Start(null).Resolve<ILocalizationService>());
            // The id is padded to three digits. 3725 is 3600 + 2 × 60 + 5, and the expected 02:05
            // holds only the 2 and the 5 left after the whole hour.
            Assert.Equal("005", security.InfractionErrorId);
            Assert.Equal("02:05", security.InfractionTime);
            Assert.Equal("INFRACTION_SECURITY", security.InfractionErrorCategory);
            Assert.Equal(2, security.InfractionErrorCounter);
            Assert.Same(data, security.GetEvent<InfractionEventData>());
            var xml = Xml(security);
            Assert.Contains("<SECURITY_ERROR_ID>005</SECURITY_ERROR_ID>", xml);
            Assert.Contains("<SECURITY_ERROR_TIME>02:05</SECURITY_ERROR_TIME>", xml);
            // The body is the localized text of the locution key, and the category name itself is
            // not written.
            Assert.Contains("<SECURITY_ERROR_BODY>Driving with the forks raised</SECURITY_ERROR_BODY>", xml);
            Assert.DoesNotContain("INFRACTION_SECURITY", xml);

            var efficiency = Xml(new EfficiencyHistoryLog(data));
            Assert.Contains("<EFFICIENCY_ERROR_ID>005</EFFICIENCY_ERROR_ID>", efficiency);
            // The efficiency log is built without a localization service and writes no body
            // element.
            Assert.DoesNotContain("EFFICIENCY_ERROR_BODY>", efficiency);
        }
    }
}
