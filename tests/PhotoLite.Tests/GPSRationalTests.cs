using System;
using System.Globalization;
using System.Linq;
using PhotoLite.Metadata;
using Xunit;

namespace PhotoLite.Tests
{
    public class GPSRationalTests
    {
        private static byte[] Rationals(params int[] aValues)
        {
            return aValues.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// Image information shows the GPS tag's 24 bytes (degrees, minutes, seconds) as text;
        /// each part is rounded to two decimals.
        /// </summary>
        [Fact]
        public void GpsValueFromExifBytesIsShownAsDegreesMinutesSeconds()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            GPSRational oLatitude = new GPSRational(Rationals(48, 1, 8, 1, 235, 10));
            GPSRational oLongitude = new GPSRational(Rationals(11, 1, 34, 1, 100, 3));

            Assert.Equal("48° 8' 23.5\"", oLatitude.ToString());
            Assert.Equal("11° 34' 33.33\"", oLongitude.ToString());
            Assert.Equal(0.67, new Rational(Rationals(2, 3)).ToDouble());
        }
    }
}
