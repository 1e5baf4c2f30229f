/*
 * Checks the shared helpers by example: the mapping of Galvaza severity to VX, XML and JSON
 * serialization (including the inputs that give null or empty results), and the RFC 3339, index
 * and queue-clearing extensions.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using AdvanceGuardCommon.Extensions;
using Xunit;
using AckCommand = AcknowledgeAlarmCommand.AcknowledgeAlarmCommand;

namespace AdvanceGuardCommon.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void GalvazaSeverityToVxWeighsSeverityAndPriority()
        {
            // Only fixed input pairs are checked; the priority may be null, as in Friend giving 8.
            Assert.Equal(1, Utils.GalvazaSeverityToVx("Threat", 4));
            Assert.Equal(3, Utils.GalvazaSeverityToVx("Warning", 3));
            Assert.Equal(8, Utils.GalvazaSeverityToVx("Friend", null));
            Assert.Equal(9, Utils.GalvazaSeverityToVx("Unknown", 1));
        }

        [Fact]
        public void XmlAndJsonRoundTripAndRefuseWhatTheyCannotRead()
        {
            var command = new AckCommand { AlarmId = "12", MsgId = "3", MsgTimeStamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc) };

            var xml = Utils.SerializeXml(command);

            // GetBytes must give exactly the UTF-8 encoding of the serialized XML string.
            Assert.Equal(Encoding.UTF8.GetBytes(xml), Utils.GetBytes(command));
            Assert.Equal("12", Utils.DeserializeXml<AckCommand>(xml).AlarmId);
            Assert.Equal(string.Empty, Utils.SerializeXml<AckCommand>(null));
            Assert.Null(Utils.GetBytes<AckCommand>(null));
            // A different root element, or blank text, yields null rather than an exception.
            Assert.Null(Utils.DeserializeXml<AckCommand>("<CameraCommand />"));
            Assert.Null(Utils.DeserializeXml<AckCommand>(" "));
            Assert.Equal(new[] { 1, 2 }, Utils.DeserializeJson<int[]>(Utils.SerializeJson(new[] { 1, 2 })));
            Assert.Null(Utils.DeserializeJson<int[]>("{ not json"));
        }

        [Fact]
        public void ExtensionsConvertRfc3339FindIndexesAndClearQueues()
        {
            var time = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc);

            Assert.Equal("2026-12-01T08:30:00Z", time.ToRfc3339());
            Assert.Equal(time, time.ToRfc3339().FromRfc3339());
            // A time with an offset is converted to UTC: 09:30 at +01:00 equals 08:30Z.
            Assert.Equal(time, "2026-12-01T09:30:00+01:00".FromRfc3339());
            Assert.Equal(1, new[] { "a", "b" }.IndexOf("b"));
            // A missing element gives -1.
            Assert.Equal(-1, new[] { "a", "b" }.IndexOf("c"));
            var queue = new ConcurrentQueue<int>(new[] { 1, 2 });
            queue.Clear();
            Assert.True(queue.IsEmpty);
        }
    }
}
