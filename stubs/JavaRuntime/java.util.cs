// Replacement of the Java runtime (java.util) for the translated decrypter: lenient Gregorian calendar, locale, list.
namespace java.util
{
    public sealed class Locale
    {
        private static readonly Locale defaultLocale = new Locale(System.Globalization.CultureInfo.CurrentCulture.Name);
        private readonly string name;
        private Locale(string name) { this.name = name; }
        public static Locale getDefault() => defaultLocale;
        public override string ToString() => name;
    }

    /// <summary>A lenient Gregorian calendar in the default time zone: fields set out of range roll over.</summary>
    public class Calendar
    {
        public const int YEAR = 1;
        public const int MONTH = 2;
        public const int DATE = 5;
        public const int DAY_OF_MONTH = 5;

        private static readonly System.DateTime Epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

        // fields of the local date; month is 0-based as in Java
        private int year, month, day;
        private System.TimeSpan timeOfDay;

        private Calendar(System.DateTime local) { SetFields(local); }

        public static Calendar getInstance() => new Calendar(Now());

        public static Calendar getInstance(Locale locale) => new Calendar(Now());

        // the current local time to the millisecond, as Java keeps it
        private static System.DateTime Now()
        {
            System.DateTime now = System.DateTime.Now;
            return new System.DateTime(now.Ticks - now.Ticks % System.TimeSpan.TicksPerMillisecond, System.DateTimeKind.Local);
        }

        private void SetFields(System.DateTime local)
        {
            year = local.Year; month = local.Month - 1; day = local.Day; timeOfDay = local.TimeOfDay;
        }

        /// <summary>The local time the fields stand for, with out-of-range months and days rolled over.</summary>
        private System.DateTime Compute()
        {
            int y = year + FloorDiv(month, 12), m = month - FloorDiv(month, 12) * 12;
            var local = new System.DateTime(y, m + 1, 1, 0, 0, 0, System.DateTimeKind.Local).AddDays(day - 1).Add(timeOfDay);
            SetFields(local);
            return local;
        }

        private static int FloorDiv(int a, int b) => a >= 0 ? a / b : -((-a + b - 1) / b);

        public int @get(int field)
        {
            Compute();
            switch (field)
            {
                case YEAR: return year;
                case MONTH: return month;
                case DATE: return day;
                default: throw new java.lang.IllegalArgumentException("field " + field);
            }
        }

        public void @set(int field, int value)
        {
            switch (field)
            {
                case YEAR: year = value; break;
                case MONTH: month = value; break;
                case DATE: day = value; break;
                default: throw new java.lang.IllegalArgumentException("field " + field);
            }
        }

        public long getTimeInMillis()
        {
            long ticks = Compute().ToUniversalTime().Ticks - Epoch.Ticks;
            return ticks >= 0 ? ticks / System.TimeSpan.TicksPerMillisecond : -((-ticks + System.TimeSpan.TicksPerMillisecond - 1) / System.TimeSpan.TicksPerMillisecond);
        }
    }

    public class ArrayList
    {
        private readonly System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();

        public bool add(object o) { items.Add(o); return true; }

        public bool contains(object o) => items.Exists(x => o == null ? x == null : o.Equals(x));

        public int size() => items.Count;

        public object get(int index)
        {
            if (index < 0 || index >= items.Count) throw new java.lang.IndexOutOfBoundsException("Index: " + index + ", Size: " + items.Count);
            return items[index];
        }
    }
}
