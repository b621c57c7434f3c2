namespace Teltera.Web.UI {
	partial class DashboardDesignerControl {
		private static int GreatestCommonDivisor(int a, int b) {
			while (a != 0) {
				int remainder = b % a;

				b = a;
				a = remainder;
			}
			return b;
		}
	}
}
