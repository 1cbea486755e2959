/*
 * Formats a date-time relative to Now as an optional bracketed label, then a date, then a time,
 * with a space between parts. Labels are composite format strings that get a count through {0}
 * under the invariant culture, and an empty label writes nothing. Only values at or before Now get
 * a label. The date is left out for today unless ShowsYear is set, and the time is left out when
 * hours, minutes and seconds are all zero.
 */
using System;
using System.Globalization;
using System.Text;

namespace CysaTor.UI {
	public class DateTimeText {
		private string todayLabel;
		private string yesterdayLabel;
		private string daysAgoLabel;
		private string hoursAgoLabel;
		private string minutesAgoLabel;
		private string secondsAgoLabel;

		public IFormatProvider FormatProvider { get; set; }

		public DateTime Now { get; set; }

		public bool ShowsYear { get; set; }

		public string TodayLabel {
			get { return this.todayLabel ?? string.Empty; }
			set { this.todayLabel = value; }
		}

		public string YesterdayLabel {
			get { return this.yesterdayLabel ?? string.Empty; }
			set { this.yesterdayLabel = value; }
		}

		public string DaysAgoLabel {
			get { return this.daysAgoLabel ?? string.Empty; }
			set { this.daysAgoLabel = value; }
		}

		public string HoursAgoLabel {
			get { return this.hoursAgoLabel ?? string.Empty; }
			set { this.hoursAgoLabel = value; }
		}

		public string MinutesAgoLabel {
			get { return this.minutesAgoLabel ?? string.Empty; }
			set { this.minutesAgoLabel = value; }
		}

		public string SecondsAgoLabel {
			get { return this.secondsAgoLabel ?? string.Empty; }
			set { this.secondsAgoLabel = value; }
		}

		/// <summary>
		/// An absent value gives an empty string.
		/// </summary>
		public string GetText(DateTime? value) {
			if (value.HasValue) {
				var builder = new StringBuilder();
				this.WriteTo(builder, value);
				return builder.ToString();
			}
			return string.Empty;
		}

		public void WriteTo(StringBuilder output, DateTime? value) {
			if (output == null) {
				throw new ArgumentNullException("output");
			}
			if (!value.HasValue) {
				return;
			}

			var dt = value.Value;
			var dateValue = dt.Date;
			var now = this.Now;
			var today = now.Date;
			// Separators depend only on what this call appends, since output may already hold
			// text.
			int oldLength = output.Length;
			if (dt <= now) {
				var diff = now - dt;
				double hours = diff.TotalHours, minutes = diff.TotalMinutes, seconds = diff.TotalSeconds;
				// Branches are tried in order. With Now at 09:00, a value at 20:00 the day before
				// is 13 hours back and gets YesterdayLabel; at 23:00 the day before it is 10 hours
				// back and falls through to HoursAgoLabel with 10. Counts are truncated, so 90
				// seconds back gives MinutesAgoLabel with 1.
				if (hours > 12 && dateValue.AddDays(1) == today) {
					WriteLabel(output, this.YesterdayLabel);
				} else if (dt == dateValue && dateValue == today) {
					WriteLabel(output, this.TodayLabel);
				} else if (0 < seconds && seconds < 60) {
					WriteLabel(output, string.Format(NumberFormatInfo.InvariantInfo, this.SecondsAgoLabel, (int) seconds));
				} else if (0 < minutes && minutes < 60) {
					WriteLabel(output, string.Format(NumberFormatInfo.InvariantInfo, this.MinutesAgoLabel, (int) minutes));
				} else if (0 < hours && hours < 24) {
					WriteLabel(output, string.Format(NumberFormatInfo.InvariantInfo, this.HoursAgoLabel, (int) hours));
				} else if (now.Year - dt.Year <= 1) {
					WriteLabel(output, string.Format(NumberFormatInfo.InvariantInfo, this.DaysAgoLabel, (today - dateValue).Days));
				}
				// Fallback when no branch wrote anything for today, for example a value equal to
				// Now with an empty DaysAgoLabel.
				if (dateValue == today && !string.IsNullOrEmpty(this.TodayLabel) && output.Length == oldLength) {
					WriteLabel(output, this.TodayLabel);
				}
			}

			var provider = this.FormatProvider ?? DateTimeFormatInfo.InvariantInfo;
			if (this.ShowsYear || dateValue != today) {
				if (output.Length != oldLength) {
					output.Append(' ');
				}
				if (this.ShowsYear || dt.Year != now.Year) {
					// In these custom formats / and : are the provider's date and time separators,
					// and ddd is its abbreviated day name.
					output.Append(dt.ToString("yyyy/MM/dd ddd", provider));
				} else {
					output.Append(dt.ToString("MM/dd ddd", provider));
				}
			}
			if (dt.Hour != 0 || dt.Minute != 0 || dt.Second != 0) {
				if (output.Length != oldLength) {
					output.Append(' ');
				}
				output.Append(dt.ToString("HH:mm:ss", provider));
			}
		}

		private static void WriteLabel(StringBuilder output, string label) {
			if (!string.IsNullOrEmpty(label)) {
				output.Append('[');
				output.Append(label);
				output.Append(']');
			}
		}
	}
}
