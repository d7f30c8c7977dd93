/*
 * Warning messages, each carrying its display text in a Description attribute.
 */
namespace Imogen
{
	using System.ComponentModel;

	public enum Msg
	{
		[Description("Avoid using bitmap image files on the Web")]
		AvoidBmpFormat = 0,
		[Description("No default area support in Internet Explorer")]
		DefaultArea,
		[Description("Non-area content in map element will be lost")]
		NonAreaContentWillBeLost  
	}
}
