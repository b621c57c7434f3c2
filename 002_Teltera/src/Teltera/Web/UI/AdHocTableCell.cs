namespace Teltera.Web.UI
{
    internal class AdHocTableCell : System.Web.UI.WebControls.TableCell
    {
	/// <summary>
	/// Each cell has its own bag, so view state values are not shared between instances.
	/// </summary>
	private System.Web.UI.StateBag vs = new System.Web.UI.StateBag();
	protected override System.Web.UI.StateBag ViewState { get { return vs; } }

	internal string RealText;
	public override string Text
	{
	    // Reads the field rather than base.Text, so the bag never supplies the value.
	    get { return RealText; }
	    set
	    {
		base.Text = value;
		RealText = value;
	    }
	}
    }
}
