/*
 * Checks two entity behaviours directly, without starting the app: a device log updated from
 * another log, and a log record written into a SerializationInfo and rebuilt from it. Both tests
 * build their objects by hand, and the class joins no test collection, so they need no shared
 * fixture.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using WebApi.Entities;
using WebApi.Models;
using Xunit;

namespace SolarEye.Tests
{
    /// Records that no page's run reaches: a log copied onto another, and a log record through its own serialization.
    public class EntitiesTests
    {
        [Fact]
        public void CopiedReadingTakesItsOwnConversionRatio()
        {
            // With its own values the ratio would be 80 (40000 / 50000). With the values from the
            // other log it is 75 (30000 / 40000). So the assertion shows whether TiLEChuyenDoi
            // follows the Pac and Pdc taken in by Bang.
            var shown = new DeviceLog { Pdc = 50000, Pac = 40000 };
            shown.Bang(new DeviceLog { Pdc = 40000, Pac = 30000 });
            Assert.Equal(75, shown.TiLEChuyenDoi);
        }

#pragma warning disable SYSLIB0050
        [Fact]
        public void LogRecordComesBackFromItsSerializedForm()
        {
            var log = new DeviceLogPModel { IdProject = "DA001", Datetime = new DateTime(2024, 5, 1, 10, 5, 0) };
            var info = new SerializationInfo(typeof(DeviceLogPModel), new FormatterConverter());
            ((ISerializable)log).GetObjectData(info, default);
            // The rebuilding constructor is not public, so it is reached through reflection with
            // NonPublic. A type without a (SerializationInfo, StreamingContext) constructor would
            // make this call throw MissingMethodException.
            var back = (DeviceLogPModel)Activator.CreateInstance(typeof(DeviceLogPModel), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { info, default(StreamingContext) }, null);
            Assert.Equal(log.IdProject, back.IdProject);
            Assert.Equal(log.Datetime, back.Datetime);
        }
#pragma warning restore SYSLIB0050
    }
}
