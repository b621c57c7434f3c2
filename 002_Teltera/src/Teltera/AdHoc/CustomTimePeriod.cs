/*
 * Holds a named span of time and the moment it starts, for user-defined periods. Every constructor
 * and the Name setter reject a null or empty name with ArgumentException. The start defaults to
 * the local time at construction unless a constructor supplies one.
 */
using System;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Allows user to define custom time periods.
	/// This class holds the name, start date and time period.
	/// </summary>
	[Serializable()]
	public class CustomTimePeriod
	{
		private string name;
		private TimeSpan period;
		/// <summary>
		/// Set when the object is created, so the two-argument constructor starts the period at
		/// construction time.
		/// </summary>
		private DateTime startdt = DateTime.Now;

		public DateTime StartDate
		{
			get
			{
				return startdt;
			}
			set
			{
				startdt = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if ( value == null || value == "" )
				{
					throw new ArgumentException( "Key cannot be null or empty string.", "value" );
				}
				name = value;
			}
		}

		public TimeSpan Period
		{
			get
			{
				return period;
			}
			set
			{
				period = value;
			}
		}

		public CustomTimePeriod(string name, TimeSpan period) : base()
		{
			if ( name == null || name == "" )
			{
				throw new ArgumentException( "Name cannot be null or empty string.", "name" );
			}
			this.name = name;
			this.period = period;
		}

		public CustomTimePeriod(string name, TimeSpan period, DateTime startdate) : base()
		{
			if ( name == null || name == "" )
			{
				throw new ArgumentException( "Name cannot be null or empty string.", "name" );
			}
			this.name = name;
			this.period = period;
			this.StartDate = startdate;
		}

		public CustomTimePeriod(string name, DateTime startdate, DateTime enddate) : base()
		{
			if ( name == null || name == "" )
			{
				throw new ArgumentException( "Name cannot be null or empty string.", "name" );
			}
			// Period is end minus start in ticks, so an end earlier than the start gives a
			// negative span.
			this.period = new TimeSpan( enddate.Ticks - startdate.Ticks );
			this.name = name;
			this.StartDate = startdate;
		}
	}
}
