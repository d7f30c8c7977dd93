using System.Collections;

namespace Imogen
{
	/// <summary>
	/// Warns that the listed content of an opened map element is not kept when it is saved.
	/// </summary>
	public class MsgNonAreaContentLostForm : MsgForm
	{
		public MsgNonAreaContentLostForm(ArrayList nonAreaContent) : base(Msg.NonAreaContentWillBeLost, nonAreaContent)
		{
		}
	}
}
