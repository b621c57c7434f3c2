/*
 * Result of ImageTransformer.Transform: the centring offset and the scaled size, each as a Point.
 */
using System.Drawing;

namespace Aras.Cmf.Publishing.Excel
{
	public class TransformInfo
	{
		public Point Offset { get; set; }

		public Point Size { get; set; }
	}
}
