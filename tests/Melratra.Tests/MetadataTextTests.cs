using System;
using Melratra.Helpers;
using Xunit;
using static Vanara.PInvoke.Ole32;

namespace Melratra.Tests
{
    /// <summary>
    /// The media columns of a file: the bitrate in its unit, the codec by name and the shell
    /// property behind a column name.
    /// </summary>
    public class MetadataTextTests
    {
        [Fact]
        public void MediaValuesReadInTheirUnitsAndNames()
        {
            Assert.Equal("64\u200Akbps", ColumnsHelper.BitrateToHuman(64000));
            Assert.Equal("RV20", VideoCompressionHelper.GetCodecFromGuid("{30325652-0000-0010-8000-00AA00389B71}"));
            Assert.Equal(new PROPERTYKEY(new Guid("64440490-4c8b-11d1-8b70-080036b11a03"), 8), ColumnsHelper.GetPropertyKey("System.Audio.StreamNumber"));
        }
    }
}
