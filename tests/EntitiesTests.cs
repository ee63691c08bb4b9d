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
            var shown = new DeviceLog { Pdc = 50000, Pac = 40000 };
            shown.Bang(new DeviceLog { Pdc = 40000, Pac = 30000 });
            Assert.Equal(75, shown.TiLEChuyenDoi);
        }

#pragma warning disable SYSLIB0050
        [Fact]
        public void LogRecordComesBackFromItsSerializedForm()
        {
            var log = new DeviceLogPModel { IdProject = "DA001", Datetime = new DateTime(2024, 5, 1, 10, 5, 0), Pac = 48000, Pdc = 50000, IS1 = 8.5, Status = 1, NumBlock = 123456, SN = "INV1A0001" };
            var info = new SerializationInfo(typeof(DeviceLogPModel), new FormatterConverter());
            ((ISerializable)log).GetObjectData(info, default);
            var back = (DeviceLogPModel)Activator.CreateInstance(typeof(DeviceLogPModel), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { info, default(StreamingContext) }, null);
            Assert.Equal(log.IdProject, back.IdProject);
            Assert.Equal(log.Datetime, back.Datetime);
            Assert.Equal(log.Pac, back.Pac);
            Assert.Equal(log.Pdc, back.Pdc);
            Assert.Equal(log.IS1, back.IS1);
            Assert.Equal(log.Status, back.Status);
            Assert.Equal(log.NumBlock, back.NumBlock);
            Assert.Equal(log.SN, back.SN);
        }
#pragma warning restore SYSLIB0050
    }
}
