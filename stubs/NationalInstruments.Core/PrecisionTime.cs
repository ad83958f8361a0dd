// Stands in for the host framework's precise time (NationalInstruments.PrecisionDateTime and PrecisionTimeSpan):
// a point in time and a time span held as decimal seconds, so that sample intervals add and multiply exactly.
using System;
using System.Globalization;

namespace NationalInstruments
{
    public struct PrecisionTimeSpan
    {
        private readonly decimal seconds;

        private PrecisionTimeSpan(decimal seconds)
        {
            this.seconds = seconds;
        }

        public static PrecisionTimeSpan Zero => default(PrecisionTimeSpan);

        public double TotalSeconds => (double)seconds;

        public double TotalMilliseconds => (double)(seconds * 1000m);

        public static PrecisionTimeSpan FromSeconds(double seconds) => new PrecisionTimeSpan((decimal)seconds);

        public static PrecisionTimeSpan operator +(PrecisionTimeSpan left, PrecisionTimeSpan right) => new PrecisionTimeSpan(left.seconds + right.seconds);

        public static PrecisionTimeSpan operator *(PrecisionTimeSpan span, int factor) => new PrecisionTimeSpan(span.seconds * factor);

        public override string ToString() => seconds.ToString(CultureInfo.InvariantCulture) + " s";
    }

    public struct PrecisionDateTime
    {
        /// <summary>Seconds since 0001-01-01 UTC.</summary>
        private readonly decimal seconds;

        public PrecisionDateTime(DateTime dateTime)
        {
            seconds = dateTime.ToUniversalTime().Ticks / (decimal)TimeSpan.TicksPerSecond;
        }

        private PrecisionDateTime(decimal seconds)
        {
            this.seconds = seconds;
        }

        public static PrecisionDateTime Now => new PrecisionDateTime(DateTime.UtcNow);

        /// <summary>Seconds since 0001-01-01 UTC, as a graph's time axis counts them.</summary>
        public double TotalSeconds => (double)seconds;

        public static PrecisionDateTime FromTotalSeconds(double seconds) => new PrecisionDateTime((decimal)seconds);

        public static PrecisionDateTime operator +(PrecisionDateTime time, PrecisionTimeSpan span) => new PrecisionDateTime(time.seconds + (decimal)span.TotalSeconds);

        public static PrecisionTimeSpan operator -(PrecisionDateTime left, PrecisionDateTime right) => PrecisionTimeSpan.FromSeconds((double)(left.seconds - right.seconds));

        public static bool operator ==(PrecisionDateTime left, PrecisionDateTime right) => left.seconds == right.seconds;

        public static bool operator !=(PrecisionDateTime left, PrecisionDateTime right) => left.seconds != right.seconds;

        public override bool Equals(object obj) => obj is PrecisionDateTime other && other.seconds == seconds;

        public override int GetHashCode() => seconds.GetHashCode();

        public DateTime ToDateTime() => new DateTime((long)(seconds * TimeSpan.TicksPerSecond), DateTimeKind.Utc);

        public override string ToString() => ToDateTime().ToString("o", CultureInfo.InvariantCulture);
    }
}
