namespace Teltera.Web.UI {
	partial class DashboardDesignerControl {
		private static int NOD(int a, int b) {
			int r = 0;
			while (a != 0) {
				r = b % a;

				int tmp = b % a;

				b = a;
				a = tmp;
			}
			return b;
		}
	}
}
