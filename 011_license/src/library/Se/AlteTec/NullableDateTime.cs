using System;

namespace Se.AlteTec
{
	/// <summary>
	/// A date that may be null, as read from a nullable database column or a form field.
	/// </summary>
	public class NullableDateTime
	{
		bool _isNull = true;
		DateTime _dateTime = DateTime.MinValue;

		public NullableDateTime()
		{}

		public NullableDateTime(DateTime dateTime)
		{
			_dateTime = dateTime;
			_isNull = false;
		}

		/// <summary>
		/// Parses the text as a date; an empty or unreadable text gives a null date.
		/// </summary>
		public NullableDateTime(string text)
		{
			if (text != null && DateTime.TryParse(text, out _dateTime))
				_isNull = false;
			else
				_dateTime = DateTime.MinValue;
		}

		public static NullableDateTime Parse(string text)
		{
			return new NullableDateTime(text);
		}

		public bool IsNull
		{
			get { return _isNull; }
		}

		/// <summary>
		/// The date; throws if the date is null.
		/// </summary>
		public DateTime DateTime
		{
			get
			{
				if (_isNull)
					throw new InvalidOperationException("The date is null");
				return _dateTime;
			}
		}

		public override string ToString()
		{
			return _isNull ? "" : _dateTime.ToString();
		}

		/// <summary>
		/// The date written with format, or "" if the date is null.
		/// </summary>
		public string ToString(string format)
		{
			return _isNull ? "" : _dateTime.ToString(format);
		}
	}
}
