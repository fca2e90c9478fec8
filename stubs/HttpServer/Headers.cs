// Stand-in for the HTTP server library's headers.
using System;
using System.Collections.Specialized;
using System.Globalization;

namespace HttpServer.Headers
{
    public interface IHeader
    {
        string Name { get; }
    }

    public class StringHeader : IHeader
    {
        public StringHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return Value;
        }
    }

    public class NumericHeader : IHeader
    {
        public NumericHeader(string name, long value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public long Value { get; set; }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class DateHeader : IHeader
    {
        public DateHeader(string name, DateTime value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public DateTime Value { get; set; }

        public override string ToString()
        {
            return Value.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A request's headers by name, ignoring case; a missing one reads as null. Those named
    /// *-Since read as a DateHeader in UTC when their value is a date.
    /// </summary>
    public class HeaderCollection
    {
        private readonly NameValueCollection m_headers;

        internal HeaderCollection(NameValueCollection headers)
        {
            m_headers = headers;
        }

        public IHeader this[string name]
        {
            get
            {
                string value = m_headers[name];
                DateTime date;
                if (value == null)
                {
                    return null;
                }
                if (name.EndsWith("-Since", StringComparison.OrdinalIgnoreCase)
                    && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
                {
                    return new DateHeader(name, date);
                }
                return new StringHeader(name, value);
            }
        }
    }
}
