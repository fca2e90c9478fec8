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

    public class Header<T> : IHeader
    {
        public Header(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public T Value { get; set; }

        public override string ToString()
        {
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }

    public class StringHeader : Header<string>
    {
        public StringHeader(string name, string value) : base(name, value)
        {
        }
    }

    public class DateHeader : Header<DateTime>
    {
        public DateHeader(string name, DateTime value) : base(name, value)
        {
        }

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
