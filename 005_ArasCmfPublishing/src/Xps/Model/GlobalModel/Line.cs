namespace Aras.Cmf.Publishing.Xps.Model.GlobalModel
{
	/// <summary>
	/// This class contains information about part of <see cref="Table"/> element.
	/// </summary>
	internal class Line
	{
		/// <summary>
		/// Length counts grid units such as rows, while height is the measured size.
		/// </summary>
		internal Line(int length, double height)
		{
			this.Length = length;
			this.Height = height;
		}

		internal int Length { get; }

		internal double Height { get; }
	}
}
