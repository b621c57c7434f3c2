/*
 * Plain holders for chart option settings: event handler text, the reset-zoom button's position,
 * anchor and theme, an empty Colors type, and the credits block. Every property only stores and
 * returns its backing field, with no checks or defaults, and several are tagged with
 * JsonFormatter.
 */
using Teltera.Web.UI.HighCharts.Attributes;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Enums;

namespace Teltera.Web.UI.HighCharts.Options{
	/// <summary>
	/// Each property holds a piece of script text as a string, not a delegate, and all five use the
	/// same "{0}" JsonFormatter pattern.
	/// </summary>
	public class ChartEvents{

		private string addSeries;

		[JsonFormatter("{0}", true, true)]
		public string AddSeries{
			get{ return addSeries;}
			set{ addSeries = value; }
		}

		private string click;

		[JsonFormatter("{0}", true,true)]
		public string Click{
			get{ return click;}
			set{ click = value; }
		}

		private string load;

		[JsonFormatter("{0}", true,true)]
		public string Load{
			get{ return load;}
			set{ load = value; }
		}

		private string redraw;

		[JsonFormatter("{0}", true, true)]
		public string Redraw{
			get{ return redraw;}
			set{ redraw = value; }
		}



				private string selection;

				[JsonFormatter("{0}", true,true)]
				public string Selection{
					get{ return selection;}
					set{ selection = value; }
				}
			}
		}
namespace Teltera.Web.UI.HighCharts.Options{
	public class ChartResetZoomButton{
		private Position position;

		public Position Position{
			get{ return position;}
			set{ position = value; }
		}

		/// <summary>
		/// Nullable, so leaving it unset is distinct from any RelativeTo value.
		/// </summary>
		private RelativeTo? relativeTo;

		public RelativeTo? RelativeTo{
			get{ return relativeTo;}
			set{ relativeTo = value; }
		}

		private Theme theme;

		public Theme Theme{
			get{ return theme;}
			set{ theme = value; }
		}


		}
	}
namespace Teltera.Web.UI.HighCharts.Options{
	public class Colors{}
}
namespace Teltera.Web.UI.HighCharts.Options{
	public class Credits{
		/// <summary>
		/// bool? keeps null apart from an explicit false, which PieChart sets to hide the credits.
		/// </summary>
		private bool? enabled;

		public bool? Enabled{
			get{ return enabled;}
			set{ enabled = value; }
		}

		private string href;

		public string Href{
			get{ return href;}
			set{ href = value; }
		}

		private Position position;

		public Position Position{
			get{ return position;}
			set{ position = value; }
		}

		private string style;

		/// <summary>
		/// Under String.Format escaping, "{{ {0} }}" wraps the value in literal braces, so "color:
		/// 'red'" would become "{ color: 'red' }".
		/// </summary>
		[ JsonFormatter( "{{ {0} }}", true, true ) ]
		public string Style{
			get{ return style;}
			set{ style = value; }
		}

		private string text;

		public string Text{
			get{ return text;}
			set{ text = value; }
		}
	}
}
