namespace Imogen
{
	/// <summary>
	/// Advice shown on the first save of a page whose image is a bitmap file.
	/// </summary>
	public class MsgAvoidBmpFormatForm : MsgForm
	{
		public MsgAvoidBmpFormatForm() : base(Msg.AvoidBmpFormat, null)
		{
		}
	}
}
