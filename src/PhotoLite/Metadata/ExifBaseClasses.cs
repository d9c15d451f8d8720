using System;

namespace PhotoLite.Metadata
{
    /// <summary> 
    /// Wrapper class for the EXIF signed rational type 
    /// A signed rational value has a signed nominator 
    /// and a signed denominator 
    /// </summary> 
    internal sealed class Rational
    {
        private int _num;
        private int _denom;

        /// <summary>
        /// Needs at least 8 bytes: numerator in the first 4, denominator in the next 4, otherwise
        /// Array.Copy throws. BitConverter reads in machine byte order, so on little-endian Windows
        /// 01 00 00 00 03 00 00 00 gives 1/3; big-endian EXIF data must be swapped first.
        /// </summary>
        public Rational(byte[] bytes)
        {
            byte[] numBytes = new byte[sizeof(int)];
            byte[] denomBytes = new byte[sizeof(int)];
            // Break the value given to the constructor in two 
            // and put those values into _num and _denom
            Array.Copy(bytes, 0, numBytes, 0, sizeof(int));
            Array.Copy(bytes, sizeof(int), denomBytes,
                  0, sizeof(int));
            _num = BitConverter.ToInt32(numBytes, 0);
            _denom = BitConverter.ToInt32(denomBytes, 0);
        }

        /// <summary>
        /// Rounded to two decimals, e.g. 1/3 gives 0.33. A zero denominator yields infinity or NaN
        /// instead of throwing.
        /// </summary>
        public double ToDouble()
        {
            return Math.Round(Convert.ToDouble(_num) /
                  Convert.ToDouble(_denom), 2);
        }

        public string ToString(string separator)
        {
            // Raw fraction without rounding, e.g. "1/3" with the default separator.
            return _num.ToString() + separator + _denom.ToString();
        }

        public override string ToString()
        {
            return ToString("/");
        }
    }

    /// <summary> 
    /// Wrapper class for the EXIF unsigned rational type 
    /// An unsigned rational value has an unsigned nominator 
    /// and an unsigned denominator 
    /// </summary> 
    internal sealed class URational
    {
        private uint _num;
        private uint _denom;

        /// <summary>
        /// Same 8-byte layout as Rational but read unsigned, so each part can reach 4294967295.
        /// </summary>
        public URational(byte[] bytes)
        {
            byte[] numBytes = new byte[sizeof(uint)];
            byte[] denomBytes = new byte[sizeof(uint)];
            // Break the value given to the constructor in two 
            // and put this values into _num and _denom
            Array.Copy(bytes, 0, numBytes, 0, sizeof(uint));
            Array.Copy(bytes, sizeof(uint), denomBytes,
                  0, sizeof(uint));
            _num = BitConverter.ToUInt32(numBytes, 0);
            _denom = BitConverter.ToUInt32(denomBytes, 0);
        }

        /// <summary>
        /// Two decimals as in Rational; a zero denominator gives infinity or NaN.
        /// </summary>
        public double ToDouble()
        {
            return Math.Round(Convert.ToDouble(_num) /
                  Convert.ToDouble(_denom), 2);
        }

        public override string ToString()
        {
            return ToString("/");
        }

        public string ToString(string separator)
        {
            return _num.ToString() + separator + _denom.ToString();
        }
    }

    /// <summary> 
    /// GPS values consist of three rational values 
    /// (hours, minutes and seconds) stored one after another. 
    /// </summary> 
    internal sealed class GPSRational
    {
        private Rational _hours;
        private Rational _minutes;
        private Rational _seconds;

        /// <summary> 
        /// Hours part of the GPS value 
        /// </summary> 
        public Rational Hours
        {
            set { _hours = value; }
            get { return _hours; }
        }

        /// <summary> 
        /// Minutes part of the GPS value 
        /// </summary> 
        public Rational Minutes
        {
            set { _minutes = value; }
            get { return _minutes; }
        }
        /// <summary> 
        /// Seconds part of the GPS value 
        /// </summary> 
        public Rational Seconds
        {
            set { _seconds = value; }
            get { return _seconds; }
        }

        /// <summary> 
        /// Construct a GPSRational from an array of bytes. 
        /// The first 8 bytes should represent the hours part, 
        /// the second 8 bytes should represent the minutes part, 
        /// and the third 8 bytes should represent 
        /// the seconds part. 
        /// </summary> 
        public GPSRational(byte[] bytes)
        {
            // Needs at least 24 bytes holding three 8-byte rationals in a row; each part is read
            // as a signed Rational.
            byte[] hoursBytes = new byte[2 * sizeof(uint)];
            byte[] minutesBytes = new byte[2 * sizeof(uint)];
            byte[] secondsBytes = new byte[2 * sizeof(uint)];

            Array.Copy(bytes, 0, hoursBytes, 0, 2 * sizeof(uint));
            Array.Copy(bytes, 2 * sizeof(uint), minutesBytes,
                  0, 2 * sizeof(uint));
            Array.Copy(bytes, 4 * sizeof(uint), secondsBytes,
                  0, 2 * sizeof(uint));

            _hours = new Rational(hoursBytes);
            _minutes = new Rational(minutesBytes);
            _seconds = new Rational(secondsBytes);
        }

        /// <summary>
        /// Numbers use the current culture, e.g. 48° 8' 23.5", but the decimal point may come out
        /// as a comma.
        /// </summary>
        public override string ToString()
        {
            return _hours.ToDouble() + "° " +
                  _minutes.ToDouble() + "' " +
                  _seconds.ToDouble() + "\"";
        }

        public string ToString(string separator)
        {
            return _hours.ToDouble() + separator +
                  _minutes.ToDouble() + separator +
                  _seconds.ToDouble();
        }
    }
}
